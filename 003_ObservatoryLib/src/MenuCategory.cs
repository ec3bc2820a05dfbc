/*
 * Topic groups for menu entries. None = 0 is the default value.
 */
namespace ObservatoryLib;

public enum MenuCategory
{
    None,

    Viewing,

    Inspection,

    Axes,

    Histograms,

    Series,

    Images
}
