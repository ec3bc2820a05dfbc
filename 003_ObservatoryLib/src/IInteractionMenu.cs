/*
 * Accepts expander buttons as top-level entries of an interaction menu.
 */
namespace ObservatoryLib
{
    public interface IInteractionMenu
    {
        void AddTopLevelMenu(ExpanderButton item);
    }
}
