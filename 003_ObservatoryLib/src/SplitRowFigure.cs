using System.Linq;
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Two plots in a row that share one edge button; dragging it moves the shared edge.
    /// </summary>
    public class SplitRowFigure : Figure
    {
        ScreenOnlyViz Screen = new ScreenOnlyViz();

        OrderedDictionary<IPlotSyncBase, Rectangle> _Rectangles;
        Dictionary<IPlotSyncBase, Rectangle> _DragInitRects = new Dictionary<IPlotSyncBase, Rectangle>();
        Vector2d _DragInit;
        Size _LastSize;

        public SplitRowFigure(params IPlotSyncBase[] syncs) : base(syncs)
        {
            var b = new ScreenButton("my button on the edge!!!", 16);
            Screen.Stage.PlaceChildFractional(b, new Vector2d(0.5, 0.5), null, AlignmentType.Center, AlignmentType.Low, 10);
            b.Click += _ => OConsole.WriteLine("BUTTON CLICKED!");
            b.Actions.Drag += DraggingButton;
            // The layer is drawn over the plots, so it must not clear them.
            Screen.SetClearColor(null);
            _Syncs.Add(Screen.Sync);
        }

        /// <summary>
        /// The plots start side by side in equal widths, laid out anew while the last size could not
        /// give each a pixel (a control starts at 1 x 1); after a resize each keeps its share of
        /// the width. The screen layer with the edge button covers the whole figure, is drawn last
        /// and is the screenshot source.
        /// </summary>
        protected override SyncRectangles GetSyncRectangles(Size size)
        {
            var plots = _Syncs.Where(i => i != Screen.Sync).ToArray();
            if (_Rectangles == null || _Rectangles.Count != plots.Length || _LastSize.Width < plots.Length)
            {
                _Rectangles = new OrderedDictionary<IPlotSyncBase, Rectangle>();
                for (int i = 0; i < plots.Length; i++)
                    _Rectangles.Add(plots[i], new Rectangle(size.Width * i / plots.Length, 0, size.Width / plots.Length, size.Height));
            }
            else if (_LastSize.Width > 0 && (size.Width != _LastSize.Width || size.Height != _LastSize.Height))
            {
                double f = (double)size.Width / _LastSize.Width;
                foreach (var p in plots)
                {
                    var r = _Rectangles[p];
                    _Rectangles[p] = new Rectangle((int)(r.X * f), 0, (int)(r.Width * f), size.Height);
                }
            }
            _LastSize = size;

            var rects = _Rectangles.AnyOrder();
            rects[Screen.Sync] = new Rectangle(new Point(0, 0), size);
            return new SyncRectangles(rects, plots.Concat(new[] { Screen.Sync }).ToArray(), Screen.Sync);
        }

        void DraggingButton(MouseDragEventArgs m)
        {
            // On a drag start the pointer and all rectangles are saved; every move then applies
            // the total delta to these saved copies, so rounding does not build up.
            if (m.IsResetting)
            {
                _DragInit = new Vector2d(m.X, m.Y);
                _DragInitRects = _Rectangles.ToDictionary(i => i.Key, i => i.Value);
            }
            var tl = _Syncs[0];
            var tr = _Syncs[1];
            var tli = _DragInitRects[tl];
            // Left plot widens by the delta and the right one moves and narrows by the same
            // amount, keeping their combined width; e.g. delta 30 turns widths 400/400 into
            // 430/370.
            _Rectangles[tl] = new Rectangle(tli.X, tli.Y, (int)(tli.Width + m.DragDelta.X), tli.Height);
            var tri = _DragInitRects[tr];
            _Rectangles[tr] = new Rectangle((int)(tri.X + m.DragDelta.X), tri.Y, (int)(tri.Width - m.DragDelta.X), tri.Height);
            OnLayoutUpdated();
        }
    }
}
