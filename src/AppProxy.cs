/*
 * Gives scripts a single object for reaching the host application: folder paths converted to
 * forward-slash form, experiment-option requests sent through the request center, menu commands,
 * message boxes, input forms, file and folder dialogs, window visibility, and the instrument and
 * calibration proxies. Nearly every member reads the application singleton MainApp.App and casts
 * it to whichever interface it needs. Dialogs and command checks are passed to the UI thread with
 * InvokeForUI or ProxyHelpers.InvokeForUIRtn, and each result is read back from a variable that
 * the delegate fills in. The one piece of state shared across instances is the static
 * instrument-proxy cache, which the first read of the instrument property fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using CalroVex.CommonComponents.ApplicationSupport;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.PyThunk.Instrument;
using CalroVex.CommonComponents.PyThunk.UI;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.UIComponents;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;
using CalroVex.Utils.PyThunk.Units;
using IApp = CalroVex.Utils.IApp;

namespace CalroVex.CommonComponents.PyThunk
{
    public class AppProxy
    {
        /// <summary>
        /// Root for script support folders under the common application data folder. BlocklyRoot
        /// and TAPyRoot are built from its value when the type initializes, so assigning a new
        /// value here later does not change them.
        /// </summary>
        public static string MethodBuilderRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\TA Instruments\TRIOS\Scripting\";

        public static string BlocklyRoot = MethodBuilderRoot + @"Blockly\";

        public static string TAPyRoot = MethodBuilderRoot + @"TAPyLib\";

        private static readonly char[] trimChars = new char[] { ',' };

        public static string TAPythonLibraryDirectory
        {
            get
            {
                string tPyRoot = "";
                // Splitting on backslash and adding "/" after each token turns Windows separators
                // into forward slashes. The root's trailing backslash is trimmed first, so the result
                // ends in a single "/", for example "C:/x/" for "C:\x\".
                foreach (string token in TAPyRoot.TrimEnd('\\').Split(new char[] { '\\' }))
                    tPyRoot += token + "/";

                return tPyRoot;
            }
        }

        /// <summary>
        /// Reads the user's procedures setting. A null setting gives "". Any other value gets
        /// forward slashes and exactly one trailing "/", so "C:\Procs" becomes "C:/Procs/".
        /// </summary>
        public static string ProcedureDirectory
        {
            get
            {
                string retVal = (string)MainApp.App.Prefs.GetUserSetting(PreferencesText.Procedures, PreferencesText.Procedures);

                if (retVal != null)
                {
                    retVal = pythonicFileString(retVal);
                    if (! retVal.EndsWith("/"))
                        retVal = retVal + "/";

                    return retVal;
                }
                
                return "";
            }
        }

        /// <summary>
        /// Falls back to the user's Personal folder when no results directory is stored. Unlike
        /// ProcedureDirectory, no trailing "/" is added.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                return pythonicFileString((string)MainApp.App.Prefs.GetUserSetting(PreferencesText.ResultsDocuments, PreferencesText.Directory, Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
            }
        }

        public static string AppDirectory
        {
            get
            {
                return pythonicFileString(MainApp.App.Prefs.GetApplicationDataPath(ApplicationDataScope.Path, new string[0]));
            }
        }

        public static string CurrentWindowsUser
        {
            get
            {
                return WindowsIdentity.GetCurrent().Name;
            }
        }

        /// <summary>
        /// Assumes MainApp.App implements IDocViewApp. If it does not, the "as" cast yields null
        /// and reading ActiveDoc throws. OnlineDoc below works the same way.
        /// </summary>
        public static IAppDoc ActiveDoc
        {
            get
            {
                return (MainApp.App as IDocViewApp).ActiveDoc;
            }
        }
        public static IAppDoc OnlineDoc
        {
            get
            {
                return (MainApp.App as IDocViewApp).OnlineDoc;
            }
        }

        public Dictionary<int, object> Tell(string facility, string todo, Dictionary<int, object> withthis)
        {
            return null;
        }

        public void Tell(RequestCenter.IRequest request)
        {
            RequestCenter.RequestCenter.Manager.HandleRequest(request);
        }

        /// <summary>
        /// Loads the options only while an instrument is online, and sends PERSIST "false" with the
        /// path. When offline, an InstrumentOffline error-abort is posted instead. The save and
        /// refresh methods follow the same online check and offline error.
        /// </summary>
        public void loadExperimentOptions(string path)
        {
            if (isOnlineInstrument)
            {
                var request = new RequestCenter.Request()
                {
                    Facility = "ExperimentOptions",
                    Command = "LOAD_EXPERIMENT_OPTIONS",
                    Info = new Dictionary<string, string>()
                    {
                        { "FILEPATH", path },
                        { "PERSIST", "false" }
                    }
                };
                RequestCenter.RequestCenter.Manager.HandleRequest(request);
            }
            else
            {
                PyNotify.PostErrorAbort(PyNotifyId.InstrumentOffline, null);
            }
        }

        public void saveExperimentOptions(string path)
        {
            if (isOnlineInstrument)
            {
                var request = new RequestCenter.Request()
                {
                    Facility = "ExperimentOptions",
                    Command = "SAVE_EXPERIMENT_OPTIONS",
                    Info = new Dictionary<string, string>()
                    {
                        { "FILEPATH", path }
                    }
                };
                RequestCenter.RequestCenter.Manager.HandleRequest(request);
            }
            else
            {
                PyNotify.PostErrorAbort(PyNotifyId.InstrumentOffline, null);
            }
        }

        public void refreshExperimentOptions()
        {
            if (isOnlineInstrument)
            {
                var request = new RequestCenter.Request()
                {
                    Facility = "ExperimentOptions",
                    Command = "REFRESH_EXPERIMENT_OPTIONS",
                    Info = new Dictionary<string, string>()
                };
                RequestCenter.RequestCenter.Manager.HandleRequest(request);
            }
            else
            {
                PyNotify.PostErrorAbort(PyNotifyId.InstrumentOffline, null);
            }
        }

        public AppProxy()
        {
            // Constructing a proxy sends a save request for the experiment options with an empty
            // file path. Like saveExperimentOptions, it is sent only when the instrument is online.
            var request = new RequestCenter.Request()
            {
                Facility = "ExperimentOptions",
                Command = "SAVE_EXPERIMENT_OPTIONS",
                Info = new Dictionary<string, string>()
                    {
                        { "FILEPATH", "" }
                    }
            };
            if (isOnlineInstrument)
                RequestCenter.RequestCenter.Manager.HandleRequest(request);
        }

        /// <summary>
        /// Runs the command on the UI thread through the command consumer. The true result only
        /// means the command was handed over; it says nothing about whether the command ran or
        /// succeeded.
        /// </summary>
        public bool DoCommand(string cmdStr, string cmdParameter = null)
        {
            var cmd = new MenuItemWrapper(cmdStr) { Parameter = cmdParameter };
            MainApp.App.InvokeForUI(new Action(() => AppCmd.HandleCmd(cmd)));

            return true;
        }

        /// <summary>
        /// Does nothing when the application has no document view or no active document. Otherwise
        /// it saves the active document to the given path without prompting.
        /// </summary>
        public void SaveFileNoAsk(string path)
        {
            IDocViewApp docViewApp = MainApp.App as IDocViewApp;
            if (docViewApp != null && docViewApp.ActiveDoc != null)
                ((IAppDocEx)docViewApp.ActiveDoc).SaveAs(path, null);
        }

        /// <summary>
        /// A command string counts as valid when TweakMenuItem accepts a wrapper built from it. If
        /// the UI call returns anything other than a bool, such as null, the answer is false.
        /// </summary>
        public bool IsCommand(string cmdStr)
        {
            var res = ProxyHelpers.InvokeForUIRtn(new Func<bool>(() => validCommandString(cmdStr)));
            return res is bool ? (bool)res : false;
        }

        /// <summary>
        /// CanDoCommand also requires the wrapper to be Enabled after TweakMenuItem has run. The
        /// &amp;&amp; evaluates left to right, so Enabled is read only once the tweak has updated
        /// the wrapper.
        /// </summary>
        public bool CanDoCommand(string cmdStr)
        {
            var res = ProxyHelpers.InvokeForUIRtn(new Func<bool>(() => canDoCommand(cmdStr)));
            return res is bool ? (bool)res : false;
        }

        public void SetUIEnabled(bool bEnabled)
        {
            AppHelper.SetUIEnabled(bEnabled);
        }

        public bool IsUIEnabled
        {
            get
            {
                return AppHelper.UIEnabled;
            }
        }

        /// <summary>
        /// The message text turns the two-character sequence backslash-n into CRLF and "\%" into
        /// "%". The title only gets the "%" replacement. The enum casts convert by number, so each
        /// button and icon value maps to the WinForms member with the same number. The result
        /// starts as None and is overwritten by the delegate.
        /// </summary>
        public MessageBoxResults ShowMessage(string titleStr, string prompt, MessageBoxButtonType buttons = MessageBoxButtonType.OK, MessageBoxIconType icon = MessageBoxIconType.Asterisk)
        {
            prompt = prompt.Replace("\\n", "\r\n").Replace("\\%","%");
            titleStr = titleStr.Replace("\\%", "%");

            MessageBoxResults dr = MessageBoxResults.None;
            MainApp.App.InvokeForUI(new Action(() => { dr = showMessage(titleStr, prompt, (MessageBoxButtons)buttons, (MessageBoxIcon)icon); }));

            return dr;
        }

        public MessageBoxResults ShowAlertMessage(string prompt)
        {
            return ShowMessage("Alert", prompt, MessageBoxButtonType.OK, MessageBoxIconType.Asterisk);
        }

        /// <summary>
        /// An array is shown one element per line. For any other object the box shows its type name
        /// rather than its value.
        /// </summary>
        public MessageBoxResults ShowAlertMessage(object obj)
        {
            if (obj is Array)
            {
                StringBuilder sb = new StringBuilder();
                foreach (object item in (obj as Array))
                    sb.AppendLine(item.ToString());
                return ShowMessage("Alert", sb.ToString(), MessageBoxButtonType.OK, MessageBoxIconType.Asterisk);
            }
            else
                return ShowMessage("Alert", obj.GetType().ToString(), MessageBoxButtonType.OK, MessageBoxIconType.Asterisk);
        }

        public MessageBoxResults ShowAlertMessage(List<string> promptList)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in promptList)
                sb.AppendLine(item);

            return ShowMessage("Alert", sb.ToString(), MessageBoxButtonType.OK, MessageBoxIconType.Asterisk);
        }

        public string InputFormSingle(string promptString)
        {
            return PromptVariable("Input Value", promptString, "");
        }

        /// <summary>
        /// Items of an enumerable are joined with commas, and the last comma is trimmed using
        /// trimChars, so {1, 2, 3} becomes "1,2,3". A string passed as object is enumerable too, so
        /// "ab" would become "a,b".
        /// </summary>
        public string InputFormSingle(object promptObj)
        {
            string promptString = string.Empty;
            if (promptObj is System.Collections.IEnumerable)
            {
                foreach (object obj in (System.Collections.IEnumerable)promptObj)
                    promptString = promptString + obj.ToString() + ",";
                promptString = promptString.TrimEnd(trimChars);
            }
            else
                promptString = promptObj.ToString();

            return InputFormSingle(promptString);
        }

        /// <summary>
        /// Script codes are placed in the range 15000 to 15999. A code above 999 is replaced by 0
        /// first, so 42 becomes 15042 and 1200 becomes 15000.
        /// </summary>
        public void ShowNotification(NotifyType notificationLevel, ushort notificationCode, string message, bool showDialog = false)
        {
            if (notificationCode > 999) notificationCode = 0;
            ushort channel_notificationCode = (ushort)(15000 + notificationCode);
        
            if (showDialog)
                MainAppNotify.NotifyDialog(notificationLevel, channel_notificationCode, message, null);
            else
                MainAppNotify.NotifyNoDialog(notificationLevel, channel_notificationCode, message, null);
        }

        /// <summary>
        /// The form is created on the calling thread, and its FormId is read there.
        /// BeginInvokeForUI only queues the modal display, so the id is returned at once and can
        /// later be passed to PopMessage.
        /// </summary>
        public Guid PushMessage( string title, string prompt)
        {
            MsgForm form = null; 
            form = new MsgForm();

            MainApp.App.BeginInvokeForUI(new Action(() => {
                form.FormTitle = title;
                form.Prompt = prompt;
                form.ShowDialog(MainApp.App.MainForm);
            }));

            return form.FormId;
        }

        /// <summary>
        /// Application.OpenForms is copied before the loop because closing a form removes it from
        /// that collection, and enumerating a collection while it changes throws. Every MsgForm
        /// whose id matches is closed.
        /// </summary>
        public void PopMessage(Guid form_id)
        {
            MainApp.App.InvokeForUI(new Action(() => {
                foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                {
                    if (f is MsgForm)
                    {
                        MsgForm pop = f as MsgForm;
                        if (pop.FormId == form_id)
                            pop.Close();
                    }
                }
            }));
        }

        public void PrintView(bool ShowDialog)
        {
            DoCommand(ShowDialog ? "FilePrint" : "FilePrintNoDialog"); 
        }

        public string ShowFileOpen(string titleStr, string filterStr, string defaultFileStr=null)
        {
            return showFileOpen(titleStr, filterStr, defaultFileStr);
        }

        public string ShowFolderOpen(string titleStr, string filterStr, string initialDirectory=null)
        {
            // This opens a file dialog, not a folder picker, that starts in the given directory.
            return showFileOpen(titleStr, filterStr, initialDirectory);
        }

        /// <summary>
        /// A null starting folder means DataDirectory. If the user cancels, the result is an empty
        /// string.
        /// </summary>
        public string ShowFolderBrowser(string description=null, string startingFolder=null, bool allowNew=false)
        {
            string rtnStr = string.Empty;
            if (startingFolder == null)
                startingFolder = DataDirectory;
                      
            MainApp.App.InvokeForUI(new Action(() =>
            {
                TAFolderBrowser dlg = new TAFolderBrowser(startingFolder);
                if(dlg.ShowDialog() == DialogResult.OK)
                {
                    rtnStr = dlg.SelectedDirectory;
                }
                else
                {
                    rtnStr = string.Empty;
                }
            }));

            return rtnStr;
        }

        public string ShowTriosFileFolderOpen(string initialDirectory)
        {
            string titleStr = "Open TRIOS File";
            string filterStr = ResultsDocBase.FileDialogFilter;

            return showFileOpen(titleStr, filterStr, initialDirectory);
        }

        /// <summary>
        /// A null title is replaced with a default one. The filter always comes from
        /// ResultsDocBase, so only TRIOS result files are offered. ShowTriosFileSave handles a null
        /// title the same way.
        /// </summary>
        public string ShowTriosFileOpen(string titleStr, string defaultFileStr = null)
        {
            if (titleStr == null)
                titleStr = "Open TRIOS File";
            string filterStr = ResultsDocBase.FileDialogFilter;

            return showFileOpen(titleStr, filterStr, defaultFileStr);
        }

        public string[] ShowTriosMultiFileOpen(string initialDirectory= null)
        {
            string titleStr = "Open TRIOS File";
            string filterStr = ResultsDocBase.FileDialogFilter;

            return showFileMultiOpen(titleStr, filterStr, initialDirectory);
        }

        public string ShowTriosFileSave(string titleStr, string defaultFileStr = null)
        {
            if (titleStr == null)
                titleStr = "Save TRIOS File";
            string filterStr = ResultsDocBase.FileDialogFilter;

            return showFileSave(titleStr, filterStr, defaultFileStr);
        }

        /// <summary>
        /// The Visible checks make repeated calls do nothing when the main window is already in the
        /// requested state. HideTrios works the same way.
        /// </summary>
        public void ShowTrios()
        {
            MainApp.App.InvokeForUI(new Action(() =>
            {
                if (!MainApp.App.MainForm.Visible)
                    MainApp.App.MainForm.Show();
            }));
        }

        public void HideTrios()
        {
            MainApp.App.InvokeForUI(new Action(() =>
            {
                if (MainApp.App.MainForm.Visible)
                    MainApp.App.MainForm.Hide();
            }));
        }

        /// <summary>
        /// False when the application has no instrument interface. The &amp;&amp; stops evaluation
        /// there, so Instrument is never read from a null cast.
        /// </summary>
        private bool isOnlineInstrument
        {
            get
            {
                return MainApp.App is IHasInstrument && (MainApp.App as IHasInstrument).Instrument.IsOnline;
            }
        }

        private MessageBoxResults showMessage(string titleStr, string prompt, MessageBoxButtons buttonId, MessageBoxIcon iconId)
        {
            var reply = TAMessageBox.ShowWithRequest(MainApp.App.MainForm, titleStr, prompt, buttonId, iconId, "");
            return (MessageBoxResults)reply;
        }

        /// <summary>
        /// This and validCommandString run on the UI thread through IsCommand and CanDoCommand.
        /// Each builds a new wrapper, so nothing carries over between checks.
        /// </summary>
        private bool canDoCommand(string cmdStr)
        {
            var cmd = new MenuItemWrapper(cmdStr);
            return AppCmd.TweakMenuItem(cmd) && cmd.Enabled;
        }

        private bool validCommandString(string cmdStr)
        {
            var cmd = new MenuItemWrapper(cmdStr);
            return AppCmd.TweakMenuItem(cmd);
        }

        private ICmdConsumer AppCmd
        {
            get { return ApplicationHelper.CommandConsumer; }
        }

        /// <summary>
        /// Each access casts MainApp.App to IHasPyThunkInterfaceFactory directly. An application
        /// without that interface throws InvalidCastException, not null. AppHelper below behaves
        /// the same.
        /// </summary>
        protected IFormHandler FormHelper
        {
            get
            {
                return ((IHasPyThunkInterfaceFactory)MainApp.App).PyThunkInterfaceFactory.FormHandler;
            }
        }

        protected IAppHelper AppHelper
        {
            get
            {
                return ((IHasPyThunkInterfaceFactory)MainApp.App).PyThunkInterfaceFactory.AppHelper;
            }
        }

        protected static string pythonicFileString(string s)
        {
            return s.Replace('\\', '/');
        }

        /// <summary>
        /// defaultFileStr is split into the dialog's file name and its initial directory. For
        /// example, "C:/data/run1.tri" gives FileName "run1.tri" and InitialDirectory "C:/data". A
        /// null value gives an empty file name and starts in DataDirectory. If the user cancels,
        /// the result is "".
        /// </summary>
        private string showFileOpen(string titleStr, string filterStr, string defaultFileStr = null)
        {
            // A folder given without its trailing slash is the start folder, not a file name.
            if (Directory.Exists(defaultFileStr))
                defaultFileStr = FileProxy.pythonicFilePath(defaultFileStr);
            string rtnStr = string.Empty;

            MainApp.App.InvokeForUI(new Action(() =>
            {
                OpenFileDialog dlg = new OpenFileDialog()
                {
                    Filter = filterStr,
                    Title = titleStr,
                    FileName = Path.GetFileName(defaultFileStr) ?? string.Empty,
                };
                if (defaultFileStr != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileStr);
                }
                else
                {
                    dlg.InitialDirectory = DataDirectory;
                }
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    rtnStr = dlg.FileName;
                }
                else
                {
                    rtnStr = string.Empty;
                }
            }));
            return rtnStr;
        }
        /// <summary>
        /// Works like showFileOpen but allows multiple selections. If the user cancels, the result
        /// is an empty array rather than null.
        /// </summary>
        private string[] showFileMultiOpen(string titleStr, string filterStr, string defaultFileStr = null)
        {
            // A folder given without its trailing slash is the start folder, not a file name.
            if (Directory.Exists(defaultFileStr))
                defaultFileStr = FileProxy.pythonicFilePath(defaultFileStr);
            string[] selectedFiles = new string[] { };

            MainApp.App.InvokeForUI(new Action(() =>
            {
                OpenFileDialog dlg = new OpenFileDialog()
                {
                    Filter = filterStr,
                    Title = titleStr,
                    Multiselect = true,
                    FileName = Path.GetFileName(defaultFileStr) ?? string.Empty,
                };
                if (defaultFileStr != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileStr);
                }
                else
                {
                    dlg.InitialDirectory = DataDirectory;
                }
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    selectedFiles = dlg.FileNames;
                }
            }));
            return selectedFiles;
        }
        /// <summary>
        /// Unlike the open helpers, it makes no folder check, so a folder path is split into a
        /// directory part and a file-name part like any other path. If the user cancels, the result
        /// is "".
        /// </summary>
        private string showFileSave(string titleStr, string filterStr, string defaultFileStr = null)
        {
            string rtnStr = string.Empty;

            MainApp.App.InvokeForUI(new Action(() =>
            {
                SaveFileDialog dlg = new SaveFileDialog()
                {
                    Filter = filterStr,
                    Title = titleStr,
                    FileName = Path.GetFileName(defaultFileStr) ?? string.Empty,
                };
                if (defaultFileStr != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileStr);
                }
                else
                {
                    dlg.InitialDirectory = DataDirectory;
                }
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    rtnStr = dlg.FileName;
                }
                else
                {
                    rtnStr = string.Empty;
                }
            }));
            return rtnStr;
        }

        /// <summary>
        /// The first read creates the proxy and stores it in the static field, and every AppProxy
        /// instance shares that stored proxy afterwards. The field is assigned only here, while it
        /// is null.
        /// </summary>
        public IInstrumentProxy instrument
        {
            get
            {
                if (_instrProxyInstance == null)
                    _instrProxyInstance = getInstrument();
                return _instrProxyInstance;
            }
        }

        /// <summary>
        /// Null when the cached instrument proxy is not a rheology proxy. thermal_instrument works
        /// the same way for thermal proxies.
        /// </summary>
        public IRheoInstrProxy rheo_instrument
        {
            get
            {
                return instrument as IRheoInstrProxy;
            }
        }

        public IThermalInstrProxy thermal_instrument
        {
            get
            {
                return instrument as IThermalInstrProxy;
            }
        }

        /// <summary>
        /// A calibration proxy is obtained on every read from the cached instrument proxy's
        /// Instrument, so it always follows that cached instrument.
        /// </summary>
        public ICalibrationProxy calibrationProxy
        {
            get
            {
                return CalibrationBaseProxy.GetCalibrationProxy(instrument.Instrument);
            }
        }

        /// <summary>
        /// Assumes MainApp.App implements IHasInstrument. Otherwise the "as" cast gives null and
        /// reading Instrument throws.
        /// </summary>
        private IInstrumentProxy getInstrument()
        {
            return InstrumentBaseProxy.GetInstrumentProxy((MainApp.App as IHasInstrument).Instrument);
        }

        private static IInstrumentProxy _instrProxyInstance=null;

        /// <summary>
        /// Blocks the calling thread. Zero or negative delays return at once. Minutes are converted
        /// to seconds before the conversion to milliseconds, so 1.5 Min becomes 90 s and then
        /// Sleep(90000). Any unit other than Min is treated as seconds.
        /// </summary>
        public void Wait(double delayTime, TimeUnits timeUnits = TimeUnits.S)
        {
            if (delayTime > 0)
            {
                if (timeUnits == TimeUnits.Min)
                    delayTime *= 60;

                System.Threading.Thread.Sleep((int)(1000 * delayTime));
            }
        }

        /// <summary>
        /// The overload is chosen by the type of the default value: string, int or double.
        /// InputFormSingle uses the string form with an empty default.
        /// </summary>
        public string PromptVariable(string formTitle, string formPrompt, string formDefault)
        {
            return FormHelper.GetInputFormString(formTitle, formPrompt, formDefault);
        }

        public int PromptVariable(string formTitle, string formPrompt, int formInt)
        {
            return FormHelper.GetInputFormInt(formTitle, formPrompt, formInt);
        }

        public double PromptVariable(string formTitle, string formPrompt, double formDouble)
        {
            return FormHelper.GetInputFormDouble(formTitle, formPrompt, formDouble);
        }

        public int QueryFormDictionary(string formTitle, object dictObj)
        {
            return (int)DialogResult.OK;
        }

        /// <summary>
        /// Looks up the named calibration form through the instrument's command proxy and runs it
        /// on the UI thread. The true result is returned no matter how the form ends.
        /// </summary>
        public bool RunCalibrationForm(string formName)
        {
            MainApp.App.InvokeForUI(new Action(() =>
            {
                var form = instrument.command_proxy.GetCalibrationForm(formName);
                FormHelper.RunInstrumentCalibration(form);
            }));
            return true;
        }
    }
}
