/*
 * Works with named real-time signals: list the names, test for one, map a name to a Guid, and set
 * a value from a string. Values can be read as text or as a double, in display units when the flag
 * is true.
 */
using System;
using System.Collections.Generic;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IRealTimeParamProxy
    {
        List<string> SignalNames { get; }
        bool HasSignal(string signalName);
        Guid GetSignalNameGuid(string signalName);
        void SetSignalString(string signalName, string signalValue);
        string GetSignalValueString(string signalName, bool bDisplayUnits);
        double GetSignalValue(string signalName, bool bDisplayUnits);
        bool WaitForRealTime();
    }
}
