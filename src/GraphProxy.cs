using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Class provides control over Graph components
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("89233F71-1ACB-46DD-B71C-E890EC3782DA")]
    public class GraphProxy
    {
        /// <summary>
        /// @script True if the active view is a Graph view
        /// </summary>
        public bool IsGraphView
        {
            get { return GraphHelper.IsGraphView; }
        }

        /// <summary>
        /// @script True if the active view is an Overlay
        /// </summary>
        public bool IsOverlay
        {
            get
            {
                return (GraphHelper.IsOverlayView);
            }
        }

        /// <summary>
        /// @script True if the active view is a Spreadsheet view
        /// </summary>
        public bool IsSpreadsheetView
        {
            get { return (GraphHelper.IsSpreadsheetView); }
        }

        /// <summary>
        /// @script Add text and override color of annotation in active Graph
        /// </summary>
        /// <param name="annotationText">Text of the annotation, use "\n" to terminate each line</param>
        /// <param name="color">color is string name of a color defined by class Drawing.Color.Blue or empty string</param>
        /// <param name="dx">Horozontal offset in the range from 0 to 100 as a percent of the X axis</param>
        /// <param name="dy">Vertical offset in the range from 0 to 100 as a percent of the Y axis</param>
        ///
        /// <remarks> Offsets measure distance in from the left bottom in the percent of the width and height of the
        /// graph. Values of dx and dy are limited to the range 0..100 and position is measured
        /// to the upper left corner of the resulting annotation</remarks>
        ///
        /// <remarks>The style of the annotation is set from the Graph toolbar.
        /// Adding multiple invocations create overlapping annotations.</remarks>
        public void AddAnnotationToActiveGraph(string annotationText, string color, double dx, double dy)
        {
            KnownColor kc;
            // The color must parse as a KnownColor name, and the match is case-sensitive. An empty
            // string keeps the default color.
            if (color != "" && !Enum.TryParse(color, out kc))
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidColor);
                return;
            }
            // The range check runs before scaling, so out-of-range offsets never reach the graph.
            // The bounds are inclusive: 0 and 100 are accepted.
            if (dx < 0 || dx > 100 || dy < 0 || dy > 100)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidCoordinates);
                return;
            }
            // Converts the 0..100 percent offsets to hundredths of a percent, so dx = 12.5 gives x
            // = 1250; the annotation position is expressed in a 0..10000 range.
            int x = (int) (dx*100);
            // Y is flipped because dy is measured up from the bottom while the graph places the
            // annotation from the top: dy = 30 gives y = (100 - 30) * 100 = 7000.
            int y = (int) ((100 - dy)*100);
            GraphHelper.AddAnnotationToActiveGraph(annotationText, color, x, y);
        }

        /// <summary>
        ///  @script Send a variables to primary axis of a Graph view (Graph or Junction). The values of xVar
        ///  and returned by yVar must match the variable names published by (GetVariableNames).
        /// </summary>
        /// <param name="xVar">Variable for X axis</param>
        /// <param name="yLeftVars">List of Variables or string to sett Y axis</param>
        /// <param name="yRightVars">List of Variables or string to sett Y2 axis</param>
        /// <param name="y2LeftVars">List of Variables or string to go on new left axis</param>
        /// <param name="y2RightVars">List of Variables or string to go on new right axis</param>
        /// <returns></returns>
        /// <remarks>The X axis variable can be set as "None" or an empty string to use the default variable
        /// If either yLeftVar is "None" or an empty string, no variable is plotted on the left axis.
        /// The same is true for y2RightVar</remarks>
        ///
        /// <remarks>The method returns true if the command is accepted, or
        /// false if one or both of the conditions are not met.</remarks>
        public bool SetActiveGraphVariables(string xVar, object yLeftVars, object yRightVars,
            object y2LeftVars, object y2RightVars)
        {
            // This returns false without posting a notification, unlike most methods here, so the
            // script is not aborted when the view is wrong.
            if (!GraphHelper.IsGraphView)
                return false;
            return (GraphHelper.SetActiveGraphVariables(
                xVar, ProxyHelpers.BuildVarStringList(yLeftVars),ProxyHelpers.BuildVarStringList(yRightVars),
                ProxyHelpers.BuildVarStringList(y2LeftVars), ProxyHelpers.BuildVarStringList(y2RightVars)));
        }

        /// <summary>
        /// @script Close all the GraphViews as a single operation
        /// </summary>
        public void RemoveAllViews()
        {
            IAppDoc doc = AppProxy.ActiveDoc;
            if (doc != null)
            {
                GraphHelper.RemoveAllViews(doc);
            }
        }

        /// <summary>
        ///  @script Set the graph's axis to a log scale
        /// </summary>
        /// <param name="axis">Select axis.Lefty, RightY, BottomX</param>
        /// <param name="bLog">True for log scale</param>
        /// <remarks>Axis is dependent on the axis. TopY axis for the Galvo is the Mol Wt axis;
        /// Torque on the axis is either the top or the bottom axis, depending on what is
        /// assigned. Set AxisLog value to true or false to do the log scaling.</remarks>
        public void SetAxisLog(AxisId axis, bool bLog)
        {
            GraphHelper.SetAxisLog(axis, bLog);
        }

        /// <summary>
        ///  @script Set the graph's scaling to automatic based on the  graph values
        /// </summary>
        /// <param name="axis">Select axis.Lefty, RightY, BottomX</param>
        public void SetAxisAutoScale(AxisId axis)
        {
            GraphHelper.SetAxisAutoScale(axis);
        }

        /// <summary>
        ///  @script Set the graph's min and max scales
        /// </summary>
        /// <param name="axis">Select axis.Lefty, RightY, BottomX</param>
        /// <param name="minValue">Minimum value to be shown</param>
        /// <param name="maxValue">Maximum value to be shown</param>
        public void SetAxisScale(AxisId axis, double minValue, double maxValue)
        {
            GraphHelper.SetAxisScale(axis, minValue, maxValue);
        }

        /// <summary>
        /// @script Load the Graph variables from a file
        /// </summary>
        /// <param name="fileName">Name of the variaables file</param>
        /// <returns>True if the file is correctly loaded</returns>
        public bool LoadGraphVariables(string fileName)
        {
            // AbortIfFileMissing has already posted an abort when it returns false, so this path
            // only needs to return false.
            if (PyNotify.AbortIfFileMissing(fileName))
            {
                {
                    if (!GraphHelper.LoadGraphVariables(fileName))
                    {
                        PyNotify.PostErrorAbort(PyNotifyId.WrongViewType);
                    }
                    else
                    {
                        return (true);
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// @script Load the Graph settings from a file
        /// </summary>
        /// <param name="fileName">Name of the Graph settings  file</param>
        /// <returns>True if the file is correctly loaded</returns>
        public bool LoadGraphSettings(string fileName)
        {
            if (PyNotify.AbortIfFileMissing(fileName))
            {
                if (!GraphHelper.LoadGraphSettings(fileName))
                {
                    PyNotify.PostErrorAbort(PyNotifyId.WrongViewType);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// @script Load the Spreadsheet variables from the fileName passed into a spreadsheet view
        /// </summary>
        /// <param name="fileName">Name of the variables file</param>
        /// <returns>True if the file is correctly loaded</returns>
        public bool LoadSpreadsheetVariables(string fileName)
        {
            if (PyNotify.AbortIfFileMissing(fileName))
            {
                // The command is marshalled to the UI thread. This reuses the active spreadsheet,
                // or opens a new one when the active view is something else.
                DoCommand(IsSpreadsheetView ? "FileToSpreadsheet" : "FileToNewSpreadsheet");
                // InvokeForUI does not report completion, so the one-second pause gives the
                // spreadsheet command time to run before its variables are loaded.
                Thread.Sleep(1000);
                if (!SpreadsheetHelper.LoadSpreadsheetVariables(fileName))
                {
                    PyNotify.PostErrorAbort(PyNotifyId.WrongViewType);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// @script Select a range of index values for the variaable with the specified name.
        /// </summary>
        /// <param name="signalName">Name of variable</param>
        /// <param name="minIndex">Index of minimum value</param>
        /// <param name="maxIndex">Index of maximum value</param>
        /// <returns>True if the selection is successful</returns>
        /// <remarks>Indexes are counted from zero (0), since they are used by Python and this script
        /// is cutting and pasting from python. An index of one (1) is a valid index.</remarks>
        public bool SelectVariableIndices(string signalName, int minIndex, int maxIndex)
        {
            bool s = GraphHelper.SelectVariableIndices(signalName, minIndex, maxIndex);
            if (!s)
            {
                PyNotify.PostErrorAbort(PyNotifyId.SelectFailed);
            }
            return s;
        }

        /// <summary>
        /// @script Select a range of values for the variaable with the specified name.
        /// </summary>
        /// <param name="signalName">Name of variable</param>
        /// <param name="minValue">Amount of the minimal value</param>
        /// <param name="maxValue">Amount of the maximum value and selects all value between the two values </param>
        /// <returns>True if the selection is successful</returns>
        public bool SelectVariableRange(string signalName, double minValue, double maxValue)
        {
            bool s = GraphHelper.SelectVariableRange(signalName, minValue, maxValue);
            if (!s)
            {
                PyNotify.PostErrorAbort(PyNotifyId.SelectFailed);
            }
            return s;
        }

        /// <summary>
        /// Select the entire range of values  for the variaable with the specified name.
        /// </summary>
        /// <param name="signalName">Name of variable</param>
        /// <returns>True if the selection is successful</returns>
        public bool SelectVariable(string signalName)
        {
            bool s = GraphHelper.SelectVariable(signalName);
            if (!s)
            {
                PyNotify.PostErrorAbort(PyNotifyId.SelectFailed);
            }
            return s;
        }

        /// <summary>
        /// @script Collect all the ResultsView.Doc objects and add them to an overlay
        /// </summary>
        /// <returns></returns>
        /// <remarks>One view will be an overlay, all others will be graphs containing the same data as in
        /// the original files.</remarks>
        public bool SendAllFilesToNewOverlay()
        {
            var files = new List<IAppDoc>();
            for (int i = 0; i < DataProxy.DocCount; i++)
            {
                // Each data document is unwrapped down to its IAppDoc. The casts throw if a
                // document's Results is not an IResultsFileMain.
                files.Add((IAppDoc)((IResultsFileMain)DataProxy.GetDocument(i).Results).Doc);
            }
            GraphHelper.SendAllToNewOverlay(files);
            // This always returns true, whatever SendAllToNewOverlay does.
            return true;
        }

        /// <summary>
        /// @script Create an overlay a new unique filename in the default data directory
        /// </summary>
        public void CreateNewOverlay()
        {
            IAppDoc doc = GraphHelper.CreateNewOverlay();
            // The new overlay's default name is made unique within the data directory and gets the
            // .tri extension.
            string dir = dataHelper.DataPath;
            ((IAppDocMain)doc).FileName =
                DataProxy.MakeUniqueFile(dir, ((IAppDocMain)doc).FileName, ".tri");
        }

        /// <summary>
        /// @script Create a new control chart with a new unique filename in the default data directory
        /// </summary>
        public void CreateNewControlChart()
        {
            // Naming follows CreateNewOverlay: a unique .tri file in the data directory.
            IAppDoc doc = GraphHelper.CreateNewControlChart();
            string dir = dataHelper.DataPath;
            ((IAppDocMain)doc).FileName =
                DataProxy.MakeUniqueFile(dir, ((IAppDocMain)doc).FileName, ".tri");
        }

        /// <summary>
        /// @script returns the number of Overlay Views count
        /// </summary>
        public int OverlayCount
        {
            get { return GraphHelper.OverlayCount; }
        }

        /// <summary>
        /// @script returns a list of List of variables plotted from the current graph view
        /// </summary>
        public string[] ActiveGraphList
        {
            get
            {
                List<object> graphCurveObjects = GraphHelper.BuildGraphCuves();
                List<string> graphCurveStrings = new List<string>();
                // Each curve object is exposed to the script only through its ToString form.
                foreach (var obj in graphCurveObjects)
                    graphCurveStrings.Add(obj.ToString());
                return graphCurveStrings.ToArray();
            }
        }

        /// <summary>
        /// @script Send the zone at stepIndex of the active file document to the currently focused Graph view
        /// </summary>
        /// <param name="stepIndex">Zero-based index of the step (zone) in the active document</param>
        /// <returns>True if graph is successful</returns>
        /// <remarks>Graph view must be the active view</remarks>
        public bool GraphStepIndex(int stepIndex)
        {
            DataSet activeDoc = DataProxy.GetActiveDoc();
            bool success = false;
            // stepIndex must lie in 0..ZoneCount-1. For example, a document with 3 zones accepts
            // 0, 1 and 2. An invalid document or any other index aborts the script with
            // InvalidZone.
            if (activeDoc.IsValid && activeDoc.ZoneCount > stepIndex && stepIndex >= 0)
            {
                success = GraphHelper.SendZoneToActiveGraph((IAppDoc)((IResultsFileMain)activeDoc.Results).Doc, stepIndex);
            }

            if (!success)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidZone);
            }
            return success;
        }

        /// <summary>
        /// @script Create a new graph view of the zone at stepIndex of the active document
        /// </summary>
        /// <param name="stepIndex">Zero-based index of the step (zone) in the active document</param>
        /// <returns>True if graph is successful</returns>
        public bool NewGraphStepIndex(int stepIndex)
        {
            DataSet activeDoc = DataProxy.GetActiveDoc();
            bool success = false;
            // This uses the same zero-based range check as GraphStepIndex.
            if (activeDoc.IsValid && activeDoc.ZoneCount > stepIndex && stepIndex >= 0)
            {
                success = GraphHelper.SendZoneToNewGraph((IAppDoc)((IResultsFileMain)activeDoc.Results).Doc, stepIndex);
            }

            if (!success)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidZone);
            }
            return success;
        }

        /// <summary>
        /// @script Create a new spreadsheet view of the zone at stepIndex of the active document
        /// </summary>
        /// <param name="stepIndex">Zero-based index of the step (zone) in the active document</param>
        /// <returns>True if graph is successful</returns>
        public bool NewSpreadSheetStepIndex(int stepIndex)
        {
            DataSet activeDoc = DataProxy.GetActiveDoc();
            bool success = false;
            // This uses the same zero-based range check as GraphStepIndex.
            if (activeDoc.IsValid &&
                activeDoc.ZoneCount > stepIndex && stepIndex >= 0)
            {
                success = GraphHelper.SendZoneToNewSpreadsheet((IAppDoc)((IResultsFileMain)activeDoc.Results).Doc, stepIndex);
            }

            if (!success)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidZone);
            }
            return success;
        }

        /// <summary>
        /// @script  Remove the zone at stepIndex from any graph view of the active document
        /// </summary>
        /// <param name="stepIndex">Zero-based index of the step (zone) in the active document</param>
        /// <returns></returns>
        public bool GraphRemoveStepIndex(int stepIndex)
        {
            DataSet activeDoc = DataProxy.GetActiveDoc();
            bool success = false;
            // This uses the same zero-based range check as GraphStepIndex.
            if (activeDoc.IsValid &&
                activeDoc.ZoneCount > stepIndex && stepIndex >= 0)
            {
                success = GraphHelper.GraphRemoveStepIndex((IAppDoc)((IResultsFileMain)activeDoc.Results).Doc, stepIndex);
            }

            if (!success)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidZone);
            }
            return success;
        }

        /// <summary>
        /// @script Annotate the selected data, to give flexibility in setting the style of
        /// the stamp, select the data then call the StampSelectedData
        /// </summary>
        /// <param name="annotationText">Annotation displayed as annotation at the left on the bottom
        /// axis for data within the annotate range.</param>
        /// <returns>True if the command suceeds</returns>
        public bool AnnotateSelectedData(string annotationText)
        {
            // Scripts pass a literal backslash-n; it is turned into a Windows line break. A null
            // annotationText throws here.
            annotationText = annotationText.Replace("\\n", "\r\n");
            bool s = GraphHelper.StampSelectedData(annotationText);
            if (!s)
            {
                PyNotify.PostErrorAbort(PyNotifyId.SelectFailed);
            }
            return s;
        }

        /// <summary>
        /// @script Stamp vertical lines at user selectable start and stop positions
        /// </summary>
        /// <param name="stampType">DottedVert is a dotted blue line being added at the start and
        /// end of the selection; but StampType.RedVert is a solid red line at the start and end
        /// of selection</param>
        /// <returns>True for successful command</returns>
        /// <remarks>Selection is based on the AnnotationStart and AnnotationEnd points
        /// that are part of the parameter object or defined when script calls a DataProxy.GetDataArray
        /// with in indexes or floating point values. This script must set the selection using this
        /// type of call first. See the DataProxy.GetDataArray calls. Selections created by the user
        /// using the visual GUI (with open/close brackets and co-indicated with the cursor
        /// within the view will be ignored as selections created within scripting will take
        /// over all uses of selection once a DataProxy.GetDataArray call has been
        /// made</remarks>
        public bool StampSelectedData(StampType stampType)
        {
            bool s = false;
            // With no graph selection the script is aborted before any stamping is attempted.
            if (!GraphHelper.HasGraphSelection)
            {
                PyNotify.PostErrorAbort(PyNotifyId.NoSelection);
            }
            else
            {
                s = GraphHelper.StampSelectedData(stampType);
                if (!s)
                {
                    PyNotify.PostErrorAbort(PyNotifyId.SelectFailed);
                }
            }
            return s;
        }

        /// <summary>
        /// @script For Future Use
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public bool SetGraphVariables(string jsonString)
        {
            // jsonString is not used. This only hands off to the graph variables form.
            return GraphHelper.HandleGraphVariablesForm();
        }

        /// <summary>
        /// @script Add a derivative with respect to x=time to a graph view as a new curve
        /// </summary>
        /// <param name="signalName">Algebraic signal name , but we need to have better naming</param>
        /// <param name="adjust">Update the existing view</param>
        public void AddDerivative(string signalName, bool adjust = false)
        {
            // A null name or "None" maps to Guid.Empty, which is passed through to the helper; any
            // other name is looked up by its short name.
            Guid id = signalName == null || signalName == "None"
                ? Guid.Empty : ProxyHelpers.GetVariableIdFromShortName(signalName);
            GraphHelper.AddDerivative(id, adjust);
        }

        /// <summary>
        /// @script Add a second derivative with respect to x=time to a graph view as a new curve
        /// </summary>
        /// <param name="signalName">Algebraic signal name, but we need to have better naming</param>
        /// <param name="adjust">Update the existing view</param>
        public void AddSecondDerivative(string signalName, bool adjust = false)
        {
            Guid id = signalName == null || signalName == "None"
                ? Guid.Empty : ProxyHelpers.GetVariableIdFromShortName(signalName);
            GraphHelper.AddSecondDerivative(id, adjust);
        }

        /// <summary>
        /// @script Add a smoothed signal to a graph view as a new curve
        /// </summary>
        /// <param name="signalName">Algebraic signal name, but we need to have better naming</param>
        /// <param name="adjust">Update the existing view</param>
        public void SmoothSignal(string signalName, bool adjust = false)
        {
            Guid id = signalName == null || signalName == "None"
                ? Guid.Empty : ProxyHelpers.GetVariableIdFromShortName(signalName);
            GraphHelper.SmoothSignal(id, adjust);
        }

        /// <summary>
        /// @script Get and Set the number of values, 1 to 5, used in the smoothing function
        /// </summary>
        public double DerivativeWindow
        {
            get { return GraphHelper.DerivativeWindow; }
            set { GraphHelper.DerivativeWindow = value; }
        }

        /// <summary>
        /// @script Get and Set the number of values, 1 to 5, used in the smoothing function
        /// </summary>
        public double SecondDerivativeWindow
        {
            get { return GraphHelper.SecondDerivativeWindow; }
            set { GraphHelper.SecondDerivativeWindow = value; }
        }

        /// <summary>
        /// @script  Set  the number of values, 1 to 5, used in the smoothing function
        /// </summary>
        public void SetSmoothingWindow(double window)
        {
            // This is a method form of the SmoothWindow setter, so both routes reach the same
            // value.
            SmoothWindow = window;
        }

        /// <summary>
        /// @script  Get and Set the number of values, 1 to 5, used in the smoothing function
        /// </summary>
        public double SmoothWindow
        {
            get { return GraphHelper.SmoothingWindow; }
            set { GraphHelper.SmoothingWindow = value; }
        }

        /// <summary>
        /// @script Send the (stepIndex-1) zone of the file to the current Graph view
        /// </summary>
        /// <param name="stepIndex">Step index starting at 1, 1st Step of sample as 1, 0 for while sample,
        /// -1 for specters, and -3 for dropped down specters</param>
        /// <param name="fileName">File name of the document to use, is empty hte active file is used.</param>
        /// <returns>True if successful</returns>
        /// <remarks> Graph view must be the active view</remarks>
        public bool SendStepToActiveGraph(int stepIndex, string fileName)
        {
            // A zone count of 0 returns false quietly. A count of -1 means the file was not found
            // and aborts the script.
            int zc = DataProxy.GetZoneCount(fileName);
            if (zc == 0)
                return false;
            else if (zc == -1)
            {
                PyNotify.PostErrorAbort(PyNotifyId.FileNotFound);
                return false;
            }
            // The zone is resolved from fileName, but it is sent to the graph of the active
            // document.
            Guid zoneId = GraphHelper.getZoneId(fileName, stepIndex);
            if (zoneId != Guid.Empty)
            {
                DataSet ds = DataProxy.GetActiveDoc();
                return GraphHelper.SendZoneIdActiveGraph((IAppDoc)((IResultsFileMain)ds.Results).Doc, zoneId);
            }
            else
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidZone);
                return false;
            }
        }

        /// <summary>
        /// @script Change the signals used in a  Graph view and set the X axis
        /// </summary>
        /// <remarks>This command displays dialog. This is used for setup of a graph view that the user wil view
        /// without scripting. Most script will call an interface that has this function without parameters
        /// of through a signal notification.</remarks>
        public void AxisLayout()
        {
            this.DoCommand("GraphVariablesSetup");
        }

        /// <summary>
        /// @script Change the axis scaling of a Graph view
        /// </summary>
        /// <remarks>This command displays dialog. This is used for setup of a graph view that the user wil view
        /// without scripting. Most script will call an interface that has this function without parameters
        /// of through a signal notification.</remarks>
        public void AxisScaling()
        {
            this.DoCommand("GraphScaling");
        }

        /// <summary>
        /// @script  Set direction and control all axis limits for all Graph views to auto-scale in the X,Y, and Y2 directions
        /// </summary>
        /// <remarks>This command displays dialog. This is used for setup of a graph view that the user wil view
        /// without scripting. Most script will call an interface that has this function without parameters
        /// of through a signal notification.</remarks>
        public void SetGraphAutoScale()
        {
            this.DoCommand("GraphFullScaleAll");
        }

        private static ICmdConsumer AppCmd
        {
            get { return CommonComponents.ApplicationSupport.ApplicationHelper.CommandConsumer; }
        }

        /// <summary>
        /// The command is queued on the UI thread through InvokeForUI. The return value is always
        /// true and does not reflect the command's result.
        /// </summary>
        private bool DoCommand(string cmdStr, string cmdParameter=null)
        {
            var menuCmd = new MenuItemWrapper(cmdStr) {Parameter = cmdParameter};
            CalroVex.Utils.MainApp.App.InvokeForUI(new Action(() => AppCmd.HandleCmd(menuCmd)));
            return true;
        }


        /// <summary>
        /// The helper is fetched from the application's factory on every access rather than cached.
        /// </summary>
        private IGraphHelper GraphHelper
        {
            get { return ((IHasPyThunkInterfaceFactory) CalroVex.Utils.MainApp.App).PyThunkInterfaceFactory.GraphHelper; }
        }

        private ISpreadsheetHelper SpreadsheetHelper
        {
            get { return ((IHasPyThunkInterfaceFactory)CalroVex.Utils.MainApp.App).PyThunkInterfaceFactory.SpreadsheetHelper; }
        }

        private static IDataHelper dataHelper
        {
            get { return ((IHasPyThunkInterfaceFactory) CalroVex.Utils.MainApp.App).PyThunkInterfaceFactory.DataHelper; }
        }
    }
}
