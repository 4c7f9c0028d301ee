// Stand-in for the host application object: it holds the settings (instrument type, online or not,
// data folder), the preferences, the document list, the instrument and the helpers it hands to the
// scripting library. Not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using CalroVex.CommonComponents.ApplicationSupport;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;

namespace CalroVex.HostStandIn
{
    public class StandInApp : IApp, IDocViewApp, IDocumentManager, IHasInstrument, IHasPyThunkInterfaceFactory, IVariablesApp, IPreferences
    {
        /// <summary>User settings by "section/name".</summary>
        public readonly Dictionary<string, object> Settings = new Dictionary<string, object>();
        public readonly List<ResultsDocBase> Documents = new List<ResultsDocBase>();
        readonly Form mainForm;

        public StandInApp(InstrumentType instrumentType = InstrumentType.ARG2, bool online = true, string dataFolder = null)
        {
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "host-standin-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(DataFolder);
            Settings[PreferencesText.ResultsDocuments + "/" + PreferencesText.Directory] = DataFolder;
            Settings[PreferencesText.Procedures + "/" + PreferencesText.Procedures] = Path.Combine(DataFolder, "Procedures");
            UserLevel = TAUtils.Utils.UserLevel.Standard;
            VariablesHandler = new VariablesHandler(new VariablePreferences());
            Commands = new CommandConsumer(this);
            ApplicationHelper.CommandConsumer = Commands;
            bool discovery = instrumentType == InstrumentType.DiscoveryFRS || instrumentType == InstrumentType.DiscoveryFRSHTR;
            Instrument = discovery ? new ScriptableInstrument(this, instrumentType, online, DataFolder)
                                   : new StandInInstrument(instrumentType, online, DataFolder);
            if (instrumentType >= InstrumentType.Mercury && instrumentType <= InstrumentType.MercuryICP)
                MercuryStandIn.MercuryServices.Register();
            var analysis = new AnalysisHelper(this);
            var graphs = new GraphHelper(this, analysis);
            PyThunkInterfaceFactory = new PyThunkInterfaceFactory
            {
                FormHandler = new UIComponents.FormHandler(),
                AppHelper = new AppHelper(this),
                TextOutHelper = new ConsoleTextOut(),
                GraphHelper = graphs,
                SpreadsheetHelper = graphs,
                DataHelper = new DataHelper(this),
                AnalysisHelper = analysis,
                AnalysisFormHelper = analysis,
                BatchAnalysisHandler = analysis,
                ProcHelper = new ProcedureHelper(this),
                TransformationHelper = new TransformationHelper(),
            };
            mainForm = new Form { Text = "Host application (stand-in) - " + instrumentType, Width = 480, Height = 240 };
        }

        public string DataFolder { get; private set; }
        public CommandConsumer Commands { get; private set; }
        public StandInInstrument Instrument { get; private set; }
        IInstrument IHasInstrument.Instrument { get { return Instrument; } }
        public PyThunkInterfaceFactory PyThunkInterfaceFactory { get; private set; }
        public IVariablesHandler VariablesHandler { get; private set; }
        public VariablePreferences UnitPreferences { get { return (VariablePreferences)VariablesHandler.VariablePreferences; } }
        public TAUtils.Utils.UserLevel UserLevel { get; set; }
        public Form MainForm { get { return mainForm; } }
        public IPreferences Prefs { get { return this; } }
        public bool UIEnabled { get; set; } = true;

        // documents
        public IAppDoc ActiveDoc { get; set; }
        public ResultsDocBase ExperimentDoc { get; set; }
        public IAppDoc OnlineDoc { get { return ExperimentDoc; } }
        public IDocumentManager DocumentManager { get { return this; } }
        public List<IAppDoc> GetDocuments() { lock (Documents) return Documents.Cast<IAppDoc>().ToList(); }

        public ResultsDocBase ActiveResultsDoc { get { return ActiveDoc as ResultsDocBase; } }

        public void AddDocument(ResultsDocBase doc, bool makeActive = true)
        {
            lock (Documents) if (!Documents.Contains(doc)) Documents.Add(doc);
            if (makeActive) ActiveDoc = doc;
        }

        public void RemoveDocument(ResultsDocBase doc)
        {
            lock (Documents) Documents.Remove(doc);
            if (ActiveDoc == doc) ActiveDoc = Documents.LastOrDefault();
            if (ExperimentDoc == doc) ExperimentDoc = null;
        }

        // UI thread
        public object InvokeForUI(Delegate method)
        {
            if (mainForm.IsHandleCreated && mainForm.InvokeRequired)
                return mainForm.Invoke(method);
            try
            {
                return method.DynamicInvoke();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void BeginInvokeForUI(Delegate method)
        {
            if (mainForm.IsHandleCreated && mainForm.InvokeRequired)
                mainForm.BeginInvoke(method);
            else
                InvokeForUI(method);
        }

        // preferences
        public object GetUserSetting(string section, string name, object defaultValue = null)
        {
            return Settings.TryGetValue(section + "/" + name, out object v) ? v : defaultValue;
        }

        public string GetApplicationDataPath(ApplicationDataScope scope, params string[] subFolders)
        {
            string path = Path.Combine(new[] { DataFolder, "AppData", scope.ToString() }.Concat(subFolders).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetDocumentsPath()
        {
            string path = Path.Combine(DataFolder, "Documents");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A file name in the data folder that no document and no file has yet.</summary>
        public string NewDocumentName(string root)
        {
            for (int i = 1; ; i++)
            {
                string name = Path.Combine(DataFolder, root + " " + i + ".tri");
                if (!File.Exists(name) && !Documents.Any(d => string.Equals(d.FileName, name, StringComparison.OrdinalIgnoreCase)))
                    return name;
            }
        }
    }

    /// <summary>The application's menu commands: each known command is logged when handled.</summary>
    public class CommandConsumer : ICmdConsumer
    {
        static readonly string[] fileCommands = { "FilePrint", "FilePrintNoDialog", "FileToSpreadsheet", "FileToNewSpreadsheet" };
        static readonly string[] graphCommands = { "GraphVariablesSetup", "GraphScaling", "GraphFullScaleAll", "GraphHideSelectedSingleVariable",
            "GraphHideUnselectedSingleVariable", "GraphHideSelectedAllVariables", "GraphHideUnselectedAllVariables", "GraphUnhideAll" };
        static readonly string[] appCommands = { "ActivateGeometryFromList", "FileNew", "FileOpen", "ToolsOptions" };

        readonly StandInApp app;
        public readonly List<string> Handled = new List<string>();

        public CommandConsumer(StandInApp app) { this.app = app; }

        /// <summary>File commands need an active document, graph commands an active graph view.
        /// Menu commands belong to the UI thread, as the host's menus do.</summary>
        public bool TweakMenuItem(MenuItemWrapper cmd)
        {
            if (app.MainForm.InvokeRequired)
                throw new InvalidOperationException("command " + cmd.Command + " called off the UI thread");
            var doc = app.ActiveResultsDoc;
            if (fileCommands.Contains(cmd.Command)) cmd.Enabled = doc != null;
            else if (graphCommands.Contains(cmd.Command)) cmd.Enabled = doc != null && doc.ActiveViewType == AppViewType.Graph;
            else if (appCommands.Contains(cmd.Command)) cmd.Enabled = true;
            else return false;
            return true;
        }

        public void HandleCmd(MenuItemWrapper cmd)
        {
            if (!TweakMenuItem(cmd) || !cmd.Enabled)
            {
                HostLog.Write("command " + cmd.Command + " ignored");
                return;
            }
            lock (Handled) Handled.Add(cmd.Command + (cmd.Parameter != null ? " " + cmd.Parameter : ""));
            HostLog.Write("command " + cmd.Command + (cmd.Parameter != null ? " " + cmd.Parameter : ""));
            var doc = app.ActiveResultsDoc;
            if (cmd.Command == "FileToNewSpreadsheet") doc.AddView("Spreadsheet " + doc.Views.Count, AppViewType.Spreadsheet);
        }
    }

    public class ConsoleTextOut : ITextOutSinkHelper
    {
        public void StdOutText(string s) { Console.Out.Write(s); }
        public void StdErrText(string s) { Console.Error.Write(s); }
        public void FlushStream() { Console.Out.Flush(); Console.Error.Flush(); }
    }
}
