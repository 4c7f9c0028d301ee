# A short script: reads a few things through proxy and prints them.
from CalroVex.CommonComponents.PyThunk import AppProxy, BlocklyHelper

instrument = proxy.instrument_proxy
print("Instrument: %s (%s), serial %s" % (instrument.Name, instrument.InstrumentTypeName, instrument.SerialNumber))
print("Online: %s, run state: %s" % (instrument.IsOnline, proxy.runProxy.RunState))
print("Data directory: " + AppProxy.DataDirectory)
print("Documents open: %d" % proxy.dataProxy.DocCount)
print("Pi to two places: %g" % BlocklyHelper.RoundValue(3.14159, 2))
