/*
 * Gives script code a set of host services: a stopwatch, a countdown window with one-second ticks,
 * input prompts, graph hide commands, adding analyses to the active results document, and
 * exporting that document as text, Excel or XML. The countdown uses shared state.
 * ShowCountdownTimer restarts _countDownStopWatch, sets InCountdown and opens a TimerForm on the
 * UI thread. The caller then calls CountdownTimerTick repeatedly, which paces itself to about one
 * second per call, until the form closes and onTimer_FormClosed clears the flag. The form closes
 * through the user, ClearCountdownTimer or the SH_ABOUTTOTERMINATE notification. The three export
 * methods share checkExport, which posts an error and yields no document when there is no usable
 * active document or the destination folder does not exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CalroVex.CommonComponents.PyThunk.Data;
using TANotificationCenter;
using CalroVex.Utils;


namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// The Blockly helper is an object used to 
    /// have TRIOS do various things.
    /// One can show dialog boxes, etc...
    /// </summary>
    public class BlocklyHelper
    {
        #region Begin Public
        /// <summary>
        /// Constructor
        /// </summary>
        public BlocklyHelper()
        {
            // With no session id, no termination observer is registered, so SH_ABOUTTOTERMINATE
            // will not close a countdown form unless setNotificationCenterSessionId is called
            // later.
            sessionId = -1;
            _stopwatch = new Stopwatch();
            _countDownStopWatch = new Stopwatch();
        }

        public BlocklyHelper(int sessionId)
        {
            this.sessionId = sessionId;
            _stopwatch = new Stopwatch();
            _countDownStopWatch = new Stopwatch();
            // Subscribes sh_terminate, so the session's about-to-terminate notification closes any
            // open countdown form.
            TANotificationCenter.NotificationCenter.Manager.addObserver(sessionId, "SH_ABOUTTOTERMINATE", sh_terminate);
        }

        public void setNotificationCenterSessionId(int sessionId)
        {
            // Registers the observer for the given session but does not store the id in the
            // sessionId field.
            TANotificationCenter.NotificationCenter.Manager.addObserver(sessionId, "SH_ABOUTTOTERMINATE", sh_terminate);
        }

        /// <summary>
        /// Start the Stopwatch Timer
        /// </summary>
        public void StartTimer()
        {
            // Reset comes before Start, so each call times from zero instead of adding to an
            // earlier run.
            _stopwatch.Reset();
            _stopwatch.Start();
        }

        /// <summary>
        /// how long the stop watch has been running
        /// </summary>
        public double ElapsedTime
        {
            // Whole milliseconds are converted to seconds, so 1500 ms gives 1.5; after StopTimer
            // the value stays fixed until the next StartTimer.
            get { return 0.001 * _stopwatch.ElapsedMilliseconds; }
        }

        /// <summary>
        /// StopTimer
        /// </summary>
        public void StopTimer()
        {
            _stopwatch.Stop();
        }

        /// <summary>
        /// Round value to the significant numbers given
        /// </summary>
        /// <param name="value">value to round</param>
        /// <param name="points">The number of decimal points to round to</param>
        /// <returns> value</returns>
        public static double RoundValue(double value, int points)
        {
            // Uses the default banker's rounding of Math.Round, so RoundValue(2.5, 0) is 2 and
            // RoundValue(3.5, 0) is 4; a points value outside 0 to 15 throws
            // ArgumentOutOfRangeException.
            return System.Math.Round(value, points);
        }

        /// <summary>
        /// Guarded by timerLock because the caller of ShowCountdownTimer sets it, while
        /// onTimer_FormClosed clears it on the UI thread that owns the form.
        /// </summary>
        private bool InCountdown
        {
            get
            {
                lock (timerLock)
                {
                    return _incountdown;
                }
            }
            set
            {
                lock (timerLock)
                {
                    _incountdown = value;
                }
            }

        }

        /// <summary>
        /// Popup countdown timer
        /// </summary>
        public void ShowCountdownTimer(int timeInSeconds, bool bModal = true, bool windowed = false, bool dismissable = false, string prompt = "")
        {
            // Stored even when timeInSeconds is zero or negative; in that case no form is shown,
            // and ClearAndHoldCountdownTimer later finds no time left to wait.
            countDownTime = timeInSeconds;
            // record the start time.  It will be used by ClearAndHoldCountdownTImer to know if script executed more statements after this point
            startTime = DateTime.Now;

            if (timeInSeconds > 0)
            {
                // Restarted here, from zero even after an earlier countdown, so the first
                // CountdownTimerTick sleeps only the remainder of the first second.
                _countDownStopWatch.Restart();
                // Set before the form exists, so CountdownTimerTick calls made right after this
                // method returns already count as in countdown.
                InCountdown = true;

                // The form is built inside the UI-thread delegate, so timerForm is assigned only
                // when that delegate runs, not before this method returns.
                MainApp.App.BeginInvokeForUI(new Action(() =>
                {
                    timerForm = new UI.TimerForm(timeInSeconds, windowed, dismissable, prompt);
                    // Hooked before Show, so every way of closing the form resets the countdown
                    // state: the user, ClearCountdownTimer or termination.
                    timerForm.FormClosed += onTimer_FormClosed;
                    if (!timerForm.IsDisposed)
                    {
                        timerForm.Show();
                    }
                }));
            }
        }

        /// <summary>
        /// Closes the countdown form, then blocks the calling thread for whatever part of the
        /// countdown has not yet passed since ShowCountdownTimer, so the script goes on no earlier
        /// than the countdown would have ended.
        /// </summary>
        public void ClearAndHoldCountdownTimer()
        {
            // Example: countDownTime 10 with 3.5 s since ShowCountdownTimer leaves 6.5, so the
            // thread sleeps 6500 ms. With one second or less left, or the time already past, it
            // does not sleep. The remaining value is in seconds and is multiplied by 1000 for
            // Sleep.
            ClearCountdownTimer();

            // get how much time elapsed already in thread execution since call to ShowCountdownTimer.
            TimeSpan elapsedTimeOfExecution = DateTime.Now - startTime;
            // compute how much more time the countdown must run
            double countDownTimeToWaitMs = countDownTime - elapsedTimeOfExecution.TotalSeconds;
         
            // if there is still more than 1 second to run
            if (countDownTimeToWaitMs > 1)
            {
                // have the running script wait an additional amount of time so as to let the countdown run to completion.
                System.Threading.Thread.Sleep((int)(1000 * countDownTimeToWaitMs));
            }
        }

        /// <summary>
        /// Closes through Invoke on the form's own thread; the FormClosed handler then nulls
        /// timerForm, so a second call finds null and does nothing.
        /// </summary>
        public void ClearCountdownTimer()
        {
            if (timerForm != null)
            {
                timerForm.Invoke(new MethodInvoker(() => { timerForm.Close(); }));
            }
        }

        /// <summary>
        /// Runs on the UI thread whenever the form closes. Clearing InCountdown makes the next
        /// CountdownTimerTick return false, and _tick starts again at 0 for the next countdown.
        /// Unsubscribing and nulling timerForm drop the references to the closed form.
        /// </summary>
        private void onTimer_FormClosed(object sender, FormClosedEventArgs e)
        {
            _countDownStopWatch.Stop();
            InCountdown = false;
            _tick = 0;
            timerForm.FormClosed -= onTimer_FormClosed;
            timerForm = null;
        }

        /// <summary>
        /// Handler for SH_ABOUTTOTERMINATE, registered by the session constructor or by
        /// setNotificationCenterSessionId.
        /// </summary>
        void sh_terminate(TANotificationCenter.INotification note)
        {
            ClearCountdownTimer();
        }

        /// <summary>
        /// Called repeatedly by the script while a countdown runs. Each call returns true after
        /// pacing and posting one tick, or false once the form has closed.
        /// </summary>
        public bool CountdownTimerTick()
        {
            int sleepTime = 0, elapsedTime = 0;
            if (_countDownStopWatch.IsRunning)
            {
                elapsedTime = (int)_countDownStopWatch.ElapsedMilliseconds;
                // Time left in the one-second slot since the last restart. For example, 250 ms
                // elapsed gives a 750 ms sleep, so ticks land about one second apart however long
                // the script took between calls. 1200 ms elapsed gives a negative value and no
                // sleep.
                sleepTime = sleepTimeMs - elapsedTime;
            }
            // Checked after reading the stopwatch but before any sleep, so a closed countdown
            // returns at once.
            if (InCountdown == false)
            {
                return false;
            }
            if (sleepTime > 0)
            {
                System.Threading.Thread.Sleep(sleepTime);
            }
            // Restarted after the sleep, so the next call measures its slot from this tick.
            _countDownStopWatch.Restart();
            // Posts the tick count to the script display as STATUS_STRING_2; the post-increment
            // shows 0 on the first tick, then 1, 2 and so on.
            RequestCenter.RequestCenter.Manager.HandleRequest(new RequestCenter.Request()
            {
                Facility = "ScriptDisplay",
                Command = "SCRIPT_STATUS",
                Info = new System.Collections.Generic.Dictionary<string, string> { { "STATUS_STRING_2", "timer:" + (_tick++).ToString() } }
            });

            return true;
        }

        /// <summary>
        /// Prompt for a string
        /// </summary>
        /// <param name="titleString"></param>
        /// <param name="promptString"></param>
        /// <param name="defString"></param>
        /// <returns>string</returns>
        public string PromptForString(string titleString, string promptString, string defString)
        {
            return FormHelper.GetInputFormString(titleString, promptString, defString);
        }

        /// <summary>
        /// Prompt for double number
        /// </summary>
        /// <param name="titleString"></param>
        /// <param name="promptString"></param>
        /// <param name="defNumber"></param>
        /// <returns>value</returns>
        public double PromptForNumber(string titleString, string promptString, double defNumber)
        {
            return FormHelper.GetInputFormDouble(titleString, promptString, defNumber);
        }

        /// <summary>
        /// Prompt for a button string
        /// </summary>
        /// <param name="titleString"></param>
        /// <param name="promptString"></param>
        /// <param name="buttonStrings"></param>
        /// <returns>the selected string</returns>
        public string PromptForButtonString(string titleString, string promptString, string[] buttonStrings)
        {
            return FormHelper.GetInputFormButton(titleString, promptString, buttonStrings);
        }

        /// <summary>
        /// Hides the selected graph in the data set
        /// </summary>
        public static void HideSelected(ShowHideMode mode)
        {
            string cmdString = string.Empty;

            // Each mode maps to one graph menu command name; a value with no case leaves cmdString
            // empty, and nothing is sent.
            switch (mode)
            {
                case ShowHideMode.HideSelected:
                    cmdString = "GraphHideSelectedSingleVariable";
                    break;
                case ShowHideMode.HideUnSelected:
                    cmdString = "GraphHideUnselectedSingleVariable";
                    break;
                case ShowHideMode.HideAllVarSelected:
                    cmdString = "GraphHideSelectedAllVariables";
                    break;
                case ShowHideMode.HideAllVarUnSelected:
                    cmdString = "GraphHideUnselectedAllVariables";
                    break;
                case ShowHideMode.UnHideAll:
                    cmdString = "GraphUnhideAll";
                    break;
            }

            if (!string.IsNullOrEmpty(cmdString))
            {
                var menuCmd = new MenuItemWrapper(cmdString);
                // The command runs through InvokeForUI, so it executes on the UI thread.
                MainApp.App.InvokeForUI(new Action(() => 
                {
                    AppCmd.HandleCmd(menuCmd);
                }));
            }
        }

        public bool SendAllAnalysis(string fileName)
        {
            // An empty or null name returns false without posting any error.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            bool bSuccess = false;
            DataSet ds = DataProxy.GetActiveDoc();
            PyNotifyId noteId = PyNotifyId.Invalid;
            // bSuccess and noteId are set inside the UI delegate and read after InvokeForUI
            // returns.
            MainApp.App.InvokeForUI(new Action(() => 
            {
                bSuccess = BatchHelper.AddAnalysisToDoc(((ResultsHandler.IResultsFileMain)ds.Results).Doc, fileName);

                if (!bSuccess)
                {
                    noteId = PyNotifyId.Failed;
                }
            }));
            if (!bSuccess)
            {
                PyNotify.PostErrorAbort(noteId);
            }
            return bSuccess;
        }

        public bool SendStepAnalysis(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            bool bSuccess = false;
            DataSet ds = DataProxy.GetActiveDoc();
            PyNotifyId noteId = PyNotifyId.Invalid;
            var fullControlChart = string.Empty;
            // Only a loaded document can be added. IsDocumentLoadedEx also yields
            // fullControlChart, which is passed on instead of fileName. When the file is not
            // loaded, bSuccess stays false and FileMissing is posted below.
            if (!dataHelper.IsDocumentLoadedEx(fileName, out fullControlChart))
            {
                noteId = PyNotifyId.FileMissing;
            }
            else
            {
                MainApp.App.InvokeForUI(new Action(() => 
                {
                    bSuccess = BatchHelper.AddStepAnalysisToDoc(((ResultsHandler.IResultsFileMain)ds.Results).Doc, fullControlChart);

                    if (!bSuccess)
                    {
                        noteId = PyNotifyId.Failed;
                    }
                }));
            }

            if (!bSuccess)
            {
                PyNotify.PostErrorAbort(noteId);
            }
            return bSuccess;
        }

        public bool ExportToText(string delimiter, bool showParameters, string destinationPath = null)
        {
            ResultsHandler.IResultsDoc doc;
            if (checkExport(destinationPath, out doc))
            {
                // Only a delimiter equal to "," selects comma; any other value, including null or
                // ";", gives tab.
                General.TextColumnSeparator sep = delimiter == ","
                    ? General.TextColumnSeparator.Comma
                    : General.TextColumnSeparator.Tab;
                bool bSuccess = dataHelper.ExportToText(doc, destinationPath, sep, showParameters);
                return bSuccess;
            }
            return false;
        }

        public bool ExportToExcel(bool useWorkSheet, bool showParameters, string destinationPath = null)
        {
            ResultsHandler.IResultsDoc doc;
            if (checkExport(destinationPath, out doc))
            {
                // The slashes are converted here as well, because checkExport converts only its
                // own copy of the path.
                if (destinationPath != null)
                {
                    destinationPath = destinationPath.Replace('/', '\\');
                }
                // default to Tab, because we don't want commas when trying to save to Excel later
                General.TextColumnSeparator sep = General.TextColumnSeparator.Tab;
                bool bSuccess = dataHelper.ExportFileToExcel(doc, destinationPath, sep, useWorkSheet, showParameters);
                return bSuccess;
            }
            return true;
        }

        public bool ExportToXml(string schema, string destinationPath = null)
        {
            ResultsHandler.IResultsDoc doc;
            if (checkExport(destinationPath, out doc))
            {
                // The schema "TA" in any letter case, such as "ta", selects the newer format; any
                // other string, null included, sets useOldUncFormat.
                bool useOldUncFormat = string.Compare(schema, "TA", StringComparison.InvariantCultureIgnoreCase) != 0;
                bool bSuccess = dataHelper.ExportToXml(doc, destinationPath, useOldUncFormat);
                return bSuccess;
            }
            return true;
        }

        #endregion
        #region Begin Protected
        /// <summary>
        /// This accessor and the others below it look the service up through MainApp.App on every
        /// read and cache nothing. App must implement IHasPyThunkInterfaceFactory, or the as-cast
        /// yields null and the access throws.
        /// </summary>
        protected CalroVex.Utils.PyThunk.IFormHandler FormHelper
        {
            get { return (MainApp.App as CalroVex.Utils.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.FormHandler; }
        }

        CalroVex.Utils.PyThunk.IGraphHelper GraphHelper
        {
            get { return (MainApp.App as CalroVex.Utils.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.GraphHelper; }
        }

        protected static CalroVex.Utils.PyThunk.IBatchAnalysis BatchHelper
        {
            get { return (MainApp.App as CalroVex.Utils.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.BatchAnalysisHandler; }
        }

        static ICmdConsumer AppCmd
        {
            get { return ApplicationSupport.ApplicationHelper.CommandConsumer; }
        }

        static CalroVex.Utils.PyThunk.IDataHelper dataHelper
        {
            get { return (MainApp.App as CalroVex.Utils.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.DataHelper; }
        }

        /// <summary>
        /// Returns true only with a non-null results document and a destination that is null or an
        /// existing folder; a file path fails Directory.Exists. On failure it posts NoActiveDoc or
        /// InvalidDir and leaves doc null.
        /// </summary>
        private bool checkExport(string destinationPath, out ResultsHandler.IResultsDoc doc)
        {
            doc = null;
            if (false == DataProxy.HasActiveDoc)
            {
                PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc);
            }
            if (destinationPath != null)
            {
                // Converting the slashes lets script-style paths such as C:/out pass
                // Directory.Exists; it changes only the local copy, not the caller's string.
                destinationPath = destinationPath.Replace('/', '\\');
            }
            // validate destinationPath
            if (destinationPath != null && !Directory.Exists(destinationPath))
            {
                string info = $"directory: {destinationPath}";
                PyNotify.PostErrorAbort(PyNotifyId.InvalidDir, info);
            }
            else
            {
                // Cast with as, so an active document of another type is treated the same as no
                // document.
                doc = AppProxy.ActiveDoc as ResultsHandler.IResultsDoc;
                if (doc == null)
                {
                    PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Attributes
        Stopwatch _stopwatch;
        Stopwatch _countDownStopWatch;
        int sessionId;
        /// <summary>
        /// Guards only _incountdown, through the InCountdown property.
        /// </summary>
        object timerLock = new object();
        const int sleepTimeMs = 1000;// wait roughly one second
        /// <summary>
        /// Tick number shown by CountdownTimerTick; reset to 0 when the form closes.
        /// </summary>
        int _tick = 0;
        bool _incountdown = false;
        /// <summary>
        /// Set by ShowCountdownTimer and read by ClearAndHoldCountdownTimer; countDownTime holds
        /// that call's length in seconds.
        /// </summary>
        DateTime startTime = DateTime.MinValue;
        int countDownTime = 0;
        /// <summary>
        /// Non-null only while a countdown form exists; onTimer_FormClosed sets it back to null.
        /// </summary>
        UI.TimerForm timerForm = null;
        #endregion
    }
}
