/*
 * Shows an object in a figure window within a given rectangle.
 */
namespace ObservatoryLib
{
    public interface IDisplayable
    {
        FigureWindow Display(Drawing.Rectangle window, string title = null);
    }
}
