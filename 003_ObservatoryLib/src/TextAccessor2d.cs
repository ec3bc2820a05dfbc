/*
 * Keeps text labels anchored at 2D data points in a synchronized set. AddToPlot wraps the text in
 * a ScreenString, anchors it at (x, y) with the alignment split into horizontal and vertical
 * parts, adds it to the set and returns it.
 */
using ObservatoryLib.Drawing;


namespace ObservatoryLib
{
    public class TextAccessor2d<TX, TY> : PlotSyncItemSet<ScreenInData2<TX, TY>> where TX : IReal<TX> where TY : IReal<TY>
    {
        public TextAccessor2d(IPlotSyncBase sync) : base(sync) { }

        public ScreenInData2<TX, TY> AddToPlot(string text, TX x, TY y, Alignment alignment = Alignment.TopLeft, double fontSize = 14, Color? foreColor = null, Color? backColor = null, Vector2d? pixelOffset = null)
        {
            // A null pixelOffset is passed through to ScreenInData2 unchanged.
            var item = new ScreenInData2<TX, TY>(new ScreenString(text, fontSize, false, foreColor, backColor), new V2<TX, TY>(x, y), alignment.X(), alignment.Y(), pixelOffset);
            Add(item);
            return item;
        }
    }
}
