using Application = CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    /// <summary>
	/// Proxy implementation for the IThermalInstrProxy interface. A root of this is added to the PyThunk
	/// plugin environment. The IThermalInstrProxy interface provides access to the Mercury control of
	/// the thermal instrument
	/// </summary>
	public abstract class InstrumentThermalProxy : InstrumentBaseProxy, IThermalInstrProxy        
    {
        public InstrumentThermalProxy(ResultsHandler.InstrumentGeneral.IInstrument instr) : base(instr)
        {
        }

        public override bool RunProcedureFile(string procFileName)
        {
            // The load goes through the application's PyThunk procedure helper, not through the
            // wrapped instrument, so it applies to whatever procedure that helper holds.
            bool bOK = (Application.MainApp.App as Application.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.ProcHelper.LoadProcedureFile(procFileName);
            // RunTest is only attempted after a successful load; a failed load returns false
            // without starting anything.
            if (bOK)
            {
                bOK = RunTest();
            }
            return bOK;
        }

        public override bool LoadProcedureFile(string procFileName)
        {
            return (Application.MainApp.App as Application.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.ProcHelper.LoadProcedureFile(procFileName);
        }

        public override void CreateNewExperiment()
        {
            // Instruments that are not IScriptableInstrument are skipped silently, so the call
            // does nothing and reports nothing.
            if (_instrument is Application.IScriptableInstrument sinstr)
            {
                // NewExperiment is marshalled onto the UI thread, because scripts run off it and
                // the experiment state is owned by the Windows Forms side.
                Application.MainApp.App.InvokeForUI(new System.Action(() => sinstr.NewExperiment()));
            }
        }

        /// <summary>
        /// Create a new Blockly test. This will be unintialized and will have to be populated
        /// with new procedure methods
        /// </summary>
        /// <returns></returns>
        public virtual IBlocklyTest CreateTest()
        {
            // The base returns null; callers must check for null unless a derived instrument
            // overrides this.
            return null;
        }

        /// <summary>
        /// Create a new procedure method. This will be a default or generic method that will need to 
        /// be moidified with new parameter values before inserted into a test
        /// </summary>
        /// <returns></returns>
        public virtual InstrumentSupport.IMercuryProcedure CreateMethod()
        {
            // Also null in the base; a derived class must supply the default method.
            return null;
        }

        /// <summary>
        /// Add a standard Blockly-free test to the instrument testing queue
        /// </summary>
        /// <param name="test">test to be inserted</param>
        /// <param name="queue">queue to test in</param>
        public virtual void AddTestToQueue(CalroVex.MercuryCommonTestService.ITest test,
               InstrumentSupport.MercuryTestStatus queue)
        {

        }

        /// <summary>
        /// Add a Blockly test to the instrument testing queue
        /// </summary>
        /// <param name="test">test to be inserted</param>
        /// <param name="queue">queue to test in</param>
        public virtual void AddTestToQueue(IBlocklyTest test,
                InstrumentSupport.MercuryTestStatus queue)
        {

        }

        /// <summary>
        /// Add a procedure method to a Blockly test. This procedure method will be appended to the end of the test list
        /// </summary>
        /// <param name="test">Blockly test to get the new method</param>
        /// <param name="procedure">new method to be added to the end of the test</param>
        public virtual void AddMethodToTest(CalroVex.MercuryCommonTestService.ITest test,
                              InstrumentSupport.IMercuryProcedure procedure)
        {

        }

        /// <summary>
        /// This and the two pause and pan members throw in the base, so a script calling them on an
        /// instrument that does not override them gets a NotImplementedException.
        /// </summary>
        public virtual bool RunAndPauseAtEnd()
        {
            throw new System.NotImplementedException("InstrumentThermalProxy.RunAndPauseAtEnd");
        }

        public virtual void SetSamplePanInformation(int sample_number, double sample_size, double sample_mass, int ref_number, double ref_mass)
        {
            throw new System.NotImplementedException("InstrumentThermalProxy.SetSamplePanInformation");
        }

        /// <summary>
        /// Continue running a test if it was started via the RunAndPauseAtEnd() method above
        /// </summary>
        public virtual void ContinueFromPause()
        {
            throw new System.NotImplementedException("InstrumentThermalProxy.ContinueFromPause");
        }

    }
}
