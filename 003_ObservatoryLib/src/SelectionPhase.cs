/*
 * Selection progress from None through Selecting to SelectionPending, with None as the default.
 */
namespace ObservatoryLib;

public enum SelectionPhase
{
    None,
    Selecting,
    SelectionPending
}
