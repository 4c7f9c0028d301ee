/*
 * Opens a named instrument calibration form through the application's form handler, doing the work
 * on the UI thread.
 */
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonCalibrationService;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.InstrumentSupport;
using CalroVex.CommonComponents.PyThunk.UI;
using CalroVex.CommonComponents.Variables;
using MainApp = CalroVex.Utils.MainApp;
using CalroVex.Utils.PyThunk;
using CalroVex.CommonComponents.PyThunk;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	public class CalibrationRheologyProxy : IRheologyCalibrationProxy {
		/// <summary>
		/// Resolved from the application object on every access, so the application must implement
		/// IHasPyThunkInterfaceFactory by the time a calibration runs.
		/// </summary>
		protected CalroVex.Utils.PyThunk.IFormHandler FormHelper => (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.FormHandler;

		public CalibrationRheologyProxy() {
		}

		/// <summary>
		/// Runs the named calibration form of the application's instrument on the UI thread, as
		/// AppProxy.RunCalibrationForm does.
		/// </summary>
		public bool RunInstrumentCalibration(string calibrationName) {
			MainApp.App.InvokeForUI(new System.Action(() => {
				var form = ((MainApp.App as IHasInstrument).Instrument as IInstrControlProxy).command_proxy.GetCalibrationForm(calibrationName);
				FormHelper.RunInstrumentCalibration(form);
			}));
			// The result does not depend on the form's outcome: true is returned once the work is
			// handed to InvokeForUI.
			return true;
		}
	}
}
