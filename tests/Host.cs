using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.HostStandIn;
using CalroVex.Utils;
using TANotificationCenter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PyThunk.Tests
{
    /// <summary>Sets a new stand-in application as MainApp.App, as the host does before it runs a script.</summary>
    public static class Host
    {
        public static StandInApp Start(InstrumentType type = InstrumentType.ARG2, bool online = true)
        {
            var app = new StandInApp(type, online);
            MainApp.App = app;
            // The instrument proxies are cached for the process, as in the host; a new application starts afresh.
            foreach (var t in new[] { typeof(TriosProxy), typeof(AppProxy) })
                t.GetField("_instrProxyInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return app;
        }

        /// <summary>Runs the call with the host's console dialogs answered from the text.</summary>
        public static T Answering<T>(string answers, Func<T> call)
        {
            var stdin = Console.In;
            Console.SetIn(new StringReader(answers));
            try { return call(); }
            finally { Console.SetIn(stdin); }
        }
    }

    /// <summary>Collects the SH_ERRORABORT posts while it lives, each as "Id" or "Id:hint".</summary>
    sealed class Aborts : IDisposable
    {
        const int Session = 7207;
        public readonly List<string> Posts = new List<string>();

        public Aborts()
        {
            NotificationCenter.Manager.addObserver(Session, "SH_ERRORABORT", n =>
            {
                var note = (Notification)n;
                var id = (PyNotifyId)((ushort)((Dictionary<string, object>)note.infoEx)["notificationCode"] - 15000);
                Posts.Add(id + (note.info.TryGetValue("hint", out string hint) ? ":" + hint : ""));
            });
        }

        public PyNotifyId[] Ids { get { return Posts.Select(p => (PyNotifyId)Enum.Parse(typeof(PyNotifyId), p.Split(':')[0])).ToArray(); } }

        public void Dispose() { NotificationCenter.Manager.removeObservers(Session); }
    }
}
