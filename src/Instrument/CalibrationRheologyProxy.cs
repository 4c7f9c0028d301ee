using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonCalibrationService;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.UIComponents.Dialogs.DocumentManager;
using CalroVex.InstrumentSupport;
using CalroVex.CommonComponents.PyThunk.InstrumentInterfaces;
using CalroVex.CommonComponents.PyThunk.UI;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils.MainApp;
using CalroVex.Utils.PyThunk;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.RPC.Common;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	public class CalibrationRheologyProxy : IRheologyCalibrationProxy {
		protected CalroVex.Utils.PyThunk.IFormHandler FormHelper => (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.FormHandler;

		public CalibrationRheologyProxy() {
		}
	}
}
