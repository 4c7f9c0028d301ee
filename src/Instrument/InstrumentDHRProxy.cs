using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	/// <summary>
	/// As new subclasses are created, give them the same hints for constructor, so they all look the same
	/// </summary>
	/// <param name="instr">this passes along the interface made in the main app.</param>
	public class InstrumentDHRProxy : InstrumentRheoProxy {
		#region object lifetimes
		/// <summary>
		/// Adds nothing to the rheometer wrapper; the DHR models differ only in the type chosen by
		/// GetInstrumentProxy.
		/// </summary>
		public InstrumentDHRProxy(IInstrument instr) : base(instr) {
		}
		#endregion
	}
}
