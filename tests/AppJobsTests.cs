using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.UI;
using CalroVex.HostStandIn;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk.Units;
using Xunit;

namespace PyThunk.Tests
{
    public class AppJobsTests
    {
        /// <summary>
        /// Registers a fresh results document with the host, so commands and saves that need an
        /// active document have one.
        /// </summary>
        static ResultsDocBase newDoc(StandInApp app)
        {
            var doc = new ResultsDocBase(app.NewDocumentName("Doc"));
            app.AddDocument(doc);
            return doc;
        }

        /// <summary>
        /// Reads the numeric code from the notification's infoEx dictionary. The casts throw if
        /// infoEx is not such a dictionary or the code is not a ushort.
        /// </summary>
        static ushort code(TANotificationCenter.Notification p) { return (ushort)((Dictionary<string, object>)p.infoEx)["notificationCode"]; }

        /// <summary>
        /// The log is locked while read because other threads may append to it. Last throws if no
        /// message line exists yet.
        /// </summary>
        static string lastMessage() { lock (HostLog.Lines) return HostLog.Lines.Last(l => l.StartsWith("message ")); }

        // J2
        [Fact]
        public void DirectoriesComeFromThePreferencesWithForwardSlashesOrFallBack()
        {
            var app = Host.Start();
            app.Settings["Procedures/Procedures"] = @"C:\Procs";
            app.Settings["ResultsDocuments/Directory"] = @"D:\Data";
            // Backslashes become forward slashes. ProcedureDirectory and FileProxy.DataDirectory
            // end with a slash, while AppProxy.DataDirectory does not.
            Assert.Equal("C:/Procs/", AppProxy.ProcedureDirectory);
            Assert.Equal("D:/Data", AppProxy.DataDirectory);
            Assert.Equal("D:/Data/", FileProxy.DataDirectory);
            Assert.Equal("C:/Procs/", FileProxy.ProcedureDirectory);
            Assert.Equal(AppProxy.TAPyRoot.Replace('\\', '/'), AppProxy.TAPythonLibraryDirectory);
            foreach (string dir in new[] { FileProxy.SettingsDirectory, FileProxy.TriosDocumentsDirectory, FileProxy.DocumentDirectory })
                Assert.EndsWith("/", dir);
            Assert.Equal(app.DataFolder + "/AppData/Machine", FileProxy.AppDirectory);
            // With no preferences, the procedure directory is empty and data falls back to the
            // user's Personal folder. TrimEnd prevents a doubled slash before one is appended.
            app.Settings.Clear();
            string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal).Replace('\\', '/');
            Assert.Equal("", AppProxy.ProcedureDirectory);
            Assert.Equal(personal, AppProxy.DataDirectory);
            Assert.Equal(personal.TrimEnd('/') + "/", FileProxy.DataDirectory);
        }

        // J3
        [Fact]
        public void DoCommandHandsCommandAndParameterToTheConsumerOnTheUiThread()
        {
            var app = Host.Start();
            newDoc(app);
            // DoCommand runs with a UI thread available. The handled entry joins the command and
            // its parameter with a space.
            using (new UiThread(app))
                Assert.True(new AppProxy().DoCommand("FileToSpreadsheet", "Sheet"));
            Assert.Equal("FileToSpreadsheet Sheet", app.Commands.Handled.Last());
        }

        [Fact]
        public void CommandsAreKnownEnabledPrintedAndHidden()
        {
            var app = Host.Start();
            var proxy = new AppProxy();
            Assert.True(proxy.IsCommand("FilePrint"));
            // FilePrint is a known command but cannot run until a document exists.
            Assert.False(proxy.CanDoCommand("FilePrint"));
            Assert.False(proxy.IsCommand("NoSuchCommand"));
            Assert.False(proxy.CanDoCommand("NoSuchCommand"));
            newDoc(app);
            Assert.True(proxy.CanDoCommand("FilePrint"));
            // PrintView(true) issues FilePrint and PrintView(false) issues FilePrintNoDialog,
            // matching the first two expected entries.
            proxy.PrintView(true);
            proxy.PrintView(false);
            // Enum.GetValues yields the modes in order of value. Each mode maps to one graph
            // command, giving the last five expected entries in that order.
            foreach (ShowHideMode mode in Enum.GetValues(typeof(ShowHideMode)))
                BlocklyHelper.HideSelected(mode);
            Assert.Equal(new[] { "FilePrint", "FilePrintNoDialog", "GraphHideSelectedSingleVariable", "GraphHideSelectedAllVariables",
                "GraphHideUnselectedSingleVariable", "GraphHideUnselectedAllVariables", "GraphUnhideAll" }, app.Commands.Handled);
        }

        // J4
        [Fact]
        public void ExperimentOptionsSendTheirRequestsWhenOnline()
        {
            Host.Start();
            AppProxy proxy = null;
            var sent = Seen.Requests(() =>
            {
                proxy = new AppProxy();
                proxy.loadExperimentOptions("/tmp/a.opt");
                proxy.saveExperimentOptions("/tmp/b.opt");
                proxy.refreshExperimentOptions();
            });
            // Three calls produce four requests: a save with an empty FILEPATH comes first, then
            // the load, the save and the refresh.
            Assert.Equal(new[] { "SAVE_EXPERIMENT_OPTIONS", "LOAD_EXPERIMENT_OPTIONS", "SAVE_EXPERIMENT_OPTIONS", "REFRESH_EXPERIMENT_OPTIONS" },
                sent.Select(r => r.Command));
            Assert.Equal("", sent[0].Info["FILEPATH"]);
            Assert.Equal("/tmp/a.opt", sent[1].Info["FILEPATH"]);
            // The load request carries PERSIST set to false.
            Assert.Equal("false", sent[1].Info["PERSIST"]);
            Assert.Equal("/tmp/b.opt", sent[2].Info["FILEPATH"]);
        }

        [Fact]
        public void OfflineExperimentOptionsPostInstrumentOfflineAndSendNothing()
        {
            Host.Start(online: false);
            List<TANotificationCenter.Notification> posts = null;
            var sent = Seen.Requests(() => posts = Seen.Posts("SH_ERRORABORT", () =>
            {
                var proxy = new AppProxy();
                proxy.loadExperimentOptions("/tmp/a.opt");
                proxy.saveExperimentOptions("/tmp/b.opt");
                proxy.refreshExperimentOptions();
            }));
            Assert.Empty(sent);
            // Offline, each of the three calls posts an error abort with code 15301 instead of
            // sending a request.
            Assert.Equal(new ushort[] { 15301, 15301, 15301 }, posts.Select(code));
        }

        // J5
        [Fact]
        public void ShowMessageTurnsEscapesIntoLineBreaksAndPercentAndReturnsTheAnswer()
        {
            Host.Start();
            var proxy = new AppProxy();
            MessageBoxResults result = MessageBoxResults.None;
            // Backslash-percent becomes % and backslash-n becomes a CR LF break in both title and
            // text. The queued answer cancel yields Cancel.
            Seen.Answering("cancel\n", () => result = proxy.ShowMessage("Done \\%", "a\\nb 5\\%", MessageBoxButtonType.OKCancel));
            Assert.Equal(MessageBoxResults.Cancel, result);
            Assert.Equal("message Asterisk \"Done %\": a\r\nb 5%", lastMessage());
        }

        [Fact]
        public void AlertShowsArraysAndListsALineAnElementAndOtherObjectsByType()
        {
            Host.Start();
            var proxy = new AppProxy();
            string nl = Environment.NewLine;
            Seen.Answering("\n\n\n", () =>
            {
                // Arrays and lists show one element per line, each followed by a newline. Any
                // other object shows only its type name, and the dialog returns OK.
                proxy.ShowAlertMessage(new object[] { 1, "b" });
                Assert.Equal("message Asterisk \"Alert\": 1" + nl + "b" + nl, lastMessage());
                proxy.ShowAlertMessage(new List<string> { "x", "y" });
                Assert.Equal("message Asterisk \"Alert\": x" + nl + "y" + nl, lastMessage());
                Assert.Equal(MessageBoxResults.OK, proxy.ShowAlertMessage((object)2.5));
                Assert.Equal("message Asterisk \"Alert\": System.Double", lastMessage());
            });
        }

        [Fact]
        public void PushMessageShowsAMsgFormAndPopMessageClosesExactlyThatOne()
        {
            var app = Host.Start();
            var proxy = new AppProxy();
            using (var ui = new UiThread(app))
            {
                // Each push returns its form's id. OnOpen waits for the form with that id and
                // checks its prompt or title.
                Guid first = proxy.PushMessage("One", "first");
                ui.OnOpen<MsgForm>(f => Assert.Equal("first", f.Prompt), f => f.FormId == first);
                Guid second = proxy.PushMessage("Two", "second");
                ui.OnOpen<MsgForm>(f => Assert.Equal("Two", f.FormTitle), f => f.FormId == second);
                // Popping the second message leaves the first visible, so PopMessage closes only
                // the form with the given id.
                proxy.PopMessage(second);
                // Open forms are queried through ui.Do, so the query runs on the UI thread.
                Func<Guid[]> shown = () => ui.Do(() => Application.OpenForms.OfType<MsgForm>().Where(f => f.Visible).Select(f => f.FormId).ToArray());
                Assert.Equal(new[] { first }, shown());
                proxy.PopMessage(first);
                Assert.Empty(shown());
            }
        }

        // J6
        [Fact]
        public void PromptsReturnTheAnswerOrTheDefaultOnAnEmptyOne()
        {
            Host.Start();
            var proxy = new AppProxy();
            var blockly = new BlocklyHelper();
            var got = new List<object>();
            // One answer line is consumed per prompt, in call order. Ann is taken first; two empty
            // lines give the string and int defaults; 2.5 replaces the double default; bob and
            // 7.25 answer the Blockly prompts; no picks the No button; the final empty line gives
            // an empty string for the list prompt.
            string shown = Seen.Answering("Ann\n\n\n2.5\nbob\n7.25\nno\n\n", () =>
            {
                got.Add(proxy.InputFormSingle("Name?"));
                got.Add(proxy.PromptVariable("T", "Who?", "nobody"));
                got.Add(proxy.PromptVariable("T", "How many?", 3));
                got.Add(proxy.PromptVariable("T", "How much?", 1.0));
                got.Add(blockly.PromptForString("T", "Name?", "x"));
                got.Add(blockly.PromptForNumber("T", "Number?", 1.0));
                got.Add(blockly.PromptForButtonString("T", "Go?", new[] { "Yes", "No" }));
                got.Add(proxy.InputFormSingle((object)new List<string> { "a", "b", "c" }));
            });
            // Defaults keep their type, so the empty answer to How many? returns the int 3.
            Assert.Equal(new object[] { "Ann", "nobody", 3, 2.5, "bob", 7.25, "No", "" }, got);
            // A list prompt shows its items joined with commas.
            Assert.Contains("[dialog] Input Value: a,b,c []", shown);
        }

        // J7
        [Fact]
        public void ShowNotificationPostsScriptCodesFrom15000()
        {
            Host.Start();
            var proxy = new AppProxy();
            // Script codes are offset from 15000: 42 gives 15042 and 999 gives 15999, while 1000
            // gives 15000. The fourth argument turns on the dialog.
            proxy.ShowNotification(NotifyType.Warning, 42, "low");
            proxy.ShowNotification(NotifyType.Info, 999, "top", true);
            proxy.ShowNotification(NotifyType.Error, 1000, "over", true);
            // ScriptNotify posts 15007, and without a message its text is None.
            PyNotify.NotifyInfo(PyNotifyId.ScriptNotify, "info");
            PyNotify.NotifyInfo(PyNotifyId.ScriptNotify);
            var last = MainAppNotify.Notices.Skip(MainAppNotify.Notices.Count - 5).ToArray();
            Assert.Equal(new ushort[] { 15042, 15999, 15000, 15007, 15007 }, last.Select(n => n.Code));
            Assert.Equal(new[] { false, true, true, false, false }, last.Select(n => n.Dialog));
            Assert.Equal(new[] { "low", "top", "over", "info", "None" }, last.Select(n => n.Message));
        }

        [Fact]
        public void PostErrorAbortCarriesCodeMessageOrHint()
        {
            Host.Start();
            var posts = Seen.Posts("SH_ERRORABORT", () =>
            {
                // Without a message, Failed gets the Code execution error: prefix. The hint
                // variant sets hint and leaves Message unset.
                PyNotify.PostErrorAbort(PyNotifyId.Failed);
                PyNotify.PostErrorAbort(PyNotifyId.InvalidDir, "directory: x");
                PyNotify.PostErrorAbortHint(PyNotifyId.FileMissing, "a.tri");
            });
            Assert.Equal(new ushort[] { 15005, 15108, 15003 }, posts.Select(code));
            Assert.Equal("Code execution error: Failed", posts[0].info["Message"]);
            Assert.Equal("directory: x", posts[1].info["Message"]);
            Assert.Equal("a.tri", posts[2].info["hint"]);
            Assert.False(posts[2].info.ContainsKey("Message"));
        }

        [Fact]
        public void AbortIfBadFilenamePostsOnlyForItsCharacters()
        {
            Host.Start();
            var posts = Seen.Posts("SH_ERRORABORT", () =>
            {
                // Each of the six characters posts 15112. The path with a drive colon, mixed
                // slashes and a colon in the name posts nothing, so exactly six posts are seen.
                foreach (char c in "<>\"|?*") PyNotify.AbortIfBadFilename("a" + c + "b.tri");
                PyNotify.AbortIfBadFilename("C:\\data/a:b.tri");
            });
            Assert.Equal(Enumerable.Repeat((ushort)15112, 6), posts.Select(code));
        }

        [Fact]
        public void AbortIfNullAndFileMissingPostOnlyWhenTheyShould()
        {
            var app = Host.Start();
            string present = Path.Combine(app.DataFolder, "here.txt");
            File.WriteAllText(present, "x");
            bool missing = true, found = false;
            var posts = Seen.Posts("SH_ERRORABORT", () =>
            {
                // Only the null check and the missing file post, giving 15050 then 15003.
                // AbortIfFileMissing returns true for an existing file and false for a missing
                // one.
                PyNotify.AbortIfNull(new object());
                PyNotify.AbortIfNull(null);
                found = PyNotify.AbortIfFileMissing(present);
                missing = PyNotify.AbortIfFileMissing(present + ".gone");
            });
            Assert.True(found);
            Assert.False(missing);
            Assert.Equal(new ushort[] { 15050, 15003 }, posts.Select(code));
        }

        [Fact]
        public void HandleExceptionTracesAStopAndShowsAnyOtherError()
        {
            Host.Start();
            var proxy = new ExceptionProxy();
            int logStart = HostLog.Lines.Count;
            // StopException posts a user trace with code 15008 and no dialog, and no exception
            // dialog line is logged after logStart.
            proxy.HandleException("StopException", new[] { "stop" });
            var n = MainAppNotify.Notices.Last();
            Assert.Equal(("kUserTrace", (ushort)15008, false), (n.Level, n.Code, n.Dialog));
            Assert.DoesNotContain(HostLog.Lines.Skip(logStart), l => l.StartsWith("exception dialog"));
            // Any other exception posts kError 15006 with an AutoPilot Exception prefix and logs a
            // dialog whose lines are joined with " | ".
            proxy.HandleException("ValueError", new[] { "line 1", "bad value" });
            n = MainAppNotify.Notices.Last();
            Assert.Equal(("kError", (ushort)15006), (n.Level, n.Code));
            Assert.StartsWith("AutoPilot Exception: ValueError", n.Message);
            Assert.Equal("exception dialog ValueError: line 1 | bad value", HostLog.Lines.Last());
        }

        // J8
        static void click(Form dialog, string button, string fileName = null)
        {
            // The exact-type check skips ComboBox subclasses, so only an editable plain combo box
            // receives the name. First throws if no such control or button exists.
            if (fileName != null)
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
            dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        static T onScriptThread<T>(UiThread ui, Func<T> dialog, Action<Form> answer)
        {
            T result = default(T);
            // The dialog call blocks until it is answered, so it runs on its own thread while the
            // UI thread answers it.
            var script = new Thread(() => result = dialog());
            script.Start();
            // OnOpen waits for a form whose type is named DialogForm and then runs the answer on
            // it.
            ui.OnOpen<Form>(answer, f => f.GetType().Name == "DialogForm");
            // The 20-second join bounds a dialog that never closes. Reading result after Join sees
            // the thread's write.
            Assert.True(script.Join(20000));
            return result;
        }

        [Fact]
        public void FileDialogsStartInTheFolderOfTheDefaultPath()
        {
            var app = Host.Start();
            string folder = Directory.CreateDirectory(Path.Combine(app.DataFolder, "in")).FullName;
            string file = Path.Combine(folder, "a.tri");
            File.WriteAllText(file, "{}");
            var proxy = new AppProxy();
            using (var ui = new UiThread(app))
            {
                // Given a default file, each dialog opens in that file's folder, so clicking Open
                // or Save returns the path unchanged.
                Assert.Equal(file, onScriptThread(ui, () => proxy.ShowTriosFileOpen(null, file), f => click(f, "Open")));
                Assert.Equal(new[] { file }, onScriptThread(ui, () => proxy.ShowTriosMultiFileOpen(file), f => click(f, "Open")));
                Assert.Equal(Path.Combine(folder, "b.tri"), onScriptThread(ui, () => FileProxy.ShowTriosFileSave("Save", Path.Combine(folder, "b.tri")), f => click(f, "Save")));
            }
        }

        [Fact]
        public void WithoutADefaultDialogsStartInDataDirectoryAndCancelGivesNothing()
        {
            var app = Host.Start();
            File.WriteAllText(Path.Combine(app.DataFolder, "c.tri"), "{}");
            var proxy = new AppProxy();
            var files = new FileProxy();
            using (var ui = new UiThread(app))
            {
                // With no default, the dialog starts in the data folder, so typing c.tri returns
                // its full path there.
                Assert.Equal(Path.Combine(app.DataFolder, "c.tri"), onScriptThread(ui, () => proxy.ShowFileOpen("Open", "All|*.*"), f => click(f, "Open", "c.tri")));
                // Cancel gives an empty string for a single file and an empty array for several
                // files.
                Assert.Equal("", onScriptThread(ui, () => proxy.ShowTriosFileSave(null), f => click(f, "Cancel")));
                Assert.Empty(onScriptThread(ui, () => proxy.ShowTriosMultiFileOpen(), f => click(f, "Cancel")));
                Assert.Empty(onScriptThread(ui, () => files.ShowTriosMultiFileOpen(), f => click(f, "Cancel")));
            }
        }

        [Fact]
        public void FileProxyDialogsAskForActionBeforeAndClearItAfter()
        {
            var app = Host.Start();
            var files = new FileProxy();
            using (var ui = new UiThread(app))
            {
                object stateWhileOpen = null;
                var sent = Seen.Requests(() => onScriptThread(ui, () => files.ShowTriosFileOpen(), f =>
                {
                    // The handled list is locked while read because the script thread adds to it.
                    lock (RequestCenter.RequestCenter.Manager.Handled) stateWhileOpen = RequestCenter.RequestCenter.Manager.Handled.Last().InfoEx["State"];
                    click(f, "Cancel");
                }));
                Assert.Equal(DialogResult.None, stateWhileOpen);
                // The dialog is bracketed by two DisplayBlockyActionRequired requests: State is
                // None while it is open and OK after it closes.
                Assert.Equal(new[] { "DisplayBlockyActionRequired", "DisplayBlockyActionRequired" }, sent.Select(r => r.Command));
                Assert.Equal(new object[] { DialogResult.None, DialogResult.OK }, sent.Select(r => r.InfoEx["State"]));
            }
        }

        [Fact]
        public void FolderBrowserStartsInDataDirectoryAndCancelGivesEmpty()
        {
            var app = Host.Start();
            var proxy = new AppProxy();
            string chosen = null, given = null, cancelled = null;
            // Two empty answers accept the starting folder: first the data directory, then the
            // given path. The third call finds no answer left and yields an empty string.
            Seen.Answering("\n\n", () =>
            {
                chosen = proxy.ShowFolderBrowser();
                given = proxy.ShowFolderBrowser("Pick", "/tmp/given");
                cancelled = proxy.ShowFolderBrowser();
            });
            Assert.Equal(AppProxy.DataDirectory, chosen);
            Assert.Equal("/tmp/given", given);
            Assert.Equal("", cancelled);
        }

        // J9
        [Fact]
        public void UiEnableAndTheMainWindowFollowTheScript()
        {
            var app = Host.Start();
            var proxy = new AppProxy();
            // The enabled flag reads back whatever was last set.
            proxy.SetUIEnabled(false);
            Assert.False(proxy.IsUIEnabled);
            proxy.SetUIEnabled(true);
            Assert.True(proxy.IsUIEnabled);
            using (var ui = new UiThread(app))
            {
                // Main window visibility is read on the UI thread after each call.
                proxy.HideTrios();
                Assert.False(ui.Do(() => app.MainForm.Visible));
                proxy.ShowTrios();
                Assert.True(ui.Do(() => app.MainForm.Visible));
            }
        }

        [Fact]
        public void SaveFileNoAskSavesTheActiveDocumentAndNothingWithoutOne()
        {
            var app = Host.Start();
            var proxy = new AppProxy();
            string path = Path.Combine(app.DataFolder, "saved.tri");
            // With no document nothing is written. Once a document exists, the save writes the
            // file and records the path on the document.
            proxy.SaveFileNoAsk(path);
            Assert.False(File.Exists(path));
            var doc = newDoc(app);
            proxy.SaveFileNoAsk(path);
            Assert.True(File.Exists(path));
            Assert.Equal(path, doc.FileName);
        }

        [Fact]
        public void WaitConvertsMinutesAndReturnsAtOnceForNothing()
        {
            Host.Start();
            var proxy = new AppProxy();
            var clock = Stopwatch.StartNew();
            // Zero and negative waits return within 50 ms.
            proxy.Wait(0);
            proxy.Wait(-3, TimeUnits.Min);
            Assert.InRange(clock.ElapsedMilliseconds, 0, 50);
            clock.Restart();
            // 0.002 minutes is 120 ms, inside the 115 to 600 ms range.
            proxy.Wait(0.002, TimeUnits.Min);
            Assert.InRange(clock.ElapsedMilliseconds, 115, 600);
            clock.Restart();
            // With no unit, 0.05 waits about 50 ms, which matches a default unit of seconds.
            proxy.Wait(0.05);
            Assert.InRange(clock.ElapsedMilliseconds, 45, 600);
        }
    }
}
