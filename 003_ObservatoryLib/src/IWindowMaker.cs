/*
 * Creates windows keyed by an id and creates GL controls. GlObj is an alias for System.Guid here.
 */
using ObservatoryLib.Drawing;

using GlObj = System.Guid;

namespace ObservatoryLib;

public interface IWindowMaker
{
    IObsWindow MakeWindow(GlObj id, Rectangle location, string title);

    IGLControl MakeControl();
}
