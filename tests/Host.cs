using System;
using System.Reflection;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.HostStandIn;
using CalroVex.Utils;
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
    }
}
