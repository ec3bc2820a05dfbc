/*
 * Shows a Figure in a window at a given rectangle, with an optional title, and returns the
 * FigureWindow. It raises events when it starts displaying and when it is disposing.
 */
using ObservatoryLib.Drawing;

using System;

namespace ObservatoryLib;

public interface IWindowDisplayer
{
    FigureWindow Display(Figure figure, Rectangle location, string title=null);

    event Action<IWindowDisplayer> Disposing;

    event Action NowDisplaying;
}
