/*
 * Mouse buttons. Left is declared first, so default(MouseButtons) is Left, not None.
 */
namespace ObservatoryLib;

public enum MouseButtons
{
    Left,

    Middle,

    None,

    Right
}
