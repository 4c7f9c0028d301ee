/*
 * Wraps a main-app IInstrument for the script layer and picks the concrete proxy subclass from the
 * instrument type. Most getters check IsValid first, so a null instrument yields false or an empty
 * string. The command, status and calibration proxies are forwarded only when the instrument
 * itself implements IInstrControlProxy, and the limits proxy is read through the command proxy.
 * Sample information goes through helpers fetched from the application's PyThunk interface
 * factory, while loading, running and creating experiments are left to subclasses.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	public abstract class InstrumentBaseProxy : IInstrumentProxy, IInstrControlProxy {
		protected IInstrument _instrument = null;

		/// <summary>
		/// Each listed instrument type maps to one proxy subclass, with several types sharing one;
		/// any type not listed throws NotImplementedException, so a new instrument type needs a
		/// case here before it can be wrapped.
		/// </summary>
		public static IInstrumentProxy GetInstrumentProxy(IInstrument instr) {
			switch (instr.InstrumentType) {
				case InstrumentType.RSA3:
				case InstrumentType.AutoStep:
				case InstrumentType.AutoStepHSLD:
					return new InstrumentAresProxy(instr);
				case InstrumentType.ARG2:
				case InstrumentType.TAEnsemble:
				case InstrumentType.TAEnsembleHSLD:
				case InstrumentType.TAEnsemblePro:
				case InstrumentType.ARG2pr:
				case InstrumentType.ARG2pHTDMA:
				case InstrumentType.TAEnsemblePource:
					return new InstrumentDHRProxy(instr);
				case InstrumentType.DiscoveryFRS:
				case InstrumentType.DiscoveryFRSHTR:
					return new InstrumentDiscoveryProxy(instr);
				case InstrumentType.Mercury:
				case InstrumentType.Tzero_ClickLoad:
				case InstrumentType.Tzero_MotorLoad:
				case InstrumentType.Tzero_ManualLoad:
				case InstrumentType.TMA_Iglonics:
				case InstrumentType.SDT650v1:
				case InstrumentType.MercuryICP:
					return new InstrumentMercuryProxy(instr);

				default:
					throw new NotImplementedException("TriosProxy: unsupported instrument type");
			}
		}

		#region object launch and release
		public InstrumentBaseProxy(IInstrument instr) {
			_instrument = instr;
		}
		public virtual Dictionary<string, string> GetExperimentProperties() {
			return null;
		}
		#endregion

		public bool IsValid {
			get { return _instrument != null; }
		}
		public bool IsOnline {
			get {
				if (!IsValid)
					return false;
				return _instrument.IsOnline;
			}
		}
		public string Name {
			get {
				if (!IsValid)
					return "";
				return _instrument.Name;
			}
		}
		public string SerialNumber {
			get {
				if (!IsValid)
					return "";
				return _instrument.SerialNumber;
			}
		}
		public RunState InstrRunState {
			get { return _instrument.RunState; }
		}
		/// <summary>
		/// Running needs three things in turn: a valid instrument, the instrument's own CanRun, and
		/// an active main-app document that is a results document whose CheckCanRun agrees; any
		/// other kind of active document gives false.
		/// </summary>
		public bool CanRun {
			get {
				if (!IsValid)
					return false;
				if (!_instrument.CanRun)
					return false;
				IDocViewApp app = MainApp.App as IDocViewApp;
				IDoc vdoc = app.ActiveDoc;
				if (!(vdoc is IResultsDoc)) return false;
				return ((vdoc as IResultsDoc) as IResultsDocEx).CheckCanRun();
			}
		}
		public string InstrumentTypeName {
			get {
				if (!IsValid)
					return "";
				return _instrument.InstrumentTypeName;
			}
		}
		public IInstrument Instrument {
			get { return _instrument; }
		}
		/// <summary>
		/// The comparison ignores case under the current culture, so "arg2" matches a type name of
		/// "ARG2".
		/// </summary>
		public bool IsInstrumentType(string instrumentTypeName) {
			return 0 == string.Compare(instrumentTypeName, InstrumentTypeName, StringComparison.CurrentCultureIgnoreCase);
		}
		/// <summary>
		/// Blocks the calling thread, sleeping two seconds before each check, until the run state
		/// is neither Running nor Waiting; it then returns true only when the state is Ready, so
		/// Done or any other end state gives false.
		/// </summary>
		public bool WaitForIdle() {
			do {
				Thread.Sleep(2000);
			} while (InstrRunState == RunState.Running ||
					InstrRunState == RunState.Waiting);
			return InstrRunState == RunState.Ready;
		}
		public void StopTest() {
			if (IsValid)
				_instrument.StopTest(false);
		}
		public IRealTimeParamProxy RealTimeParameters { get; protected set; }

		public virtual bool SetSampleInformation(string sampleName, string operatorsName, string notes, string project) {
			return ProcHelper.SetSampleInformation(sampleName, operatorsName, notes, project);
		}
		public virtual bool QuerySampleInformation() {
			string sampleName = null;
			string operatorName = null;
			string notes = null;
			string project = null;
			bool bUpdate = false;
			// The sample dialog is shown on the UI thread, and the lambda fills the four captured
			// locals through ref; when bUpdate stays false, nothing is sent on.
			MainApp.App.InvokeForUI(new Action(() => {
				bUpdate = FormHelper.QuerySampleName(ref sampleName, ref operatorName, ref notes, ref project);
			}));
			if (!bUpdate)
				return false;

			return SetSampleInformation(sampleName, operatorName, notes, project);
		}

		public virtual void InsertStep(string stepName, object parameters) { }

		#region command_proxy
		/// <summary>
		/// The same forwarding pattern serves status_proxy and calibration_proxy below: each
		/// returns null when the instrument does not implement IInstrControlProxy.
		/// </summary>
		public virtual IInstrRunProxy command_proxy {
			get {
				if (_instrument is IInstrControlProxy)
					return (_instrument as IInstrControlProxy).command_proxy;
				return null;
			}
		}
		#endregion

		#region status_proxy
		public virtual IInstrStatusProxy status_proxy {
			get {
				if (_instrument is IInstrControlProxy)
					return (_instrument as IInstrControlProxy).status_proxy;
				return null;
			}
		}
		#endregion

		#region calibration_proxy
		public virtual ICalibrationProxyBase calibration_proxy {
			get {
				if (_instrument is IInstrControlProxy)
					return (_instrument as IInstrControlProxy).calibration_proxy;
				return null;
			}
		}
		#endregion

		#region limits_proxy
		public IInstrControlLimits limits_proxy {
			get {
				return command_proxy.limits_proxy;
			}
		}
		public IInstrControlLimits Limits {
			get { return limits_proxy; }
		}
		#endregion

		/// <summary>
		/// Both helpers are looked up from the application's PyThunk interface factory on every
		/// access rather than held in a field.
		/// </summary>
		protected IFormHandler FormHelper {
			get { return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.FormHandler; }
		}
		protected IProcedureHelper ProcHelper {
			get { return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.ProcHelper; }
		}

		#region CreateNewExperiment, RunTest, LoadProcedureFile, RunProcedureFile
		public abstract bool RunProcedureFile(string procFileName);
		public abstract bool LoadProcedureFile(string procedureName);
		public abstract bool RunTest();
		public abstract void CreateNewExperiment();
		#endregion
	}
}
