/*
 * Keeps text labels anchored at 3D data points in a synchronized set. AddToPlot wraps the text in
 * a ScreenString, anchors it at (x, y, z) with the alignment split into horizontal and vertical
 * parts, adds it to the set and returns it for later removal.
 */
using ObservatoryLib.Drawing;


namespace ObservatoryLib
{
    public class TextAccessor3d<TX, TY, TZ> : PlotSyncItemSet<ScreenInData3<TX, TY, TZ>> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public TextAccessor3d(IPlotSyncBase sync) : base(sync) { }
        public ScreenInData3<TX, TY, TZ> AddToPlot(string text, TX x, TY y, TZ z, Alignment alignment = Alignment.TopLeft, double fontSize = 14, Color? foreColor = null, Color? backColor = null, Vector2d? pixelOffset = null)
        {
            // A null pixelOffset is passed through to ScreenInData3 unchanged.
            var item = new ScreenInData3<TX, TY, TZ>(new ScreenString(text, fontSize, false, foreColor, backColor), new V3<TX, TY, TZ>(x, y, z), alignment.X(), alignment.Y(), pixelOffset);
            Add(item);
            return item;
        }
    }
}
