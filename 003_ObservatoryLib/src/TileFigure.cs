/*
 * Lays plots out on a grid of xTiles by yTiles cells. Each added Viz is stored by its sync with a
 * Tile giving its cell and span. GetSyncRectangles turns each tile into a fraction of the figure
 * and then into pixels. It also adds a full-size screen overlay that is drawn last and serves as
 * the screenshot target, which is why screenshots go through that overlay's saver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
    public class TileFigure : Figure {
        public readonly int _XTiles;
        public readonly int _YTiles;

        Dictionary<IPlotSyncBase, Tile> _Tiles = new Dictionary<IPlotSyncBase, Tile>();

        /// <summary>
        /// A single plot fills a one-by-one grid.
        /// </summary>
        public TileFigure(Viz single) : this(1, 1) {
            Add(single, 0, 0, 1, 1);
        }
        public TileFigure(int xTiles = 1, int yTiles = 1) : base() {
            _XTiles = xTiles;
            _YTiles = yTiles;

            Screen = new ScreenOnlyViz(null, null);
            Screen.SetClearColor();
            Screen.FrameComplete += OnFrameComplete;
            RegisterChild(Screen);

           
            
            OnLayoutUpdated();
        }

        ScreenOnlyViz Screen;
        public void SaveScreenShot(string filename) {
            Screen.Saver.SaveScreenShot(filename, true);
        }
        public void ObtainScreenShot(Action<Bitmap> onComplete) {
            Screen.Saver.ObtainScreenShot(true, onComplete);
        }

        /// <summary>
        /// Dictionary.Add throws if the plot's sync is already present, so re-adding a plot needs
        /// Remove first.
        /// </summary>
        public void Add(Viz plot, int xTile, int yTile, int width = 1, int height = 1) {
            _Tiles.Add(plot.Sync, new Tile(xTile, yTile, width, height));   
            RegisterChild(plot);
            OnLayoutUpdated();
        }
        public bool Remove(Viz viz) {
            if (_Tiles.ContainsKey(viz.Sync)) {
                _Tiles.Remove(viz.Sync);
                UnregisterChild(viz);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The new plot takes over the old tile's position and span; the call to Add then updates
        /// the layout.
        /// </summary>
        public bool Replace(Viz oldViz, Viz newViz) {
            if (!_Tiles.ContainsKey(oldViz.Sync))
                return false;
            var t = _Tiles[oldViz.Sync];
            Remove(oldViz);
            Add(newViz, t.X, t.Y, t.Width, t.Height);
            return true;
        }

        protected override SyncRectangles GetSyncRectangles(Size size) {
            var rects = new Dictionary<IPlotSyncBase, Rectangle>();
            var order = new List<IPlotSyncBase>();
            foreach (var sync in _Tiles.Keys) {
                if (sync == Screen.Sync)
                    continue;//add this one special, at the end
                rects.Add(sync, PixelRectangle(GetFrameForTile(_Tiles[sync]), size));
                order.Add(sync);
            }
            // Added after the loop so the screen sync always covers the full size, is drawn last
            // over the tiles, and is named as the screenshot target.
            rects.Add(Screen.Sync, new Rectangle(new Point(0,0), size));
            order.Add(Screen.Sync);
            return new Figure.SyncRectangles(rects, order.ToArray(),Screen.Sync);
        }

        static Rectangle PixelRectangle(RectangleF r, Size s) {
            // Tile fractions count Y from the bottom, while pixel rectangles count from the top.
            // With 2 rows, a tile at Y = 0 and height 1 has frame y = 0 and bottom = 0.5, so r.Y =
            // 0.5. In 800x600 that tile starts at pixel y 300, in the lower half.
            r.Y = 1 - r.Bottom;
            return new Rectangle((int)(r.X * s.Width), (int)(r.Y * s.Height), (int)(r.Width * s.Width), (int)(r.Height * s.Height));
        }
        private RectangleF GetFrameForTile(Tile tile) {
            return GetFrameForTile(tile, _XTiles, _YTiles);
        }
        /// <summary>
        /// The counts are converted to double so that, for example, 1/2 gives 0.5 rather than
        /// integer 0; tile X = 1 in a 2-wide grid starts halfway across.
        /// </summary>
        private static RectangleF GetFrameForTile(Tile tile, int XTiles, int YTiles) {
            double xTiles = XTiles;
            double yTiles = YTiles;
            double x = tile.X / xTiles;
            double y = tile.Y / yTiles;
            double w = tile.Width / xTiles;
            double h = tile.Height / yTiles;
            return new RectangleF((float)x, (float)y, (float)w, (float)h);
        }

        private class Tile {
            public int X, Y, Width, Height;
            public Tile(int x, int y, int width, int height) {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }
        }
    }
}
