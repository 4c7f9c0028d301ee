/*
 * Gives ARES instruments a rheometer proxy whose behaviour comes wholly from InstrumentRheoProxy;
 * the constructor only forwards the instrument to the base class.
 */
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentSupport;
using Unity;
using Unity.Resolution;
using MercuryCommonPublicInterfaces;
using System.Windows.Forms;
using CalroVex.CommonComponents.PyThunk.UI;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	public class InstrumentAresProxy : InstrumentRheoProxy {
	

		public InstrumentAresProxy(IInstrument instr) : base(instr) { }
	}
}
