// Stand-in for the host application's scripting contracts (CalroVex.Utils.PyThunk): the helpers the
// host hands to the scripting library through its interface factory. Not the real host.
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.Utils.PyThunk
{
    public interface ITextOutSinkHelper
    {
        void StdErrText(string s);
        void StdOutText(string s);
        void FlushStream();
    }

    public interface IFormHandler
    {
        void DisplayException(string exType, string[] traceBack);
        string GetInputFormString(string title, string prompt, string defaultValue);
        int GetInputFormInt(string title, string prompt, int defaultValue);
        double GetInputFormDouble(string title, string prompt, double defaultValue);
        string GetInputFormButton(string title, string prompt, string[] buttons);
        void RunInstrumentCalibration(object calibrationForm);
        bool QuerySampleName(ref string sampleName, ref string operatorName, ref string notes, ref string project);
    }

    public enum ReportToken { SampleName, Operator, Notes, Project, Date, FileName, Procedure, Geometry }

    public interface IAppHelper
    {
        bool UIEnabled { get; }
        void SetUIEnabled(bool enabled);
        bool AddReportText(string text, IAppDoc doc);
        bool InsertReportToken(IAppDoc doc, ReportToken token);
        bool BuildReport(string reportFileName, IAppDoc doc);
        bool PrintPDFToFile(string pdfFileName);
    }

    public enum StampType { DottedVert, RedVert }

    public interface IGraphHelper
    {
        bool IsGraphView { get; }
        bool IsOverlayView { get; }
        bool IsSpreadsheetView { get; }
        bool HasGraphSelection { get; }
        int OverlayCount { get; }
        double DerivativeWindow { get; set; }
        double SecondDerivativeWindow { get; set; }
        double SmoothingWindow { get; set; }
        void AddAnnotationToActiveGraph(string text, string color, int x, int y);
        bool SetActiveGraphVariables(string xVar, List<string> yLeft, List<string> yRight, List<string> y2Left, List<string> y2Right);
        void RemoveAllViews(IAppDoc doc);
        void SetAxisLog(Enum axis, bool log);
        void SetAxisAutoScale(Enum axis);
        void SetAxisScale(Enum axis, double min, double max);
        bool LoadGraphVariables(string fileName);
        bool LoadGraphSettings(string fileName);
        bool SelectVariableIndices(string name, int minIndex, int maxIndex);
        bool SelectVariableRange(string name, double minValue, double maxValue);
        bool SelectVariable(string name);
        void SendAllToNewOverlay(List<IAppDoc> docs);
        IAppDoc CreateNewOverlay();
        IAppDoc CreateNewControlChart();
        List<object> BuildGraphCuves();
        bool SendZoneToActiveGraph(IAppDoc doc, int zone);
        bool SendZoneToNewGraph(IAppDoc doc, int zone);
        bool SendZoneToNewSpreadsheet(IAppDoc doc, int zone);
        bool GraphRemoveStepIndex(IAppDoc doc, int zone);
        bool StampSelectedData(string annotation);
        bool StampSelectedData(StampType stampType);
        bool HandleGraphVariablesForm();
        void AddDerivative(Guid variableId, bool adjust);
        void AddSecondDerivative(Guid variableId, bool adjust);
        void SmoothSignal(Guid variableId, bool adjust);
        Guid getZoneId(string fileName, int stepIndex);
        bool SendZoneIdActiveGraph(IAppDoc doc, Guid zoneId);
        object BuildOverlayZoneList();
        void ApplyAnalysisToOverlayZone(object zone, string modelName);
    }

    public interface ISpreadsheetHelper
    {
        bool LoadSpreadsheetVariables(string fileName);
    }

    public interface IDataHelper
    {
        IAppDoc ActiveResultsDoc { get; }
        string DataPath { get; }
        bool YesToAll { get; set; }
        bool NoToAll { get; set; }
        bool IsDocumentLoaded(string fileName);
        bool IsDocumentLoadedEx(string fileName, out string actualFileName);
        IAppDoc LoadDocument(string fileName);
        IAppDoc LoadHiddenDocument(string fileName);
        IAppDoc CreateNewDocument();
        void AddDocumentToFileManager(IAppDoc doc);
        void DisplayDocument(IAppDoc doc);
        bool CloseResultsDoc(IAppDoc doc, bool promptForSave);
        int ActiveZoneIndex(IAppDoc doc);
        string ScalarIdToName(Guid scalarId);
        string VariableIdToName(Guid variableId);
        List<Guid> BuildAbstractSignalList(string instrumentTypeName, string procedureTypeString, bool extended);
        bool ExportFileToText(IAppDoc doc, string fileName);
        bool ExportToText(IAppDoc doc, string destination, TextColumnSeparator separator, bool showParameters);
        bool ExportFileToExcel(IAppDoc doc, string destination, TextColumnSeparator separator, bool useWorkSheets, bool showParameters);
        bool ExportToXml(IAppDoc doc, string destination, bool useOldFormat);
        object LoadProcedureFromFile(string fileName);
    }

    public interface IBatchAnalysis
    {
        bool AddAnalysisToDoc(IAppDoc doc, string analysisFileName);
        bool AddStepAnalysisToDoc(IAppDoc doc, string controlChartFileName);
    }

    public interface IProcedureHelper
    {
        bool LoadProcedureFile(string fileName);
        bool MakeExperimentActive();
        object GetActiveDocProcedure();
        void SetFocusToExperiment();
        bool RunActiveDocument();
        bool RunProcedure(Procedure procedure);
        bool SaveProcedure(Procedure procedure, string fileName);
        bool EditProcedure(Procedure procedure);
        bool EditProcedureStep(Procedure step);
        bool SetSampleInformation(string sampleName, string operatorName, string notes, string project);
        void CreateNewExperiment();
    }

    public interface IScriptTransformation
    {
        bool CanTransform(string transformName, ResultsZone zone);
        bool CanTransform(string transformName, IResultsFile results);
    }

    public interface IScriptModelInterface
    {
        bool IsValid { get; }
        bool WaitDone();
        bool StartModel();
        bool AcceptModel();
        List<string> ModelParameters { get; }
        List<string> LimitParameters { get; }
        List<string> InputParameters { get; }
        List<string> OutputParameters { get; }
        List<string> CalculatedParameters { get; }
        object GetModelParameter(string name);
        bool SetModelParameter(string name, object value);
        object GetLimitParameter(string name);
        object GetLimitParameter(int index);
        bool SetLimitParameter(string name, object value);
        bool SetLimitParameter(int index, object value);
        object GetInputParameter(string name);
        bool SetInputParameter(string name, object value);
        object GetOutputParameter(string name);
        object GetOutputParameter(int index);
        double GetCalculatedParameter(string name);
        List<string> GetPassFailLabels();
        object GetLabelValue(string name);
    }

    public interface IScriptAnalysisInterface
    {
        bool CanUseModel(string modelName);
        List<string> ValidModelNames(List<Guid> variableIds);
        IScriptModelInterface ApplyAnalysisModel(string modelName);
        IScriptModelInterface CreateModelNoView(string modelName, ResultsZone zone, string xVariableName, string yVariableName);
    }

    public interface IAnalysisFormHandler
    {
        void QueryAnalysisForm(IScriptModelInterface model);
        string SelectModelFromList(List<string> modelNames);
        bool InvokeApplyAnalysisTemplate(IAppDoc doc, string templateFileName);
    }

    /// <summary>What the host hands to the scripting library.</summary>
    public class PyThunkInterfaceFactory
    {
        public IFormHandler FormHandler { get; set; }
        public IAppHelper AppHelper { get; set; }
        public ITextOutSinkHelper TextOutHelper { get; set; }
        public IGraphHelper GraphHelper { get; set; }
        public ISpreadsheetHelper SpreadsheetHelper { get; set; }
        public IDataHelper DataHelper { get; set; }
        public object AnalysisHelper { get; set; }
        public IAnalysisFormHandler AnalysisFormHelper { get; set; }
        public IBatchAnalysis BatchAnalysisHandler { get; set; }
        public IProcedureHelper ProcHelper { get; set; }
        public object TransformationHelper { get; set; }
    }

    public interface IHasPyThunkInterfaceFactory
    {
        PyThunkInterfaceFactory PyThunkInterfaceFactory { get; }
    }

    /// <summary>The data kinds of the host's processing; the scripting library imports it statically.</summary>
    public static class ProcessDataTypes
    {
    }
}

namespace CalroVex.Utils.PyThunk.Units
{
    public enum GeneralUnits { Si, Cgs }
    public enum TemperatureUnits { Celsius, Kelvin, Fahrenheit, Rankine }
    public enum TimeUnits { Seconds, S = Seconds, Minutes, Min = Minutes }
    public enum GapUnits { Millimeters, MicroMeters }
    public enum AngleUnits { Radians, Degrees }
    public enum StrainUnits { Normal, Percent }
    public enum ForceUnits { Newtons, Grams, Dynes }
    public enum TorqueUnits { MicroNewtonMeters, MilliNewtonMeters, NewtonMeters }
    public enum FrequencyUnits { RadiansPerSecond, Hertz }

    public class UnitsHandlerBase
    {
        public GeneralUnits General { get; set; }
        public TemperatureUnits Temperature { get; set; }
        public TimeUnits Time { get; set; }
        public GapUnits Gap { get; set; }
        public AngleUnits Angle { get; set; }
        public StrainUnits Strain { get; set; }
        public ForceUnits Force { get; set; }
        public TorqueUnits Torque { get; set; }
        public FrequencyUnits Frequency { get; set; }
    }
}
