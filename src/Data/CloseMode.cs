/*
 * Three close behaviours; NoSave is zero, so a default CloseMode value means NoSave.
 */
namespace CalroVex.CommonComponents.PyThunk.Data
{
    public enum CloseMode
    {
        NoSave = 0,
        Save = 1,
        Prompt = 2,
    }
}
