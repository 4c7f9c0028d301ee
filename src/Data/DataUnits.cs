/*
 * Four unit systems for values; Internal is zero, so default(DataUnits) is Internal.
 */
namespace CalroVex.CommonComponents.PyThunk.Data
{
    public enum DataUnits
    {
        Internal = 0,
        Display = 1,
        SI = 2,
        cgs = 3,
    }
}
