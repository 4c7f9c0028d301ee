/*
 * Checks that, after Host.Start with no instrument type, a new TriosProxy fills in its
 * application, data, run, analysis and graph proxies and picks InstrumentDHRProxy for the
 * instrument, which reports type name ARG2.
 */
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.Instrument;
using Xunit;

namespace PyThunk.Tests
{
    public class StartTests
    {
        [Fact]
        public void TriosProxyBuildsItsProxiesAndPicksTheDhrProxyForAnArg2()
        {
            Host.Start();
            var proxy = new TriosProxy();
            Assert.NotNull(proxy.application_proxy);
            Assert.NotNull(proxy.dataProxy);
            Assert.NotNull(proxy.runProxy);
            Assert.NotNull(proxy.analysisProxy);
            Assert.NotNull(proxy.graphProxy);
            Assert.IsType<InstrumentDHRProxy>(proxy.instrument_proxy);
            Assert.Equal("ARG2", proxy.instrument_proxy.InstrumentTypeName);
        }
    }
}
