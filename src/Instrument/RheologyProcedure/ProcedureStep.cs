/*
 * Wraps one step of a rheology procedure so that scripts can read and write its parameters by
 * scalar name, and lists which override values a step loaded from a procedure file accepts.
 * ProcStep holds a Procedure that serves as the step; its parameters are the scalars in that
 * procedure's main bucket, found by a global name lookup in ScalarManager2. procStepCrossRef
 * converts between RheologyStepType and the pair of ProcedureType and an integer ramp type; the
 * reverse direction searches the forward switch. ProcStepOverride loads the file again on each
 * call and builds an override list in several stages: a shared temperature entry first, then
 * per-type additions, with two cases that empty the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using InstrumentGen = CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using Newtonsoft.Json;

namespace CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure
{
    /// <summary>
    /// Proxy implementation for the IProcedureStep interface. A root of this is created as the initial
    /// root that will be returned from the call to get_step(index). The use of InstrumentGen.Procedure
    /// is TID that is a ResultsHandler procedure and also represents a procedure step
    /// </summary>
    public class ProcStep
    {
        #region IProcedureStep        
        /// <summary>
        /// procChild is null only when the parameterless constructor was used; every accessor
        /// checks this before touching the scalar pool.
        /// </summary>
        public bool IsValid => procChild != null;
        public RheologyStepType StepType { get; private set; }

        public Guid Id
        {
            get { return (IsValid) ? procChild.Id : Guid.Empty;  }
        }

        /// <summary>
        /// Names come from the scalar definitions, in the order the main bucket enumerates them; an
        /// empty step gives an empty array.
        /// </summary>
        public string[] parameter_names
        {
            get
            {
                List<string> nameList = new List<string>();
                if (IsValid)
                {
                    foreach (General.Scalar scalar in procChild.ScalarPool.MainBucket)
                    {
                        General.ScalarDefinition definition = General.ScalarManager2.Instance.GetScalarDefinition(scalar.Id);
                        nameList.Add(definition.Name);
                    }
                }
                return nameList.ToArray();
            }
        }

        // (string, object)
        // string = name of the scalar (no units)
        // object = numeric or string
        public Dictionary<string, object> parameter_dictionary
        {
            get
            {
               Dictionary<string, object> dict = new Dictionary<string, object>();
                // Like parameter_names, an empty step gives an empty dictionary.
                if (!IsValid)
                    return dict;
                // Dictionary.Add throws if two scalars in the bucket share a definition name.
                foreach (General.Scalar scalar in procChild.ScalarPool.MainBucket)
                {
                    General.ScalarDefinition definition = General.ScalarManager2.Instance.GetScalarDefinition(scalar.Id);
                    // A numeric scalar with Count 0 has no value and is left out, while a
                    // non-numeric scalar is always included as its string, even when that string
                    // is empty.
                    if (scalar.IsNumeric)
                    {
                        if (scalar.Count > 0)
                        {
                            dict.Add(definition.Name, scalar.GetNumericValue());
                        }
                    }
                    else
                    {
                        dict.Add(definition.Name, scalar.GetString());
                    }
                }
                return dict;
            }
        }

        // (procedure override ID, value)

        public double GetValue(string scalarName)
        {
            // NaN is returned when the name is unknown, is not in this step, is not numeric, or
            // has no value (Count 0).
            var scalar = findScalar(scalarName);
            if (scalar != null && scalar.IsNumeric)
            {
                if (scalar.Count > 0)
                {
                    return scalar.GetNumericValue();
                }
            }
            return double.NaN;
        }

        // (procedure override ID, value)

        public bool SetValue(string scalarName, double scalarValue)
        {
            // The method returns true once a numeric scalar is found and SetNumericValue has been
            // called; the return value of SetNumericValue is not checked here.
            General.Scalar scalar = findScalar(scalarName);
            // The attempt is traced before the outcome is known, so a failure shows as this line
            // followed by the "failed" line.
            Trace.WriteLine("SetValue(" + scalarName + " , " + scalarValue.ToString() + ") (double)");
            if (scalar != null && scalar.IsNumeric)
            {
                scalar.SetNumericValue(scalarValue);
                return true;
            }
            Trace.WriteLine("SetValue(" + scalarName + ") failed");
            return false;
        }

        // (procedure override ID, value)

        public bool SetValue(string scalarName, int iScalarValue)
        {
            Trace.WriteLine("SetValue(" + scalarName + " , " + iScalarValue.ToString() + ") (int)");
            // This overload checks only that the scalar exists, not IsNumeric, before writing the
            // int through SetNumericValue.
            General.Scalar scalar = findScalar(scalarName);
            if (scalar != null)
            {
                scalar.SetNumericValue(iScalarValue);
                return true;
            }
            Trace.WriteLine("SetValue(" + scalarName + ") failed");
            return false;
        }
        // (string, object) Same as parameter_dictionary
        public string ToJson()
        {
           // Because this serializes parameter_dictionary, numeric values become JSON numbers and
           // strings stay strings; numeric scalars with no value do not appear.
           return JsonConvert.SerializeObject(parameter_dictionary);
        }

        public bool UpdateParameters(Dictionary<string, string> parameterDictionary)
        {
            // The result is true only when every matched key is set. It stays false when no key
            // matches.
            bool bSuccess = false, bFailed = false;
            foreach (var kvp in parameterDictionary)
            {
                General.Scalar scalar = findScalar(kvp.Key);
                if (scalar != null)
                {
                    // bSuccess is reset for each matched key, while bFailed collects failures.
                    // Example: {"A":"1.5","B":"x"} with both numeric sets A, fails to parse B, and
                    // returns false. Keys that match no scalar are skipped.
                    bSuccess = false;
                    if (scalar.IsNumeric)
                    {
                        double dVal = double.NaN;
                        // Numbers are read with a period as the decimal mark, whatever the culture.
                        if (double.TryParse(kvp.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dVal))
                        {
                            // AllowThousands with the invariant culture lets "1,000.5" parse as
                            // 1000.5.
                            bSuccess = scalar.SetNumericValue(dVal);
                        }
                    }
                    else
                    {
                        bSuccess = scalar.SetValue(kvp.Value);
                    }
                    bFailed |= !bSuccess;
                }
            }
            return bSuccess && !bFailed;
        }

        public bool UpdateParameters(Dictionary<string, object> parameterDictionary)
        {
            bool bSuccess = false, bFailed = false;
            foreach (var kvp in parameterDictionary)
            {
                General.Scalar scalar = findScalar(kvp.Key);
                if (scalar != null)
                {
                    if (scalar.IsNumeric)
                    {
                        double dVal = Convert.ToDouble(kvp.Value, CultureInfo.InvariantCulture);
                        bSuccess = scalar.SetNumericValue(dVal);
                    }
                    else
                    {
                        // A JSON number reaching a string scalar is written as its text.
                        string strVal = Convert.ToString(kvp.Value, CultureInfo.InvariantCulture);
                        bSuccess = scalar.SetValue(strVal);
                    }
                    bFailed |= !bSuccess;
                }
            }
            // A dictionary with no matching keys leaves bSuccess false, so the result is false
            // even though nothing failed.
            return bSuccess && !bFailed;
        }

        #endregion // IProcedureStep

        /// <summary>
        /// Constructor will either render a valid object or an 'empty' set. Empty sets will be ignored later
        /// </summary>
        public ProcStep()
        {
            // This is the empty step: procChild stays null, IsValid is false, reads return empty
            // or NaN, and writes return false.
            StepType = RheologyStepType.None;
        }

        /// <summary>
        /// Base constructor used to create a procedure method of a given type
        /// </summary>
        /// <param name="proc"></param>
        public ProcStep(InstrumentGen.Procedure proc)
        {
            procChild = proc;
            // The step type comes from a reverse search of procStepCrossRef, so any ProcedureType
            // and ramp pair missing from its switch gives None.
            StepType = procStepCrossRef.FromProcRampType(proc.ProcedureType, proc.RampType);
        }

        /// <summary>
        /// Get the base Procedure class to perform operations or get at the scalar pool
        /// </summary>
        public InstrumentGen.Procedure ProcedureStep { get { return procChild; } }

        /// <summary>
        /// The override string is returned unchanged as the scalar name.
        /// </summary>
        public string ToScalarName(string procOverrideStr)
        {
            return procOverrideStr;
        }

        /// <summary>
        /// Private routines used to support property and method access members in all classes
        /// </summary>
        /// <param name="scalarName"></param>
        /// <returns></returns>
        private General.Scalar findScalar(string scalarName)
        {
            // Lookup resolves the name across all scalars; the id must also be in this step's main
            // bucket. IsValid is tested before procChild is dereferenced.
            Guid knownName = General.ScalarManager2.Instance.Lookup(scalarName);
            if (knownName != Guid.Empty && IsValid && procChild.ScalarPool.MainBucket.Contains(knownName))
            {
                return procChild.ScalarPool.MainBucket[knownName];
            }
            return null;
        }

        #region private members
        private InstrumentGen.Procedure procChild = null;
        #endregion // private members
    }


    /// <summary>
    /// Static cross reference for rheology to general scalar override names (as defined in _overrideXXX in Procedures)
    /// This class will translate the more general string description to the actual scalar name in the general scalar pool
    /// </summary>
    internal class procStepCrossRef
    {
        /// <summary>
        /// Converts a rheology procedure step enum to a ProcedureType and a RampType
        /// </summary>
        /// <param name="stepType">procedure enum</param>
        /// <param name="procType">ProcedureType for the ResultsHandler procedure object</param>
        /// <param name="rampType">RampType for the enum</param>
        /// <returns></returns>
        internal static bool ToProcRampType(RheologyStepType stepType, out InstrumentGen.ProcedureType procType ,out int rampType)
        {
            // procType and rampType are set to Run and 0 before the switch, so a false result
            // still leaves those values in the out parameters.
            bool bSuccess = true;
            procType = InstrumentGen.ProcedureType.Run;
            rampType = 0;
            switch (stepType)
            {
                case RheologyStepType.Frequency:
                    // Every Oscillation mapping carries its OscillationRampType as an int; for
                    // example, Frequency gives (Oscillation, (int)OscillationRampType.Frequency).
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.Frequency;
                    break;
                case RheologyStepType.TempRamp:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.Ramp;
                    break;
                case RheologyStepType.TempSweep:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.TempSweep;
                    break;
                case RheologyStepType.Amplitude:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.AmplitudeSweep;
                    break;
                case RheologyStepType.Time:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.Time;
                    break;
                case RheologyStepType.Multiwave:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.Multiwave;
                    break;
                case RheologyStepType.FastRamp:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.FastRamp;
                    break;

                case RheologyStepType.DMAFrequency:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMAFrequency;
                    break;
                case RheologyStepType.DMATempRamp:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMATempRamp;
                    break;
                case RheologyStepType.DMATempSweep:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMATempSweep;
                    break;
                case RheologyStepType.DMATempFreqSweep:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMATempFreqSweep;
                    break;
                case RheologyStepType.DMAStrainSweep:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMAStrainSweep;
                    break;
                case RheologyStepType.DMAStressSweep:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMAStressSweep;
                    break;
                case RheologyStepType.DMATime:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMATime;
                    break;
                case RheologyStepType.DMAFatigue:
                    procType = InstrumentGen.ProcedureType.Oscillation;
                    rampType = (int)InstrumentGen.OscillationRampType.DMAFatigue;
                    break;

                // Flow and Step types use their own ramp enums: FlowSweep gives (Flow, Sweep) and
                // Creep gives (Step, Stress).
                case RheologyStepType.FlowSweep:
                    procType = InstrumentGen.ProcedureType.Flow;
                    rampType = (int)InstrumentGen.FlowRampType.Sweep;
                    break;
                case RheologyStepType.StepRate:
                    procType = InstrumentGen.ProcedureType.Step;
                    rampType = (int)InstrumentGen.StepRampType.Rate;
                    break;
                case RheologyStepType.FlowRamp:
                    procType = InstrumentGen.ProcedureType.Flow;
                    rampType = (int)InstrumentGen.FlowRampType.Ramp;
                    break;
                case RheologyStepType.Creep:
                    procType = InstrumentGen.ProcedureType.Step;
                    rampType = (int)InstrumentGen.StepRampType.Stress;
                    break;
                case RheologyStepType.StressRelax:
                    procType = InstrumentGen.ProcedureType.Step;
                    rampType = (int)InstrumentGen.StepRampType.Strain;
                    break;
                default:
                    // None and any enum value not listed above give false.
                    bSuccess = false;
                    break;
            }
            return bSuccess;
        }

        /// <summary>
        /// Converts a ProcedureType and RampType to an IThermalInstrProxy.RheologyStepType
        /// </summary>
        /// <param name="procType">ProcedureType from the ResultsHandler object</param>
        /// <param name="rampType">RampType from the same</param>
        /// <returns></returns>
        internal static RheologyStepType FromProcRampType(InstrumentGen.ProcedureType procType, int rampType)
        {
            // The first enum member whose forward mapping matches wins. Example: (Step,
            // (int)StepRampType.Strain) gives StressRelax, while (Run, 0) gives None because no
            // member maps to it.
            foreach (RheologyStepType value in Enum.GetValues(typeof(RheologyStepType)))
            {
                InstrumentGen.ProcedureType newType;
                int newRamp;
                if (ToProcRampType(value, out newType, out newRamp))
                {
                    if (newType == procType && newRamp == rampType)
                    {
                        return value;
                    }
                }
            }
            return RheologyStepType.None;
        }
    }

    public class ProcStepOverride
    {
        /// <summary>
        /// The file is loaded on every call; a failed load, or a result that is not a Procedure,
        /// counts as 0 steps.
        /// </summary>
        public static int GetProcedureFileStepCount(string procFileName)
        {
            var proc = dataHelper.LoadProcedureFromFile(procFileName) as InstrumentGen.Procedure;
            if (proc != null)
            {
                return proc.StepCount;
            }
            return 0;
        }

        /// <summary>
        /// Example: a Flow step with ramp type Ramp gives ProcedureTemperature, ProcedureShearRate,
        /// ProcedureStress, ProcedureEndShearRate and ProcedureEndStress, in that order.
        /// </summary>
        public static List<ProcOverrideId> GetProcedureOverride(string procFileName, int stepIndex)
        {
            List<ProcOverrideId> paramList = new List<ProcOverrideId>();
            // Temperature is added before the file is loaded, so a failed load or an out-of-range
            // stepIndex returns a list with only this entry.
            paramList.Add(ProcOverrideId.ProcedureTemperature);
            var proc = dataHelper.LoadProcedureFromFile(procFileName) as InstrumentGen.Procedure;
            if (proc != null)
            {
                if (stepIndex >= 0 && (proc.StepCount > stepIndex))
                {
                    var step = proc.GetStep(stepIndex);
                    switch (step.ProcedureType)
                    {
                        case ProcedureType.Oscillation:
                            // The step's integer RampType is read as the enum that belongs to its
                            // ProcedureType.
                            handleOscillation((OscillationRampType)step.RampType, paramList);
                            break;
                        case ProcedureType.Flow:
                            handleFlow((FlowRampType)step.RampType, paramList);
                            break;
                        case ProcedureType.Step:
                            handleStep((StepRampType)step.RampType, paramList);
                            break;
                        case ProcedureType.Other:
                            handleOther((OtherRampType)step.RampType, paramList);
                            break;
                        case ProcedureType.Soak:
                            // Clearing removes the temperature entry as well, so a Soak step
                            // returns an empty list.
                            paramList.Clear();      // actually nothing else settable
                            break;
                        default:
                            break;
                    }

                }
            }
            return paramList;
        }

        /// <summary>
        /// helper stuff
        /// </summary>
        private static CalroVex.Utils.PyThunk.IDataHelper dataHelper
        {
            // The helper is fetched from the application on every access, not cached.
            get { return (Utils.MainApp.App as Utils.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.DataHelper; }
        }

        #region private helpers
        /// <summary>
        /// hit for each type of ramp
        /// </summary>
        /// <param name="oscRamp"></param>
        /// <param name="paramList"></param>
        private static void handleOscillation(OscillationRampType oscRamp, List<ProcOverrideId> paramList)
        {
            // A Temperature ramp adds nothing. Any other ramp adds strain percent, stress and
            // angular frequency, and a Time ramp also adds total time; for example, Time gives
            // temperature plus those four entries.
            if (oscRamp != OscillationRampType.Temperature)
            {
                paramList.Add(ProcOverrideId.ProcedureOscillatoryStrainPercent);
                paramList.Add(ProcOverrideId.ProcedureOscillatoryStress);
                paramList.Add(ProcOverrideId.ProcedureAngularFrequency);
                if (oscRamp == OscillationRampType.Time)
                {
                    paramList.Add(ProcOverrideId.ProcedureTotalTime);
                }
            }
        }

        private static void handleFlow(FlowRampType flowRamp, List<ProcOverrideId> paramList)
        {
            // Shear rate and stress apply to every flow ramp; Ramp and Sweep add end values, and
            // FastRate adds total time.
            paramList.Add(ProcOverrideId.ProcedureShearRate);
            paramList.Add(ProcOverrideId.ProcedureStress);

            if (flowRamp == FlowRampType.Ramp || flowRamp == FlowRampType.Sweep)
            {
                paramList.Add(ProcOverrideId.ProcedureEndShearRate);
                paramList.Add(ProcOverrideId.ProcedureEndStress);
            }

            if (flowRamp == FlowRampType.FastRate)
            {
                paramList.Add(ProcOverrideId.ProcedureTotalTime);
            }
        }

        private static void handleStep(StepRampType stepRamp, List<ProcOverrideId> paramList)
        {
            // Every ramp type except SAOS gets total time. Stress and SAOS then add stress, Strain
            // adds strain percent, and Rate adds shear rate; any other type keeps only total time.
            if (stepRamp != StepRampType.SAOS)
            {
                paramList.Add(ProcOverrideId.ProcedureTotalTime);
            }

            if (stepRamp == StepRampType.Stress || stepRamp == StepRampType.SAOS)
            {
                paramList.Add(ProcOverrideId.ProcedureStress);
            }
            else if (stepRamp == StepRampType.Strain)
            {
                paramList.Add(ProcOverrideId.ProcedureStrainPercent);
            }
            else if (stepRamp == StepRampType.Rate)
            {
                paramList.Add(ProcOverrideId.ProcedureShearRate);
            }
        }

        private static void handleOther(OtherRampType otherRamp, List<ProcOverrideId> paramList)
        {
            if (otherRamp == OtherRampType.ExtSweep)
            {
                paramList.Add(ProcOverrideId.ProcedureExtensionalRate);
            }
            else if (otherRamp == OtherRampType.EditableUniaxial)
            {
                paramList.Add(ProcOverrideId.ProcedureAxialStrainPercent);
            }
            else if (otherRamp == OtherRampType.SpindlePairVacuum)
            {
                // Clearing also removes the temperature entry, so this ramp type returns an empty
                // list; ramp types not named here add nothing.
                paramList.Clear();      // purge has no parameters
            }

        }
        #endregion // private helpers        
    }
}
