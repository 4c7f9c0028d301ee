using System.Runtime.InteropServices;
using System.Threading;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Supporting class to query the run state of the instrument
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E09556D5-28F3-4889-9608-2F914E3B2322")]
    public class RunProxy
    {
        private const string DefaultFileExtension = ".tri";
        private const string procFileExtension = ".tprc";

        /// <summary>
        /// @script Current run state as a number
        /// </summary>
        public int AppRunState
        {
            get { return (int)_runState; }
        }

        /// <summary>
        /// @script Current run state
        /// </summary>
        public RunState RunState
        {
            get { return _runState; }
        }

        /// <summary>
        /// @script Wait for the instrument state to change to idle
        /// This is current implemented as a loop waiting for the run state to silently exits when the instrument's state is in a idle state
        /// </summary>
        public bool WaitForIdle()
        {
            // The wait always sleeps at least once, 2 seconds, even when the state is already
            // idle.
            do
            {
                Thread.Sleep(2000);
            } while (_runState == RunState.Running || _runState == RunState.Executing);
            // This returns false when the wait ends in any state other than Idle, such as Offline
            // or paused.
            return (_runState == RunState.Idle);
        }

        /// <summary>
        /// @script Wait for the run to pause 
        /// Implementated as a loop waiting for the run state to silently exits when the instrument's state is in a  state
        /// </summary>
        public bool WaitForPause()
        {
            // Unlike WaitForIdle, this returns at once when the state is not Running or Executing.
            while (_runState == RunState.Running || _runState == RunState.Executing)
            {
                Thread.Sleep(2000);
            }
            // This compares with Idle, so reaching a paused state returns false.
            return (_runState == RunState.Idle);
        }

        /// <summary>
        /// @script For Future Use. Load a given procedure file
        /// </summary>
        /// <returns>Always False</returns>
        public bool LoadProcedure(string procFileName)
        {
            return false;
        }

        /// <summary>
        /// @script Check for online status of the Instrument Manager
        /// </summary>
        /// <returns>True if instrument is online. False if offline.</returns>
        public bool IsOnline
        {
            get { return _runState != RunState.Offline; }
        }

        /// <summary>
        /// @script For Future Use. Set sample info of an active document
        /// </summary>
        /// <param name="name">Sample Name</param>
        /// <param name="operatorName">Operator Name</param>
        /// <param name="notes">Sample Notes</param>
        /// <returns>Always False</returns>
        public bool SetSampleInformation(string name, string operatorName, string notes)
        {
            return false;
        }

        /// <summary>
        /// @script For Future Use. Close the active document after saving with the specified name
        /// </summary>
        /// <returns>Always an empty string</returns>
        public string SaveAndCloseDocument(string fileName, string path = null)
        {
            return "";
        }

        /// <summary>
        /// The run state of the application's instrument.
        /// </summary>
        private RunState _runState { get { return (CalroVex.Utils.MainApp.App as IHasInstrument).Instrument.RunState; } }
    }
}
