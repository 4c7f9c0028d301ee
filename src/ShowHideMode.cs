/*
 * Five hide choices: selected or unselected items, optionally across all variables, plus
 * UnHideAll; zero is HideSelected.
 */
namespace CalroVex.CommonComponents.PyThunk
{
    public enum ShowHideMode
    {
        HideSelected = 0,
        HideAllVarSelected = 1,
        HideUnSelected = 2,
        HideAllVarUnSelected = 3,
        UnHideAll = 4,
    }

}
