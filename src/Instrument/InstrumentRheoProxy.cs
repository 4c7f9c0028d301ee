/*
 * Shared base for rheometer proxies. Procedures are loaded, edited, saved and run through the
 * procedure helper against the active experiment document, and geometries are chosen through the
 * instrument's geometry manager. Scripts build procedures with ProcedureProxy, which calls back
 * into this class as its factory for blank procedures and for steps made by the instrument's own
 * factory. Failures are reported through PyNotify with an id naming the kind of error.
 */
using System;
using System.Globalization;
using System.IO;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;
using CalroVex.Utils.PyThunk;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	public abstract class InstrumentRheoProxy : InstrumentBaseProxy, IRheoInstrProxy, IProcedureProxyFactory {
		protected IProcedureFactory procFactory;
		const int GeometrySelectAutoPilot = 0x1000;

		#region object lifetimes
		/// <summary>
		/// The real-time parameter proxy is wired to the instrument's own parameters only when the
		/// instrument is online and has a procedure factory; otherwise it is left empty.
		/// </summary>
		public InstrumentRheoProxy(IInstrument instr) : base(instr) {
			procFactory = (_instrument as IHasProcedureFactory).ProcedureFactory;

			if (_instrument.IsOnline && _instrument is IHasProcedureFactory) {
				RealTimeParameters = new RealTimeParamProxy((_instrument as IHasProcedureFactory).RealTimeParameters);
				return;
			}
			RealTimeParameters = new RealTimeParamProxy();
		}
		#endregion
		#region procedure methods
		public override bool RunProcedureFile(string procFileName) {
			bool retv = LoadProcedureFile(procFileName);
			if (retv)
				retv = RunTest();
			return retv;
		}
		/// <summary>
		/// A file that fails to load posts InvalidProcedure, while a file that loads but cannot be
		/// made active returns false without posting.
		/// </summary>
		public override bool LoadProcedureFile(string procFileName) {
			if (ProcHelper.LoadProcedureFile(procFileName))
				return ProcHelper.MakeExperimentActive();

			PyNotify.PostErrorAbort(PyNotifyId.InvalidProcedure, null);
			return false;
		}
		/// <summary>
		/// Changes one parameter of one step in the active procedure, and the index must lie in
		/// 0..step_count-1, else InvalidParam is posted. Floats and doubles are converted from
		/// display units by parameter name, and ints go in unchanged. Strings are parsed with the
		/// invariant culture, so "1,250.5" becomes 1250.5, without unit conversion. Any other type,
		/// or a rejected value, posts InvalidZone.
		/// </summary>
		public bool ModifyActiveProcedureStep(int stepIndex, string paramName, object paramValue) {
			PyNotify.AbortIfNull(paramValue);

			bool retv = false;
			if (ProcHelper.MakeExperimentActive()) {
				var dset = new ProcedureProxy((Procedure)ProcHelper.GetActiveDocProcedure());
				if (dset != null && dset.step_count > stepIndex && stepIndex >= 0) {
					var pstep = dset.get_step(stepIndex);
					string sparamName = pstep.ToScalarName(paramName);
					if (paramValue.GetType() == typeof(float) || paramValue.GetType() == typeof(double)) {
						double value = DataUtils.ConvertFromDisplay(paramName, Convert.ToDouble(paramValue));
						retv = pstep.SetValue(sparamName, value);
						paramValue = value;
					} else if (paramValue.GetType() == typeof(int))
						retv = pstep.SetValue(sparamName, (int)paramValue);
					else if (paramValue.GetType() == typeof(string)) {
						double value;
						if (double.TryParse((string)paramValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
							retv = pstep.SetValue(sparamName, value);
					}
					// The message numbers steps from one, so stepIndex 0 is reported as step 1,
					// and for float or double input it shows the converted value.
					if(!retv)
						PyNotify.PostErrorAbort(PyNotifyId.InvalidZone, null);
					else
						PyNotify.NotifyInfo(PyNotifyId.ParamUpdate, $"Parameter override step {stepIndex+1}: {paramName} = {paramValue}");
				} else {
					PyNotify.PostErrorAbort(PyNotifyId.InvalidParam, null);
					return false;
				}
			} else {
				PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc, null);
			}
			return retv;
		}
		public bool ModifyProcedureStep(string stepName, string paramName, double paramValue) {
			return true;
		}

		/// <summary>
		/// Focuses the experiment before running the active document; an invalid proxy or a failed
		/// start both post StartFailed.
		/// </summary>
		public override bool RunTest() {
			bool retv = false;
			if (IsValid) {
				ProcHelper.SetFocusToExperiment();
				retv = ProcHelper.RunActiveDocument();
			}

			if (!retv)
				PyNotify.PostErrorAbort(PyNotifyId.StartFailed, null);
			return retv;
		}

		public ProcedureProxy CreateTest() {
			return new ProcedureProxy(this);
		}
		/// <summary>
		/// Copies the procedure stored with a valid data set's results and falls back to a blank
		/// procedure when there is none.
		/// </summary>
		public ProcedureProxy CloneExperiment(DataSet ds) {
			if (ds.IsValid && (ds.Results as IHasProcedure).Procedure != null)
				return new ProcedureProxy(this, (ds.Results as IHasProcedure).Procedure);
			else
				return new ProcedureProxy(this);
		}
		/// <summary>
		/// The procedure is written to a fresh temp file and loaded back, which makes it the active
		/// experiment, before sample name, operator and notes are applied and the run starts. A
		/// failed save or load returns false before sample information is touched.
		/// </summary>
		public virtual bool RunProcedure(ProcedureProxy procProxy) {
			string proc_tempfile = System.IO.Path.GetTempFileName();
			ProcHelper.SetFocusToExperiment();
			if (SaveProcedureFile(procProxy, proc_tempfile) &&
				LoadProcedureFile(proc_tempfile)){
				ProcHelper.SetSampleInformation(procProxy.NameStr, procProxy.Operator, procProxy.Notes, null);
				return ProcHelper.RunProcedure(procProxy.getProcedure());
			}
			return false;
		}
		public virtual bool SaveProcedureFile(ProcedureProxy procProxy, string procFileName) {
			return ProcHelper.SaveProcedure(procProxy.getProcedure(), procFileName);
		}
		public virtual bool EditProcedure(ProcedureProxy procProxy) {
			return ProcHelper.EditProcedure(procProxy.getProcedure());
		}
		public virtual bool EditProcedureStep(ProcStep procProxy) {
			return ProcHelper.EditProcedureStep(procProxy.ProcedureStep);
		}
		public override void CreateNewExperiment() {
			ProcHelper.CreateNewExperiment();
		}
		#endregion

		#region geometries

		public GeometryProxy ActiveGeometry {
			get {
				if (_instrument is IInstrumentGeometry)
					return new GeometryProxy(
						(_instrument as IInstrumentGeometry).GeometryManager.SelectedGeometryDoc.Geometry);
				return new GeometryProxy();
			}
		}
		/// <summary>
		/// A missing file, or one with no geometry document, posts InvalidGeometry with the file
		/// name as hint and returns an empty proxy. Otherwise the document is selected on the UI
		/// thread with the autopilot flag.
		/// </summary>
		public GeometryProxy SetActiveGeometry(string geomFileName) {
			IGeometryManager geomMgr = (_instrument as IInstrumentGeometry).GeometryManager;
			IGeometryDoc geomDoc = File.Exists(geomFileName) ? getGeomDoc(geomFileName) : null;
			if (geomDoc != null) {
				MainApp.App.InvokeForUI(new Action(() => {
					geomMgr.SelectGeometryDoc(geomDoc, GeometrySelectAutoPilot);
				}));
				return new GeometryProxy(geomDoc.Geometry);			//	PyThunk for already existing geometry
			}

			PyNotify.PostErrorAbortHint(PyNotifyId.InvalidGeometry, geomFileName);
			return new GeometryProxy();
		}
		public void SelectActiveGeometry() {
			var appx = new AppProxy();
			FileProxy.ActionRequired();
			appx.DoCommand("ActivateGeometryFromList", null);
			FileProxy.ActionDone();
		}
		#endregion
		/// parameter files
		public virtual bool SaveInstrumentSettings(string fileName) {
			return true;
		}
		public virtual bool LoadInstrumentSettings(string fileName) {
			return true;
		}

		#region callbacks for Procedure
		//implementation of IProcedureFactory
		public Procedure GetProcedureStep(ProcedureType procType, int iRampType) {
			return procFactory.CreateProcedure(_instrument.InstrumentType, procType, iRampType, true);
		}
		public Procedure GetProcedure() {
			return new Procedure();
		}
		#endregion

		public ProcedureProxy get_procedure() {
			return new ProcedureProxy(this, GetProcedure());
		}
		/// <summary>
		/// procStepCrossRef turns the script step type into a procedure type and ramp type, which
		/// the instrument's factory then builds into a step.
		/// </summary>
		public ProcStep get_procedure_step(RheologyStepType stepType) {
			ProcedureType pType = ProcedureType.TemperatureRamp;
			int rType = 0;
			procStepCrossRef.ToProcRampType(stepType, out pType, out rType);
			return new ProcStep(GetProcedureStep(pType, rType));
		}

		/// <summary>
		/// Full paths are compared case-insensitively, so a relative name matches an already loaded
		/// document's absolute path. Only when no loaded geometry matches is the file loaded as an
		/// external geometry.
		/// </summary>
		IGeometryDoc getGeomDoc(string geomFileName) {
			var geomFullpath = Path.GetFullPath(geomFileName);
			IGeometryManager geomMgr = (_instrument as IInstrumentGeometry).GeometryManager;
			IGeometryDoc theDoc = null;
			IGeometryDoc[] geomDocs = geomMgr.GetGeometries();
			foreach (var doc in geomDocs) {
				var docFullpath = Path.GetFullPath(doc.FileName);
				if(0 == string.Compare(geomFullpath, docFullpath, StringComparison.OrdinalIgnoreCase)) {
					theDoc = doc;
					break;
				}
			}
			if (theDoc == null)
				theDoc = geomMgr.LoadExternalGeometry(geomFileName);
			return theDoc;
		}

		protected static IAppHelper AppHelper {
			get { return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.AppHelper; }
		}
	}
}
