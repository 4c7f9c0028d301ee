/*
 * Routes script export requests to the application's data helper. The active-document overloads
 * look up the active DataSet through DataProxy and then call the DataSet overloads, which pass
 * that set's results document on. Excel exports always use a tab separator, while text exports
 * pick tab or comma from a flag. The helper is fetched from the main application's factory on each
 * call.
 */
using CalroVex.Utils.PyThunk;
using MainApp = CalroVex.Utils.MainApp;
using CalroVex.CommonComponents.ApplicationSupport;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.General;
using System.Windows.Forms;


namespace CalroVex.CommonComponents.PyThunk.Data
{
    /// <summary>
    /// Script-facing export calls. The overloads that take a DataSet hand the export of its
    /// document to the data helper; the active-document overloads use the active DataSet.
    /// </summary>
    public class DataExport
    {
        public static bool ExportToExcel(string excelFileName, bool useWorkSheets, bool useParameters)
        {
            // With no active document the NoActiveDoc error is posted and false is returned, so
            // the DataSet overload is never reached without a set.
            if (DataProxy.HasActiveDoc)
            {
                return ExportToExcel(DataProxy.GetActiveDoc(), excelFileName, useWorkSheets, useParameters);
            }
            else
            {
                PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc);
                return false;
            }
        }

        public static bool ExportToText(string excelFileName, bool useTab, bool useParameters)
        {
            if (DataProxy.HasActiveDoc)
            {
                return ExportToText(DataProxy.GetActiveDoc(), excelFileName, useTab, useParameters);
            }
            else
            {
                PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc);
                return false;
            }
        }


        public static bool ExportToExcel(DataSet ds, string excelFileName, bool useWorkSheets, bool useParameters)
        {
            // The separator is fixed to tab here; only the text export lets the caller choose one.
            return dataHelper.ExportFileToExcel(ds.Results.Doc, excelFileName, TextColumnSeparator.Tab, useWorkSheets, useParameters);
        }

        public static bool ExportToText(DataSet ds, string excelFileName, bool useTab, bool useParameters)
        {
            // useTab true selects tab and false selects comma; the argument named excelFileName is
            // the text output path.
            return dataHelper.ExportToText(ds.Results.Doc, excelFileName, useTab ? TextColumnSeparator.Tab : TextColumnSeparator.Comma, useParameters);
        }


        private static IDataHelper dataHelper
        {
            get
            {
                // Resolved on every access rather than stored, so it always reflects the factory
                // that MainApp.App exposes at call time.
                return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.DataHelper;
            }
        }
    }
}
