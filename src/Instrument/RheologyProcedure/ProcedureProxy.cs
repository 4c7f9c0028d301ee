using Sample = CalroVex.CommonComponents.ResultsHandler;
using InstrumentGen = CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure
{
    /// <summary>
    /// Proxy implementation for the IProcedureProxy interface. A root of this is added to the PyThunk
	/// plugin environment. The IProcInstrProxy interface provides access to the Mercury control of
	/// the thermal instrument. It serves as the root object for procedure editing and new methods/procedures
	/// are accessed through the methods defined here
    /// </summary>
    public class ProcedureProxy
    {
        #region private data
        private InstrumentGen.Procedure proc;
        private IProcedureProxyFactory instrProxy;

        /// <summary>
        /// JSON keys that must both be present for a step to be built from JSON.
        /// </summary>
        private const string procedureTypeName = "ProcedureType";
        private const string rampTypeName = "RampType";
        #endregion  // private data

        #region constructors
        /// <summary>
        /// Create a proxy around a new, empty procedure
        /// </summary>
        /// <param name="aresProxy"></param>
        public ProcedureProxy(IProcedureProxyFactory aresProxy)
        {
            instrProxy = aresProxy;
            proc = new InstrumentGen.Procedure();
        }

        /// <summary>
        /// Create a proxy around an existing procedure
        /// </summary>
        /// <param name="aresProxy"></param>
        /// <param name="p"></param>
        public ProcedureProxy(IProcedureProxyFactory aresProxy, InstrumentGen.Procedure p)
        {
            instrProxy = aresProxy;
            proc = p;
        }

        /// <summary>
        /// Create a proxy around an existing procedure without a step factory
        /// </summary>
        /// <param name="p"></param>
        public ProcedureProxy(InstrumentGen.Procedure p)
        {
            proc = p;
        }
        #endregion // constructors

        #region IProcedureProxy

        /// <summary>
        /// The constructors do not check for null, so a proxy made around a null procedure reports
        /// false here.
        /// </summary>
        public bool IsValid => proc != null;

        public string NameStr { get; set; }

        public int step_count
        {
            get { return (IsValid) ? proc.StepCount : 0;  }
        }

        public string Summary
        {
            get { return (IsValid)? proc.Summary : string.Empty; }
        }

        public string Operator { get; set;  }

        public string Notes { get; set; }

        public System.Guid Id
        {
            get { return (IsValid) ? proc.Id : Guid.Empty;  }
        }


        public ProcStep get_step(int index)
        {
            // An out of range index returns an empty ProcStep, whose IsValid is false, instead of
            // throwing.
            if (IsValid && index < step_count && index >= 0)
            {
                return new ProcStep(proc.GetStep(index));
            }
            return new ProcStep();
        }

        /// <summary>
        /// Create a new procedure step with default values, append it to the end
        /// of this procedure and return it
        /// </summary>
        /// <returns></returns>
        public ProcStep add_step(ResultsHandler.InstrumentGeneral.ProcedureType procType, int iRampType)
        {
            // Needs the step factory; a proxy built without one throws here.
            Procedure newStep = instrProxy.GetProcedureStep(procType, iRampType);
            proc.AddStep(newStep);
            return new ProcStep(newStep);
        }

        /// <summary>
        /// Gets the default procedure step corresponding to the input step type. 
        /// </summary>
        /// <param name="stepType"></param>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public ProcStep add_step(RheologyStepType stepType, string jsonStr = null)
        {
            ResultsHandler.InstrumentGeneral.ProcedureType procType = ResultsHandler.InstrumentGeneral.ProcedureType.None;
            int rampType = 0;
            // A non-empty JSON string takes precedence and stepType is then ignored.
            if (jsonStr != null && jsonStr.Length > 0)
            {
                return add_step(jsonStr);
            }
            if (procStepCrossRef.ToProcRampType(stepType, out procType, out rampType))
            {
                return add_step(procType, rampType);
            }
            // An unmapped step type still appends a step, built from ProcedureType.None with ramp
            // 0.
            return add_step(ResultsHandler.InstrumentGeneral.ProcedureType.None, 0);
        }

        /// <summary>
        /// add a procedure step from a JSON object string
        /// </summary>
        /// <param name="jsonStr"></param>
        public ProcStep add_step(string jsonStr)
        {
            Dictionary<string, object> parameterDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonStr);
            // get the proc type and ramp type. Is any input as default
            ResultsHandler.InstrumentGeneral.ProcedureType procType = ResultsHandler.InstrumentGeneral.ProcedureType.None;
            int rampType = 0;
            // Both type keys are needed; without them a default None step is appended instead, and
            // the other JSON values are dropped.
            if (getProcTypeRampType(parameterDictionary, out procType, out rampType))
            {
                // get a default procedure step based on this
                ProcStep procStep = new ProcStep(instrProxy.GetProcedureStep(procType, rampType));
                // update the values
                procStep.UpdateParameters(parameterDictionary);
                // and add it to the tail of the procedure
                add_step(procStep);
                // for debuggimg
                var x = proc.GetStep(0);
                return procStep;
            }
            // default if its broken
            return add_step(ResultsHandler.InstrumentGeneral.ProcedureType.None, 0);
        }

        /// <summary>
        /// append the filled in procedure step to the end of this procedure
        /// </summary>
        /// <param name="procStep"></param>
        public void add_step(ProcStep procStep)
        {
            proc.AddStep(procStep.ProcedureStep);
        }


        /// <summary>
        /// Get the child procedure that this object is associated with for internal use only
        /// </summary>
        /// <returns></returns>
        public InstrumentGen.Procedure getProcedure()
        {
            return proc;
        }

        /// <summary>
        /// Get the procType and rampType of a procedure step from the JSON parameter dictionary
        /// </summary>
        /// <param name="parameterDictionary"></param>
        /// <param name="procType"></param>
        /// <param name="rampType"></param>
        /// <returns></returns>
        private bool getProcTypeRampType(Dictionary<string, object> parameterDictionary, out ResultsHandler.InstrumentGeneral.ProcedureType procType, out int rampType)
        {
            // defaults first
            procType = ResultsHandler.InstrumentGeneral.ProcedureType.None;
            rampType = 0;
            if (parameterDictionary.ContainsKey(procedureTypeName) && parameterDictionary.ContainsKey(rampTypeName))
            {
                // Going through double accepts JSON numbers written as 2 or 2.0; the cast
                // truncates, so 2.9 becomes 2.
                rampType = (int)Convert.ToDouble(parameterDictionary[rampTypeName]);
                procType = (ResultsHandler.InstrumentGeneral.ProcedureType)((int)Convert.ToDouble(parameterDictionary[procedureTypeName]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update the given procedure step from the given parameter dictionary
        /// </summary>
        /// <param name="parameterDictionary"></param>
        /// <param name="procStep"></param>
        private void updateProcedureFromParameterDict(Dictionary<string, object> parameterDictionary, ProcStep procStep)
        {
            return;
        }
        #endregion // IProcedureProxy
    }
}
