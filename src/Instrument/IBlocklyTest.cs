/*
 * Describes a test wrapper that exposes a read-only ITest and IMercuryProcedure, settable sample
 * name, operator and comments text, and an Add method that takes IMercurySegment values.
 */
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService;

namespace CalroVex.CommonComponents.PyThunk.Instrument
{
    public interface IBlocklyTest
    {
        ITest Test { get; }
        IMercuryProcedure Procedure { get; }
        string SampleName { get; set; }
        string Operator { get; set; }
        string Comments { get; set; }
        void Add(IMercurySegment segment);
    }
}
