/*
 * Mouse actions that can trigger behavior. Down = 0 is the default value, not a neutral one.
 */
namespace ObservatoryLib;

public enum MouseTriggerType
{
    Down,

    Move,

    Up,

    Wheel,

    DoubleClick
}
