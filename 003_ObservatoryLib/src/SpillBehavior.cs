/*
 * Choice between letting content spill over or shifting it to fit. Spill is the default.
 */
namespace ObservatoryLib;

public enum SpillBehavior
{
    Spill,

    ShiftToFit
}
