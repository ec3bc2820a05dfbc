/*
 * Kinds of input event. None is declared first, so an unset value means no event.
 */
namespace ObservatoryLib;

public enum InputEventType
{
    None,

    MouseClick,

    MouseRightClick,

    MouseDoubleClick,

    MouseMove,

    KeyUp,

    KeyDown,

    KeyPress,

    Wheel,

    Drag,

    Enter,

    Leave
}
