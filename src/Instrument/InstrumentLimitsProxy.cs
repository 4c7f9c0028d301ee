using System;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	class InstrumentLimitsProxy {
		public ILimitsPool Limits {
			get; protected set;
		}

		/// <summary>
		/// The pool is taken once here; Limits is not refreshed from the instrument later.
		/// </summary>
		public InstrumentLimitsProxy(IInstrument instr) {
			if (instr is IInstrumentDataSupport) {
				// if an instrument defiend type implements IInstrumentDataSupport,
				// then static cast it as such and use the Limits getter; otherwise
				// its instrument devlopers fault, we just report limits never ever broken.
				this.Limits = (instr as IInstrumentDataSupport).Limits;
			}
			else {
				this.Limits = new LimitsPool();
			}
		}

		#region D Private_Internal_Methods

		public bool HasLimit(Guid id) {
			return Limits.HasLimit(id);
		}

		public double GetMaxValue(Guid id) {
			double max = double.NaN;
			Limits.GetLimit(id, LimitCheck.Maximum, out max);
			return max;
		}

		public double GetMinValue(Guid id) {
			double min = double.NaN;
			Limits.GetLimit(id, LimitCheck.Minimum, out min);
			return min;
		}

		public bool InRange(double x, Guid id) {
			// Limits are exclusive: a value equal to the maximum or minimum is out of range. An id
			// with no limit accepts every value.
			return !HasLimit(id) || (GetMaxValue(id) > x && GetMinValue(id) < x);
		}

		#endregion D Private_Internal_Methods
	}
}
