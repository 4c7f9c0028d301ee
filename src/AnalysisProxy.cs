using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;
using TANotificationCenter;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// This is intended to be the abstract layer between perspective specific
    /// Analysis and the proxy layer. AnalysisHelper is a PlugIn
    /// </summary>
    public partial class AnalysisProxy
    {

        /// <summary>
        /// Holds the model from the most recent apply or create call. Every parameter getter and
        /// setter below acts on this model only.
        /// </summary>
        private IScriptModelInterface  _lastModel;
        private Guid              _lastModelId = Guid.Empty;
        /// <summary>
        /// Models collected since the last flush. AddAllAnalysis writes them and FlushAnalysis
        /// clears them. Only ApplyLibraryModel (after a successful wait) and ApplyAnalysisModel add
        /// to it; CreateModel never does.
        /// </summary>
        private List<IScriptModelInterface> modelList = new List<IScriptModelInterface>();

        public AnalysisProxy( )
        {
        }

        public IScriptAnalysisInterface AnalysisHelper
        {
            get
            {
                // The application must implement IHasPyThunkInterfaceFactory. Otherwise the cast
                // gives null and the next line throws.
                IHasPyThunkInterfaceFactory iPyThunkInterfaceFactory = MainApp.App as IHasPyThunkInterfaceFactory;
                return iPyThunkInterfaceFactory.PyThunkInterfaceFactory.AnalysisHelper as IScriptAnalysisInterface;
            }
        }
        /// <summary>
        /// Load analysis file to AnalysisDocument class for statistics if it exists.
        /// Otherwise, new file will be written when close
        /// </summary>
        /// <param name="analysisFileName"></param>
        /// <returns>true if successful</returns>
        public bool LoadAnalysisDocument(string analysisFileName)
        {
            // An existing file is loaded so new results can be added to it. A missing file gives
            // an empty document that only carries the target name.
            if (File.Exists(analysisFileName))
            {
                AnalysisFile = new AnalysisDocument(analysisFileName);
            }
            else 
            {
                AnalysisFile = new AnalysisDocument();
                AnalysisFile.FileName = analysisFileName;
            }
            // Only the document's validity is reported. The file itself is not written here.
            return AnalysisFile.IsValid;
        }

        public bool IsValid 
        {
            // Valid only when a model exists and reports itself valid. Every parameter accessor
            // that checks this returns an empty array, null, NaN or false otherwise.
            get { return _lastModel != null && _lastModel.IsValid; }
        }
        /// <summary>
        /// Tests if analysis is valid
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns>true if valid; otherwise false</returns>
        public bool CanUseModel(string modelName)
        {
            return AnalysisHelper.CanUseModel(modelName);
        }
        /// <summary>
        /// Return analyses applicable for an input variable list
        /// </summary>
        /// <param name="variable_list">input variable list</param>
        /// <returns>string array of analysis names</returns>
        public string[] ValidModelNames(string[] variable_list)
        {
            return AnalysisHelper.ValidModelNames(
               ProxyHelpers.BuildVarGuidList(variable_list.ToList())).ToArray();
        }
        /// <summary>
        /// Applies an analysis template to current view. This function relies to calling thread blocking until it is executed. 
        /// </summary>
        /// <param name="modelName">analysis name</param>
        /// <returns>true if successful; otherwise false</returns>
        public bool ApplyLibraryModel(string modelName)
        {
            try
            {
                int currentThread = Thread.CurrentThread.ManagedThreadId;
                Trace.WriteLine("ApplyLibraryModel("+ modelName + ") thread: "+ currentThread);

                _lastModel = AnalysisHelper.ApplyAnalysisModel(modelName);
                if (_lastModel != null)
                {
                    // Blocks this thread until the model reports done. If this runs on the thread
                    // that must finish the analysis, the call waits until WaitDone returns false.
                    bool anaModelIsDone = _lastModel.WaitDone(); // this will block the proxy calling thread

                    if (!anaModelIsDone)
                    {
                        // A false result from WaitDone is treated as a timeout. The model stays in
                        // _lastModel but is not written or added to modelList.
                        PyNotify.PostErrorAbort(PyNotifyId.AnalysisTimeOut, null);
                    }
                    else
                    {
                        // Write to the open analysis file first. Adding to modelList as well means
                        // AddAllAnalysis would write this model a second time unless FlushAnalysis
                        // ran in between.
                        AddLastAnalysis();
                        modelList.Add(_lastModel);
                        return true;
                    }
                }
                return false;

            }
            catch (Exception)
            {
                // Any exception from applying or waiting is reported as AnalysisFailed and the
                // method returns false. _lastModel may already point at the new model.
                PyNotify.PostErrorAbort(PyNotifyId.AnalysisFailed, null);
            }
            return false;
        }

        public bool ApplyLibraryModelToOverlay(string modelName)
        {
            // Outside an overlay view nothing is applied, yet the method still returns true.
            if(GraphHelper.IsOverlayView)
            {
                // The cast assumes BuildOverlayZoneList returns a List<object>. Any other type
                // throws InvalidCastException.
                List<object> zone_list = (List<object>) GraphHelper.BuildOverlayZoneList();
                foreach(object zone in zone_list)
                {
                    GraphHelper.ApplyAnalysisToOverlayZone(zone, modelName);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a plot in the view when applying a model without blocking wait
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns></returns>
        public bool ApplyAnalysisModel (string modelName)
        {
            // No wait happens here, so AddLastAnalysis may record a model that has not finished. A
            // null result (an unknown model name, say) is not recorded and false is returned.
            _lastModel = AnalysisHelper.ApplyAnalysisModel(modelName);
            if (_lastModel == null)
                return false;
            AddLastAnalysis();
            modelList.Add(_lastModel);
            return true;

        }

        public bool MatchVariables()
        {
            return true;
        }

        /// <summary>
        ///  Creates a model without any adding a plot to view
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="zone"></param>
        /// <param name="xVariableName"></param>
        /// <param name="yVariableName"></param>
        /// <returns></returns>
        public bool CreateModel(string modelName, ResultsZone zone, string xVariableName, string yVariableName)
        {
            _lastModel = AnalysisHelper.CreateModelNoView(modelName, zone, xVariableName, yVariableName);

            // No model (an unknown model name, say) gives false.
            return IsValid;
        }

        public bool CreateModel(string modelName, DataMatrix zoneMatrix, string xVariableName, string yVariableName)
        {
            return CreateModel(modelName, zoneMatrix.Zone, xVariableName, yVariableName);
        }

        public bool StartModel()
        {
            if (!IsValid)
            {
                return false;
            }

            return _lastModel.StartModel();
        }

        public bool AcceptModel()
        {
            if (!IsValid)
            {
                return false;
            }

            return _lastModel.AcceptModel();
        }
        /// <summary>
        /// Assuming that we have created a ModelBlankWithNoDataView, we can now edit it then view it.
        /// </summary>
        /// <returns></returns>
        public bool EditModel()
        {
            AnalysisFormHelper.QueryAnalysisForm(_lastModel);
            return true;
        }

        public string SelectModel(DataMatrix dm)
        {
            // Determine valid Analysis from current Variable Names
            string[] modelNames = ValidModelNames(dm.GetVariables());

            // Show selection list (Throws out any analysis not valid for passed view type)
            return AnalysisFormHelper.SelectModelFromList(modelNames.ToList<string>());
        }

        /// <summary>
        /// Get list of analysis param names
        /// </summary>
        public string[] ModelParameters
        {
            get
            {
                if (!IsValid)
                {
                    return new string[0];
                }
                return _lastModel.ModelParameters.ToArray();
            }
        }

        public object GetModelParameter(string paramName)
        {
            if (!IsValid)
            {
                return null;
            }

            return _lastModel.GetModelParameter(paramName);
        }

        /// <summary>
        /// Fetch the analysis result for conclusion
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public object GetModelOutputParameter(string paramName)
        {
            if (!IsValid)
            {
                return null;
            }

            return _lastModel.GetOutputParameter(paramName);
        }

        /// <summary>
        /// Fetch the analysis result for conclusion
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public object GetModelLabelParameter(string paramName)
        {
            // The literal string "None" is returned when there is no valid model, when paramName
            // is "none", and never null from this path.
            object res = "None";

            if (IsValid)
            {
                // Case-insensitive, so "PassFail" and "PASSFAIL" match as well.
                if (paramName.Equals("passfail", StringComparison.InvariantCultureIgnoreCase))
                {
                    var plist = _lastModel.GetPassFailLabels();
                    var newPlist = new List<string>();
                    foreach (var it in plist)
                    {
                        // Removes each "\f0\r" sequence from a pass/fail label. For example,
                        // "Pass\f0\r" becomes "Pass".
                        var newPlr = it.Replace("\\f0\\r", "");
                        newPlist.Add(newPlr);

                    }
                    res = newPlist;
                }
                else if (!paramName.Equals("none", StringComparison.InvariantCultureIgnoreCase))
                {
                    res = _lastModel.GetLabelValue(paramName);
                }
            }
            return res;
        }

        public bool SetModelParameter(string parameterName, object parameterValue)
        {
            if (!IsValid)
            {
                return false;
            }

            return _lastModel.SetModelParameter(parameterName, parameterValue);
        }

        /// <summary>
        /// Returns parameter names to be used for peak find, integral, baseline integral
        /// </summary>
        public string[] LimitParameters
        {
            get
            {
                if (!IsValid)
                {
                    return new string[0];
                }

                return _lastModel.LimitParameters.ToArray();
            }
        }

        public object GetLimitParameter(string paramName)
        {
            if (!IsValid)
            {
                return null;
            }

            return _lastModel.GetLimitParameter(paramName);
        }

        public object GetLimitParameter(int index)
        {
            if (!IsValid)
            {
                return null;
            }

            return _lastModel.GetLimitParameter(index);
        }

        public bool SetLimitParameter(string parameterName, object parameterValue)
        {
            if (!IsValid)
            {
                return false;
            }

            return _lastModel.SetLimitParameter(parameterName, parameterValue);
        }

        public bool SetLimitParameter(int index, object parameterValue)
        {
            if (!IsValid)
            {
                return false;
            }

            return _lastModel.SetLimitParameter(index, parameterValue);
        }

        public string[] InputParameters
        {
            get
            {
                if (!IsValid)
                {
                    return new string[0];
                }

                return _lastModel.InputParameters.ToArray();
            }
        }

        public object GetInputParameter(string paramName)
        {
            if (!IsValid)
            {
                return null;
            }

            return _lastModel.GetInputParameter(paramName);
        }

        public bool SetInputParameter(string parameterName, object parameterValue)
        {
            if (!IsValid)
            {
                return false;
            }

            return _lastModel.SetInputParameter(parameterName, parameterValue);
        }

        /// <summary>
        /// Returns analysis output values to be used by Python
        /// </summary>
        public string[] OutputParameters
        {
            get
            {
                if (!IsValid)
                {
                    return new string[0];
                }

                return _lastModel.OutputParameters.ToArray();
            }
        }

        public object GetOutputParameter(string paramName)
        {
            if (!IsValid)
            {
                return null;
            }

            return _lastModel.GetOutputParameter(paramName);
        }

        /// <summary>
        /// Returns analysis cal names to be used by Python
        /// </summary>
        public string[] CalculatedParameters
        {
            get
            {
                if (!IsValid)
                {
                    return new string[0];
                }

                return _lastModel.CalculatedParameters.ToArray();
            }
        }

        public double GetCalculatedParameter(string paramName)
        {
            if (!IsValid)
            {
                return double.NaN;
            }

            return _lastModel.GetCalculatedParameter(paramName);
        }

        /// <summary>
        /// Get list of analysis output names
        /// </summary>
        public string[] OutputParam
        {
            get 
            {
                // Unlike OutputParameters, this checks only for null and not IsValid, so an
                // invalid model still answers.
                if (_lastModel != null)
                {
                    return _lastModel.OutputParameters.ToArray();
                }
                return new string[0];
            }
        }
        /// <summary>
        /// Get analysis output value
        /// </summary>
        /// <param name="paramName"></param>
        public object GetOutputParam(string paramName)
        {
            if (_lastModel != null)
            {
                // The name is lower-cased before lookup, so matching depends on the model storing
                // lower-case keys. Without a model this returns 0 (a double), not null.
                return _lastModel.GetOutputParameter(paramName.ToLower());
            }
            return 0d;
        }

        public object GetOutputParam(int index)
        {
            if (_lastModel != null)
            {
                return _lastModel.GetOutputParameter(index);
            }
            // Without a model this returns NaN, while the string overload returns 0.
            return Double.NaN;
        }
        /// <summary>
        /// Get # of parameters in analysis model
        /// </summary>
        public int ParamCount
        {
            get 
            {
                if (_lastModel == null)
                {
                    return 0;
                }
                // Counts model parameters only, not limit, input or output parameters.
                return _lastModel.ModelParameters.Count; 
            }
        }

        public object GetInputParam(string probName)
        {
            // Throws NullReferenceException if probName is null, even when no model exists.
            probName = probName.ToLower();
            if (_lastModel != null)
            {
                return _lastModel.GetInputParameter(probName);
            }
            return 0d;
        }

        /// <summary>
        /// Set analysis integral & peak limit variables
        /// </summary>
        /// <param name="xVarName">x variable name</param>
        /// <param name="yVarName">y variable name</param>
        /// <returns></returns>
        public bool SetModelVariables(string xVarName, string yVarName)
        {
            Guid xVarId = ProxyHelpers.GetVariableIdFromShortName(xVarName);
            Guid yVarId = ProxyHelpers.GetVariableIdFromShortName(yVarName);
            IAppView curView = getAnalysisView();
            // Both names must resolve to variable ids and an analysis view must exist. The id list
            // built here is not passed on, so only this check decides the result.
            if (xVarId != Guid.Empty && yVarId != Guid.Empty && curView != null)
            {
                List<Guid> ids = new List<Guid>();
                ids.Add(yVarId);
                return true;
            }
            return false;
            
        }
        /// <summary>
        /// Return number of analysis view cursors
        /// </summary>
        public int CursorCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Set cursor location to index in points array
        /// </summary>
        /// <param name="cursorIndex"></param>
        /// <param name="PtIndex"></param>
        /// <returns></returns>
        public bool SetCursorIndex(int cursorIndex, int PtIndex)
        {
            return false;
        }

        /// <summary>
        /// Set cursor location to point(x) value
        /// </summary>
        /// <param name="cursorIndex"></param>
        /// <param name="PtValue"></param>
        /// <returns></returns>
        public bool SetCursorIndex(int cursorIndex, double PtValue)
        {
            return false;
        }

        /// <summary>
        /// Write analysis results to the passed file
        /// </summary>
        /// <param name="analysisFileName"></param>
        /// 
        public bool AppendAnalysisResults(string analysisFileName)
        {
            // Always builds a new document from the file and replaces any document opened by
            // LoadAnalysisDocument.
            AnalysisFile = new AnalysisDocument(analysisFileName);
            // Writes every collected model, then empties the list so the next append does not
            // write them again.
            AddAllAnalysis();
            FlushAnalysis();
            return true;
        }

        public AnalysisDocument AnalysisFile { get; set; }
        /// <summary>
        /// Add data from last analysis to analysis file
        /// </summary>
        /// <returns></returns>
        public bool AddLastAnalysis()
        {
            // Short-circuits, so AddAnalysis is called only when a valid model and an open
            // document both exist. A false result does not tell which one is missing.
            return _lastModel != null && _lastModel.IsValid && AnalysisFile != null && AnalysisFile.AddAnalysis(_lastModel);
        }

        public bool AddAllAnalysis()
        {
            // Without an open document nothing is written and modelList is left unchanged.
            if (AnalysisFile != null)
            {
                foreach (var model in modelList)
                {
                    AnalysisFile.AddAnalysis(model);
                }
                
                return true;
            }
            return false;
        }
        public void FlushAnalysis()
        {
            modelList.Clear();
        }
        /// <summary>
        /// This method is used by Python script to apply an analysis template file to current TRIOS project.
        /// </summary>
        /// <param name="analysisFile"></param>
        /// <returns></returns>
        public bool ApplyAnalysisTemplate(string analysisFile)
        {
            // The template is applied to whichever document is active at call time. A null active
            // document is passed on as is.
            IAppDoc curDoc = AppProxy.ActiveDoc;
            return AnalysisFormHelper.InvokeApplyAnalysisTemplate(curDoc, analysisFile);
            
        }

        private IAnalysisFormHandler AnalysisFormHelper
        {
            get {
                // Same cast as AnalysisHelper, and it throws the same way when the application
                // lacks the factory.
                return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.AnalysisFormHelper;
            }
        }

        private IGraphHelper GraphHelper
        {
            get
            {
                return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.GraphHelper;
            }
        }
        #region private helpers

        private int getParameterIndex(string prefix, string paramName)
        {
            int parameterIndex = -1;
            
            if (paramName.StartsWith(prefix))
            {
                int indexStart = prefix.Length;
                // If the suffix is not an integer, TryParse sets parameterIndex to 0, not -1. So
                // "P" + "abc" gives 0, while a name without the prefix gives -1.
                int.TryParse(paramName.Substring(indexStart), out parameterIndex);
            }
            return parameterIndex;
        }
        #endregion
    }
}
