/*
 * Which region an area refers to: the whole window, the viz only, or the display volume.
 */
namespace ObservatoryLib;

public enum WindowAreaType
{
    WholeWindow,

    VizOnly,

    DisplayVolume
}
