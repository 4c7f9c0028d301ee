/*
 * Exposes one call that returns test properties as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IInstrumentMercuryProxy
    {
        Dictionary<string, string> GetTestProperties();
    }
}
