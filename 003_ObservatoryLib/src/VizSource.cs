namespace ObservatoryLib
{
/// <summary>
/// Wrapper for visualizer building elements, for code legibility.  There are lots of seemingly one-off configurations out there.
/// </summary>
public class VizSource : IVizSource
{
  /// <summary>
  /// Immutable holder; all three parts are fixed at construction.
  /// </summary>
  public IPlotSyncBase Sync {get; private set;}
  public IScreenShotSaver Saver {get; private set;}
  public ColorController ColorRange {get; private set;}
  public VizSource(IPlotSyncBase sync, ColorController colorRange, IScreenShotSaver saver)
  {
    Sync = sync;
    ColorRange = colorRange;
    Saver = saver;
  }
}
}
