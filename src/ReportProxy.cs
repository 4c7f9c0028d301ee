using System;
using System.IO;
using System.Runtime.InteropServices;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Class that allows control of reports of the active document
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("38F55F40-163F-41B5-AD9F-414CEDA3D555")]
    public class ReportProxy
    {
        /// <summary>
        /// @script Set the Report text in the active document
        /// </summary>
        /// <param name="reportText">Text to be used</param>
        /// <returns>True if successful</returns>
        /// <remarks>If the active document is not an Report, returns False</remarks>
        public static bool AppendTextToReport(string reportText)
        {
            bool success = false;
            IAppDoc doc = AppProxy.ActiveDoc;
            if (doc != null)
            {
                // Any failure, including having no active document, posts an abort.
                success = AppHelper.AddReportText(reportText, doc);
            }

            if (!success)
                PyNotify.PostErrorAbort(PyNotifyId.Failed);
            return success;
        }

        /// <summary>
        /// @script Insert a token into the currently open report  
        /// </summary>
        /// <param name="token">Some name in the report that will be substituted with data from test</param>
        /// <returns>True if successful</returns>
        public bool AddToken(ReportToken token)
        {
            // The returned settings are not used, and the token is inserted whatever the active
            // view is.
            getReportSettings();

            IAppDoc doc = AppProxy.ActiveDoc;
            // This returns false without posting a notification, so the script is not aborted.
            return (doc != null && AppHelper.InsertReportToken(doc, token));
        }

        /// <summary>
        /// @script Build a report from a file containing tokens and save as .pdf and .htm
        /// </summary>
        /// <param name="reportFilename">Full path of a report file to use</param>
        /// <returns>True if the report generation is successful</returns>
        public static bool BuildReport(string reportFilename)
        {
            // Use most appropriate interface
            var activeDoc = AppProxy.ActiveDoc as IResultsDoc;
            if (activeDoc == null)
            {
                PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc);
                return false;
            }
            // Only the report file's existence is checked here; whether the build succeeds is left
            // to the helper.
            if (File.Exists(reportFilename))
            {
                return AppHelper.BuildReport(reportFilename, (IAppDoc)activeDoc);
            }
            PyNotify.PostErrorAbort(PyNotifyId.FileNotFound);
            return false;
        }

        /// <summary>
        /// @script Create a Pdf file from the report Layout view (with activeView==ReportLayout).
        /// </summary>
        /// <param name="pdfFileName">File name to use with path</param>
        /// <returns>True if successful</returns>
        public static bool SavePDF(string pdfFileName)
        {
            IAppDoc doc = AppProxy.ActiveDoc;
            if (doc != null)
            {
                IAppViewSettings view = ((IViewableDoc) doc).ActiveView;
                // A PDF is only produced when the active view is a ReportLayout. Otherwise false
                // is returned without aborting the script.
                if (view is AppViewSettingsBase && (view as AppViewSettingsBase).Type == AppViewType.ReportLayout)
                {
                    return AppHelper.PrintPDFToFile(pdfFileName);
                }
            }
            return false;
        }

        protected static IAppHelper AppHelper
        {
            get { return ((IHasPyThunkInterfaceFactory) CalroVex.Utils.MainApp.App).PyThunkInterfaceFactory.AppHelper; }
        }

        protected IAppViewSettings getReportSettings()
        {
            IAppDoc doc = AppProxy.ActiveDoc;
            if (doc != null)
            {
                IAppViewSettings view = ((IViewableDoc) doc).ActiveView;
                // Returns the active view only when it is a report layout, and null in every other
                // case.
                if (view is AppViewSettingsBase && (view as AppViewSettingsBase).Type == AppViewType.ReportLayout)
                {
                    return view;
                }
            }
            return null;
        }
    }
}
