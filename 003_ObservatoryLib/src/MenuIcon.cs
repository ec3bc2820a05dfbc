/*
 * Identifies the icon a menu entry shows, with None = 0 as the default. Fine variants sit next to
 * their coarse counterparts. The AxisAlign members cover the XY, XZ and YZ planes and a 3d choice.
 * Reordering members changes any stored numeric values.
 */
namespace ObservatoryLib;

public enum MenuIcon
{
    None,

    ResetView,

    Pan,

    PanFine,

    ZoomIn,

    ZoomOut,

    Rotate,

    RotateFine,

    RotateExplorer,

    RotateExplorerFine,

    PanDepth,

    PanDepthFine,

    RotateRight,

    RotateLeft,

    FlipUpDown,

    FlipLeftRight,

    AxesEqual,

    Selection,

    Measurement,

    HistResolution,

    Perspective3d,

    Ortho3d,

    AxisAlignXY,

    AxisAlignXZ,

    AxisAlignYZ,

    AxisAlign3d,

    SaveScreenShot,

    MouseMove,

    ZoomBig,

    ZoomFine
}
