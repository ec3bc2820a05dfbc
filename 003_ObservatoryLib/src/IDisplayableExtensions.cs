/*
 * Opens displayable figures in windows. Calls that give no position take the next spot in a
 * cascade held in static fields: each window sits 40 px right of and 40 px below the last one.
 * When x would pass 500, the cascade returns to x = 200 and starts a new row 60 px below the
 * previous row's start. The async variants return once the window's WaitForDisplay task completes.
 */
using System;
using System.Threading.Tasks;
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
    public static class IDisplayableExtensions {
        static int _LastX = 200;
        static int _LastY = 60;
        static int _YStart = 60;
        /// <summary>
        /// From the start values 200/60, calls give (240,100), (280,140) … (480,340). The eighth
        /// call gets x = 520, which is over 500, so it uses (200,120), and the next call gives
        /// (240,160).
        /// </summary>
        private static Rectangle GetNextDisplayRectangle(Drawing.Size? size = null) {
            // A missing size falls back to the 16:9 720p window size.
            if (size == null || !size.HasValue)
                size = FigureResolution.Res_16to9_720p.Resolution().WindowSize();
            int x = _LastX + 40;
            int y = _LastY + 40;
            if (x > 500) {
                x = 200;
                _YStart += 60;
                y = _YStart;
            }
            _LastX = x;
            _LastY = y;
            return new Rectangle(x, y, size.Value.Width, size.Value.Height);
        }
        public static FigureWindow DisplayInArea(this IDisplayable fig, RectangularArea window = null, string title = null) {
            var winSize = window == null ? GetNextDisplayRectangle() : window.ToRectangle();
            return fig.Display(winSize, title);
        }
        public static FigureWindow Display(this IDisplayable fig, Size? size = null, string title = null) {
            Rectangle winSize = GetNextDisplayRectangle(size);
            return fig.Display(winSize, title);
        }


        public static FigureWindow Display(this IDisplayable fig, FigureResolution resolution, Point? position = null, string title = null) {
            var s = resolution.Resolution();
            // With a position, the window goes at that point with the resolution's size. Without
            // one, the Size overload chooses the next cascade spot.
            if (position != null && position.HasValue) {
                Rectangle rect = new Rectangle(position.Value, s);
                return fig.Display(rect, title);
            }
            return fig.Display(s, title);
        }

      
        public static async Task<FigureWindow> DisplayAsync(this IDisplayable fig, Size? size = null, string title = null) {
            var ret = fig.Display(size, title);
            await ret.WaitForDisplay;
            return ret;
        }
        
     
        public static async Task<FigureWindow> DisplayAsync(this IDisplayable fig, FigureResolution resolution, Point? position = null, string title = null) {
            var ret = fig.Display(resolution, position, title);
            await ret.WaitForDisplay;
            return ret;
        }
    }
}
