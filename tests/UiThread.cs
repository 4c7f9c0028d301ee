using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalroVex.HostStandIn;
using RequestCenter;
using TANotificationCenter;

namespace PyThunk.Tests
{
    /// <summary>Runs the stand-in's main window on a message-loop thread, as the host does, so that
    /// InvokeForUI and BeginInvokeForUI reach a real UI thread; disposing closes it.</summary>
    public sealed class UiThread : IDisposable
    {
        readonly Form main;
        readonly Thread thread;

        public UiThread(StandInApp app)
        {
            main = app.MainForm;
            var shown = new ManualResetEventSlim();
            main.Shown += (s, e) => shown.Set();
            thread = new Thread(() => Application.Run(main)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert(shown.Wait(20000), "the main window did not show");
        }

        /// <summary>Runs the function on the UI thread and returns its result.</summary>
        public T Do<T>(Func<T> f) { return (T)main.Invoke(f); }

        /// <summary>Waits until an open form of type T (other than the main window) shows, then acts on it on the UI thread.</summary>
        public void OnOpen<T>(Action<T> act, Func<T, bool> match = null) where T : Form
        {
            for (int i = 0; i < 200; i++)
            {
                bool done = Do(() =>
                {
                    var f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x != main && x.Visible && (match == null || match(x)));
                    if (f == null) return false;
                    act(f);
                    return true;
                });
                if (done) return;
                Thread.Sleep(50);
            }
            Assert(false, "no " + typeof(T).Name + " opened");
        }

        static void Assert(bool ok, string message) { if (!ok) throw new TimeoutException(message); }

        public void Dispose()
        {
            if (!main.IsDisposed) main.BeginInvoke(new Action(main.Close));
            thread.Join(20000);
        }
    }

    /// <summary>What a piece of script work sent to the host: console answers in and output back,
    /// notifications posted, requests handled.</summary>
    public static class Seen
    {
        public static string Answering(string input, Action act)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try { act(); }
            finally { Console.SetIn(oldIn); Console.SetOut(oldOut); }
            return output.ToString();
        }

        public static List<Notification> Posts(string name, Action act)
        {
            var posts = new List<Notification>();
            NotificationCenter.Manager.addObserver(4711, name, n => { lock (posts) posts.Add((Notification)n); });
            try { act(); }
            finally { NotificationCenter.Manager.removeObservers(4711); }
            return posts;
        }

        public static List<IRequest> Requests(Action act)
        {
            var handled = RequestCenter.RequestCenter.Manager.Handled;
            int start;
            lock (handled) start = handled.Count;
            act();
            lock (handled) return handled.Skip(start).ToList();
        }
    }
}
