/*
 * Drives a scriptable thermal instrument by handing step insertion, sample pan setup and
 * run-and-pause to the wrapped instrument. Each of these calls acts only when the instrument
 * implements IScriptableInstrument and does nothing otherwise.
 */
using System;
using System.Threading;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	/// <summary>
	/// As new subclasses are created, give them the same hints for constructor, so they all look the same
	/// </summary>
	/// <param name="instr">this passes along the interface made in the main app.</param>
	public class InstrumentDiscoveryProxy : InstrumentThermalProxy {
		#region object lifetimes
		public InstrumentDiscoveryProxy(IInstrument instr) : base(instr) {
		}
		#endregion
		/// <summary>
		/// Direct runs are not supported here; RunAndPauseAtEnd is the run path this proxy
		/// provides.
		/// </summary>
		public override bool RunTest() {
			throw new NotImplementedException("InstrumentDiscoveryProxy.RunTest()");
		}
		public override void InsertStep(string stepName, object parameters) {
			if (_instrument is IScriptableInstrument)
				MainApp.App.InvokeForUI(new Action(() => (_instrument as IScriptableInstrument).InsertStep(stepName, parameters)));
		}
		/// <summary>
		/// Starts the run on the UI thread, then polls every ten seconds until the instrument
		/// reports Paused or its run state is Done. The result is true on every path, including a
		/// non-scriptable instrument, where it returns at once.
		/// </summary>
		public override bool RunAndPauseAtEnd() {
			bool retv = true;

			if (_instrument is IScriptableInstrument) {
				MainApp.App.InvokeForUI(new Action(() => (_instrument as IScriptableInstrument).RunAndPauseAtEnd()));
				while (!(_instrument as IScriptableInstrument).Paused && _instrument.RunState != RunState.Done) {
					Thread.Sleep(TimeSpan.FromSeconds(10));
				}
			}
			return retv;
		}
		public override bool SetSampleInformation(string name, string operatorsName, string notes, string project) {
			return base.SetSampleInformation(name, operatorsName, notes, project);
		}
		public override void SetSamplePanInformation(int sample_number, double sample_size, double sample_mass, int ref_number, double ref_mass) {
			if (_instrument is IScriptableInstrument)
				MainApp.App.InvokeForUI(new Action(() => (_instrument as IScriptableInstrument).SetSamplePanInformation(sample_number, sample_size, sample_mass, ref_number, ref_mass)));
		}
		/// <summary>
		/// Unlike the other scriptable calls, this one is made directly on the calling thread
		/// rather than through InvokeForUI.
		/// </summary>
		public override void ContinueFromPause() {
			if (_instrument is IScriptableInstrument) {
				(_instrument as IScriptableInstrument).ContinueFromPause();
			}
		}
	}
}
