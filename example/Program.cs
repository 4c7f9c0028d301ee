// The start: a short host program that does the host application's part for one script. It makes
// the stand-in application, shows its main window, runs the script on a worker thread with `proxy`
// set to a new TriosProxy, and prints how the script ended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.HostStandIn;
using CalroVex.Utils;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using TANotificationCenter;

namespace ScriptHost
{
    /// <summary>Thrown on the script's thread when SH_ERRORABORT is posted, so the script stops there.</summary>
    class ScriptAbortedException : Exception
    {
        public ScriptAbortedException(string message) : base(message) { }
    }

    static class Program
    {
        const string Prelude =
            "import sys, clr\n" +
            "clr.AddReference('CalroVex.CommonComponents.PyThunk')\n" +
            "from CalroVex.CommonComponents.PyThunk import StdOutRedir, StdErrRedir\n" +
            "sys.stdout = StdOutRedir()\n" +
            "sys.stderr = StdErrRedir()\n";

        [STAThread]
        static int Main(string[] args)
        {
            string script = null, data = null;
            var type = InstrumentType.ARG2;
            bool online = true;
            for (int i = 0; i < args.Length; i++)
            {
                // An option that lacks its value falls through to the last branch and is taken as
                // the script path, so "a.py --instrument" makes the script "--instrument", which
                // fails the file check below. The instrument name is matched ignoring case, and
                // any other argument replaces an earlier script path.
                if (args[i] == "--instrument" && i + 1 < args.Length) type = (InstrumentType)Enum.Parse(typeof(InstrumentType), args[++i], true);
                else if (args[i] == "--offline") online = false;
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else script = args[i];
            }
            // Exit codes: 2 for bad usage, 1 when the script is aborted or fails, 0 when it
            // finishes.
            if (script == null || !File.Exists(script))
            {
                Console.Error.WriteLine("usage: ScriptHost.exe SCRIPT.py [--instrument TYPE] [--offline] [--data DIR]");
                return 2;
            }

            var app = new StandInApp(type, online, data);
            // Set before the window runs, because the proxies reach the application through
            // MainApp.App, for example ProxyHelpers.InvokeForUIRtn.
            MainApp.App = app;
            // Stays 1 if the window closes before the worker thread returns, since that background
            // thread then dies with the process.
            int exitCode = 1;
            // The script starts only once the main form is shown, so its handle exists for
            // BeginInvoke and for any UI work the script asks for. IsBackground keeps the thread
            // from holding the process open.
            app.MainForm.Shown += (s, e) => new Thread(() =>
            {
                exitCode = run(app, script);
                // Close is marshalled to the UI thread. Closing the main form ends Application.Run
                // in Main, which then returns exitCode.
                app.MainForm.BeginInvoke(new Action(app.MainForm.Close));
            }) { IsBackground = true }.Start();
            Application.Run(app.MainForm);
            return exitCode;
        }

        static int run(StandInApp app, string script)
        {
            var engine = Python.CreateEngine();
            engine.Runtime.LoadAssembly(typeof(TriosProxy).Assembly);
            engine.Runtime.LoadAssembly(typeof(StandInApp).Assembly);
            var scope = engine.CreateScope();
            // Captured so that the abort observer throws only on this thread. An abort posted from
            // another thread is ignored, since throwing there could not stop the script.
            var scriptThread = Thread.CurrentThread;
            NotificationCenter.Manager.addObserver(0, "SH_ERRORABORT", note =>
            {
                if (Thread.CurrentThread != scriptThread) return;
                var info = (note as Notification)?.info ?? new Dictionary<string, string>();
                // Prefers "Message", then "hint" with a prefix, then the notification name; for
                // example, info {"hint":"lid"} gives "hint: lid".
                string message = info.ContainsKey("Message") ? info["Message"] : info.ContainsKey("hint") ? "hint: " + info["hint"] : note.name;
                throw new ScriptAbortedException(message);
            });
            try
            {
                engine.Execute(Prelude, scope);
                // Bound after the prelude and before the script runs, so the script can use the
                // name proxy at top level.
                scope.SetVariable("proxy", new TriosProxy());
                engine.CreateScriptSourceFromFile(script).Execute(scope);
                Console.Out.WriteLine("script finished");
                return 0;
            }
            catch (ScriptAbortedException e)
            {
                Console.Out.WriteLine("script aborted: " + e.Message);
                return 1;
            }
            catch (Exception e)
            {
                var ops = engine.GetService<ExceptionOperations>();
                ops.GetExceptionMessage(e, out string message, out string typeName);
                // The formatted Python traceback is split into lines, with empty lines dropped and
                // trailing carriage returns trimmed, then passed with the Python exception type
                // name to ExceptionProxy.
                string[] traceBack = ops.FormatException(e).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
                new ExceptionProxy().HandleException(typeName, traceBack);
                Console.Out.WriteLine("script failed: " + message);
                return 1;
            }
        }
    }
}
