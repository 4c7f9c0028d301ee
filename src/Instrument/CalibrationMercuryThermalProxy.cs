using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Unity.Lifetime;
using CommonServiceLocator;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.Utils.PyThunk;
using Unity.Resolution;
using MercuryCommonPublicInterfaces;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.InstrumentSupport;
using System.Windows;


namespace CalroVex.CommonComponents.PyThunk.Instrument {

	/// <summary>
	/// Mercury thermal calibration proxy handed out by CalibrationBaseProxy. Its arguments arrive
	/// as untyped object arrays, so each method casts them before calling the calibration service.
	/// </summary>
	internal class CalibrationMercuryThermalProxy : IThermalCalibrationProxy {
		ICalibrationService _calibrationService;
		IMercuryInstrument _mercuryInstrument;

		public CalibrationMercuryThermalProxy(IInstrument iinstrument) {
			// use CSL here because this object isnt created in the firstplace for us.
			IUnityContainer iUnityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();
			_calibrationService = iUnityContainer.Resolve<ICalibrationService>();
			_mercuryInstrument = iUnityContainer.Resolve<IMercuryInstrument>();
		}

		// test MercuryCalService using this proxy,
		public void doit() {
			_calibrationService.QueueAll.Execute(new object());
		}

		/// <summary>
		/// this is how we can see if we need to calibrate or not
		/// </summary>
		/// <param name="calibrationType"></param>
		/// <returns></returns>
		public DateTime GetCalibrationLastApplied(CalibrationTypes calibrationType) {

			try {
				var iS =(_mercuryInstrument.Cortex as IMercuryNode).GetCalibration(calibrationType) as ISupportTimeApplied;
				return iS.TimeApplied;
			}
			catch (Exception) {
				// No node or no applied time: the calibration reads as never applied.
				return DateTime.MinValue;
			}
			
		}

		/// THE SELECT CALIBRAION; let user pick the calibrations
		/// 
		/// input is object[] these are ints;
		///
		public List<ITest> SelectCalibrationTypes(object o) {
			object[] searchIn = o as object[];

			List<CalibrationTypes> calTypes = new List<CalibrationTypes>();

			foreach (object t in searchIn) {
				// Each element must be a boxed int: unboxing anything else, even a long or a
				// CalibrationTypes, throws InvalidCastException.
				calTypes.Add((CalibrationTypes)(int)t);
			}
			return _calibrationService.SelectCalibrationTypes(calTypes.ToArray());
		}

		/// Queue the Calibrations. this is the method for queueing cals
		///
		public void QueueCalibrations(object o) {
			List<ITest> calsss = new List<ITest>();
			foreach (object item in o as object[]) {
				// Every element is expected to be an ITest; "as" turns any other object into a
				// null entry in the queue rather than failing here.
				calsss.Add(item as ITest);
			}
			_calibrationService.QueueCalibrations(calsss);
		}
	}
}
