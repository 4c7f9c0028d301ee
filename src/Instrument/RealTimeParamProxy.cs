/*
 * Lets scripts read and change the instrument's real-time Run-procedure parameters by signal name.
 * Each parameter Guid that the real-time parameters report for the Run procedure type is resolved
 * through ScalarManager2 to a scalar definition, and then through VariablesManager to a display
 * variable whose name is used as the signal name. getScalar rebuilds a lowercase name-to-Guid map
 * on every call and then indexes the Run bucket with the matching Guid. Preferences and the
 * instrument are fetched from the application object each time they are read, not stored in
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Application = CalroVex.Utils;

using Notifier = TANotificationCenter;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public class RealTimeParamProxy : IRealTimeParamProxy
    {
        #region IRealTimeParamProxy
        /// <summary>
        /// Names keep their original case and, unlike buildParamDict, may include empty names;
        /// scalars whose display variable cannot be found are left out.
        /// </summary>
        public List<string> SignalNames
        {
            get
            {
                List<string> retList = new List<string>();
                List<Guid> paramList = getParameterList();
                foreach (Guid paramID in paramList)
                {
                    General.ScalarDefinition sc = General.ScalarManager2.Instance.GetScalarDefinition(paramID);
                    Variables.IVariableDisplay variable = Variables.VariablesManager.Instance.FindVariable(sc.VariableId);
                    if (variable != null)
                    {
                        retList.Add(variable.Name);
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// This is an exact, case-sensitive match against SignalNames, while the get and set
        /// methods match case-insensitively: with a variable named "Temperature",
        /// HasSignal("temperature") is false yet GetSignalValue("temperature") finds it.
        /// </summary>
        public bool HasSignal(string signalName)
        {
            List<string> signalList = this.SignalNames;
            return (signalList.Contains(signalName));
        }

        /// <summary>
        /// Guid.Empty marks an unknown name; otherwise the result is the scalar's own Id, the same
        /// key buildParamDict maps names to.
        /// </summary>
        public Guid GetSignalNameGuid(string signalName)
        {
            var scalar = getScalar(signalName);
            if (scalar == null)
            {
                return Guid.Empty;
            }
            return scalar.Id;
        }

        public void SetSignalString(string signalName, string signalValue)
        {
            var scalar = getScalar(signalName);
            // An unknown name is passed over silently, and the result of the scalar's SetValue is
            // not handed back to the caller.
            scalar?.SetValue(signalValue);
        }

        public string GetSignalValueString(string signalName, bool bDisplayUnits = false)
        {
            var scalar = getScalar(signalName);
            if (scalar != null)
            {
                // The raw numeric value is read first and only then formatted; bDisplayUnits
                // chooses Format over FormatWithoutConvert, both with the current preferences.
                double val = scalar.GetNumericValue();
                General.ScalarDefinition sc = General.ScalarManager2.Instance.GetScalarDefinition(scalar.Id);
                Variables.IVariableDisplay variable = Variables.VariablesManager.Instance.FindVariable(sc.VariableId);

                if (!bDisplayUnits)
                {
                    return (variable.FormatWithoutConvert(val, prefs));
                }
                else
                {
                    return (variable.Format(val, prefs));
                }

            }
            // For an unknown name the caller gets the literal text "Invalid", not null or an empty
            // string.
            return "Invalid";
        }

        public double GetSignalValue(string signalName, bool bDisplayUnits = false)
        {
            var scalar = getScalar(signalName);
            if (scalar == null)
            {
                // NaN marks an unknown name; a found scalar's value is returned raw unless
                // bDisplayUnits asks for ConvertToDisplay with the current preferences.
                return double.NaN;
            }

            if (bDisplayUnits)
            {
                var variable = getVariable(scalar.Id);
                return variable.ConvertToDisplay(scalar.GetNumericValue(), prefs);
            }
            return scalar.GetNumericValue();
        }

        public bool WaitForRealTime()
        {
            // waitFor is called on "II_REALTIMESIGNALS" only while the instrument reports it is
            // running; otherwise the method returns false straight away.
            if (instrument.IsRunning)
            {
                Notifier.NotificationCenter.Manager.waitFor("II_REALTIMESIGNALS");
                return true;
            }
            return false;
        }

        #endregion // IRealTimeParamProxy

        #region private methods

        private General.ScalarBucket RealTimeBucket
        {
            // This dereferences realtimeParams, and getScalar only reaches it after finding a name
            // in the map, which is empty whenever realtimeParams is null.
            get { return realtimeParams.ProcScalars(ResultsHandler.InstrumentGeneral.ProcedureType.Run); }
        }

        private List<Guid> getParameterList()
        {
            if (realtimeParams != null)
            {
                return realtimeParams.GetAvailableVariables(ResultsHandler.InstrumentGeneral.ProcedureType.Run);
            }
            else
            {
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Unlike getParameterList, this walks every child bucket of the main bucket and collects
        /// the ids of their visible scalars; it returns an empty list when realtimeParams is null.
        /// </summary>
        private List<Guid> getParameterListAll()
        {

            List<Guid> retList = new List<Guid>();
            if (realtimeParams != null)
            {
                List<General.ScalarBucket> bucketList = realtimeParams.Scalars.GetChildBuckets(realtimeParams.Scalars.MainBucket);
                foreach (var scalarBucket in bucketList)
                {
                    foreach (General.ScalarLocation loc in scalarBucket.VisibleScalars)
                    {
                        retList.Add(scalarBucket.GetScalar(loc).Id);
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Get a scalar based on its internal name (e.g. "Temperature")
        /// </summary>
        /// <param name="sigName"></param>
        /// <returns></returns>
        private General.Scalar getScalar(string sigName)
        {
            // Lowercasing here and in buildParamDict makes the lookup case-insensitive:
            // "TEMPERATURE" and "Temperature" both reach the key "temperature".
            sigName = sigName.ToLowerInvariant();
            Dictionary<string, Guid> paramDict = buildParamDict();
            if (paramDict.ContainsKey(sigName))
            {
                return RealTimeBucket[paramDict[sigName]];
            }
            return null;
        }

        private Variables.IVariableDisplay getVariable(Guid id)
        {
            General.ScalarDefinition defn = General.ScalarManager2.Instance.GetScalarDefinition(id);
            return Variables.VariablesManager.Instance.FindVariable(defn.VariableId);
        }


        /// <summary>
        /// Builds a map from the lower case variable name of each real time parameter to its scalar id
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, Guid> buildParamDict()
        {
            Dictionary<string, Guid> mapDict = new Dictionary<string, Guid>();
            List<Guid> guidList = getParameterList();
            foreach (Guid paramID in guidList)
            {
                General.ScalarDefinition sc = General.ScalarManager2.Instance.GetScalarDefinition(paramID);
                Variables.IVariableDisplay variable = Variables.VariablesManager.Instance.FindVariable(sc.VariableId);
                // Scalars whose variable cannot be found, and empty names, are skipped so they
                // cannot collide under an empty key.
                if (variable != null && variable.Name != string.Empty)
                {
                    // Dictionary.Add throws when two variable names differ only in case, because
                    // both lowercase to the same key.
                    mapDict.Add(variable.Name.ToLowerInvariant(), paramID);
                }
            }
            return mapDict;
        }


        #endregion // private methods

        #region private properties
        private Variables.IVariablePreferences prefs
        {
            // This is read from the application on every access, so a formatting call uses
            // whatever preferences are current at that moment.
            get { return (Application.MainApp.App as Variables.IVariablesApp).VariablesHandler.VariablePreferences; }
        }

        private ResultsHandler.InstrumentGeneral.IRealTimeParameters realtimeParams = null;

        private ResultsHandler.InstrumentGeneral.IInstrument instrument
        {
            // The running state checked in WaitForRealTime comes from the application's
            // instrument, not from the parameters given to the constructor.
            get { return (Application.MainApp.App as ResultsHandler.InstrumentGeneral.IHasInstrument).Instrument; }
        }

        #endregion // private vars
        
        public RealTimeParamProxy(ResultsHandler.InstrumentGeneral.IRealTimeParameters rtParams)
        {
            this.realtimeParams = rtParams;
        }

        /// <summary>
        /// With this constructor realtimeParams stays null: the name map is empty, every lookup
        /// misses, and the proxy reports no signals.
        /// </summary>
        public RealTimeParamProxy()
        {

        }       
    }
}
