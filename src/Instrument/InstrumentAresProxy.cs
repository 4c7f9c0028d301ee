using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.Mercury.Instrument;
using CalroVex.CommonComponents.Changeables;
using CalroVex.InstrumentSupport;
using Unity;
using Unity.Resolution;
using MercuryCommonPublicInterfaces;
using CalroVex.CommonComponents.UIComponents.Dialogs.DocumentManager;
using System.Windows.Forms;
using CalroVex.Utils.MainApp;
using CalroVex.CommonComponents.PyThunk.UI;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	public class InstrumentAresProxy : InstrumentRheoProxy {
	

		public InstrumentAresProxy(IInstrument instr) : base(instr) { }
	}
}
