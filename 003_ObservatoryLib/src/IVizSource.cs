/*
 * Exposes a visualization's screenshot saver, sync object and color range controller.
 */
namespace ObservatoryLib;

public interface IVizSource
{
    IScreenShotSaver Saver { get; }

    IPlotSyncBase Sync { get; }

    ColorController ColorRange { get; }
}
