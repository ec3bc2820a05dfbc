/*
 * A drawing container made of numbered layers. Each layer is a SingleLayerScreenDrawing added as a
 * screen child. Calls that add or update items go to the active layer, while removal, clearing,
 * commits and line width apply to every layer. Layers are created on first use by SetActiveLayer
 * and receive the syncable name and any stretchy stencil. ToGl gives the layers a mapping from
 * drawing points to GL vertices, offset by location and scaled by the allocated size in stretchy
 * mode. Layout places each layer at baseLayer plus its key, and content size is the per-axis
 * maximum over the layers.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
	/// <summary>
	/// Unlike other plot items, this one has a concept of being in a 'layer' -- which
	/// corresponds to a plot_engine layer. This class is more like a parent than a child, it
	/// has multiple instances of SingleLayerScreen actually plotting stuff.
	/// </summary>
	public class ScreenDrawing : ScreenBase, IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>>, IColorSyncable
	{
		/// <summary>
		/// Keyed by layer number; the key is added to baseLayer when each layer is laid out.
		/// </summary>
		private Dictionary<int, SingleLayerScreenDrawing> _Layers = new Dictionary<int, SingleLayerScreenDrawing>();

		public int ActiveLayer { get; private set; }

		private double _PointSize;

		private double _LineWidth;

        /// <summary>
        /// Stencil.None marks "not set"; only a stencil other than None is copied onto layers
        /// created later.
        /// </summary>
        private Stencil StretchyStencil = Stencil.None;

        private bool IsStretchy;

        private Vector2d _MinSize;

        private readonly Name _DefaultName;

        public ScreenDrawing(double pointSize = 8, double lineWidth = 2, Name defaultName = null,
            bool useAutoName = false)
            : base("dynamicscreenlayers")
		{
			_PointSize = pointSize;
			_LineWidth = lineWidth;
			ActiveLayer = 1;

			// Name precedence: the explicit default name, then an automatic pick name if
			// requested, then the shared unnamed name.
			if (defaultName != null) { _DefaultName = defaultName; }
			else if (useAutoName) { _DefaultName = Actions.PickNames.Auto().Name; }
			else { _DefaultName = PickId.UnNamedName; }

			// Layer 1 exists from construction, so proxy calls on the initial active layer always
			// find an entry.
			_Layers.Add(ActiveLayer, new SingleLayerScreenDrawing(pointSize, lineWidth, ToGl));
			AddScreenChild(_Layers[ActiveLayer], -1, ActiveLayer);
		}

		/// <summary>
		/// Setting to a new layer lets us jump back and forth between the two layers. The base class will
		/// do the actual syncing of the plot.
		/// </summary>
		public void SetActiveLayer(int layer)
		{
			//It is intended that the user will see the new layer instantaneously, because plotter
			//lets us specify where the components go -- so every layer will be in sync with the plot_engine
			//as far as layers.
			DoAtSync(() =>
			{
				ActiveLayer = layer;
				// A layer is created only when its key is absent; switching back to an existing
				// layer keeps its content.
				if (!_Layers.ContainsKey(layer))
				{
					var lyr = new SingleLayerScreenDrawing(_PointSize, _LineWidth, ToGl);
					// A new layer takes the container's syncable name when one is set.
					if (SyncableName != null) { lyr.SyncableName = SyncableName; }
					_Layers.Add(layer, lyr);
					AddScreenChild(_Layers[layer], -1, layer);
                    // A layer created after SetStretchyStencil gets that stencil here.
                    if (!StretchyStencil.Equals(Stencil.None))
                    {
                        lyr.SetStretchyStencil(StretchyStencil);
                    }
                }
			});
		}

        public void SetIsStretchy(bool isStretchy)
        {
            DoAtSync(() =>
            {
                IsStretchy = isStretchy;
                foreach (var layer in _Layers.Values) { layer.IsStretchy = isStretchy; }
                OnContentSizeUpdated();
            });
        }

        public void SetStretchyStencil(Stencil s)
        {
            DoAtSync(() =>
            {
                StretchyStencil = s;
                foreach (var layer in _Layers.Values) { layer.SetStretchyStencil(s); }
            });
        }

        public void SetMinSize(Vector2d size)
        {
            DoAtSync(() =>
            {
                _MinSize = size;
                foreach (var layer in _Layers.Values) { layer.MinSize = size; }
                OnContentSizeUpdated();
            });
        }

        /// <summary>
        /// Returns a mapping that captures this layout's location, allocated size and current color
        /// conversion. Stretchy example: point (0.5, 0.25), allocated (200, 100), location (10, 10)
        /// gives (110, 35).
        /// </summary>
        public Func<Point2<Real, Real>, Vertex2> ToGl(Vector2d location, Vector2d allocated)
        {
            if (_Layers.Count == 0)
            {
                return p => new Vertex2(0, 0, 0);
            }
            var conv = _Sync.ColorConversion;
            if (!IsStretchy)
            {
                return p => new Vertex2(location + p.Point.Point, p.Color.GetColor(conv));
            }
            else
            {
                return p =>
                {
                    var pt = new Vector2d(p.Point.Point.X * allocated.X, p.Point.Point.Y * allocated.Y);
                    return new Vertex2(location + pt, p.Color.GetColor(conv));
                };
            }
        }

        /// <summary>
        /// Inverse of the ToGl mapping: with location (10, 10) and allocated (200, 100), window
        /// pixel (110, 35) gives (0.5, 0.25); in non-stretchy mode it divides by content size
        /// instead.
        /// </summary>
        public Vector2d FractionalPos(Vector2d windowPix)
        {
            //windowLoc = _Location + Pos * LastAllocatedSize
            //windowLoc - _Location = Pos * LastAllocatedSize
            //Pos= ( windowLoc - _Location ) / LastAllocatedSize
            var px = windowPix - Location;
            if (IsStretchy)
            {
                return new Vector2d(px.X / _LastAllocatedSize.X, px.Y / _LastAllocatedSize.Y);
            }
            else
            {
                var sz = ContentSize();
                return new Vector2d(px.X / sz.X, px.Y / sz.Y);
            }
        }

        /// <summary>
        /// Items added without a name fall back to the constructor's default name.
        /// </summary>
        private Name GetName(Name name)
        {
            if (name != null) { return name; }
            return _DefaultName;
        }

        #region Proxies

        public void AddPoint(Point2<Real, Real> item, double? size = null, Name name = null, bool commit = true)
		{
			// The lambda reads ActiveLayer when the sync action runs, so it targets the layer
			// active at that moment rather than when the call was made.
			DoAtSync(() => { _Layers[ActiveLayer].AddPoint(item, size, GetName(name), commit); });
		}

		public void AddPoints(Point2<Real, Real>[] items, double?[] sizes = null, Name name = null, bool commit = true)
		{
			DoAtSync(() => { _Layers[ActiveLayer].AddPoints(items, sizes, GetName(name), commit); });
		}

		public void UpdatePointColors(Name name, IColor[] c1, bool commit = true)
		{
			DoAtSync(() => { _Layers[ActiveLayer].UpdatePointColors(name, c1, commit); });
		}

		public void AddLines(Point2<Real, Real>[] p1, Point2<Real, Real>[] p2, double? width = null, Name name = null, bool commit = true)
		{
			DoAtSync(() => { _Layers[ActiveLayer].AddLines(p1, p2, width, GetName(name), commit); });
		}

		public void UpdateLineColors(Name name, IColor[] c1, IColor[] c2, bool commit = true)
		{
			DoAtSync(() => { _Layers[ActiveLayer].UpdateLineColors(name, c1, c2, commit); });
		}

		public void UpdateLineWidth(double width)
		{
			DoAtSync(() =>
			{
				_LineWidth = width;
				foreach (var kvp in _Layers) { kvp.Value.UpdateLineWidth(width); }
			});
		}

		public void AddTris(Point2<Real, Real>[] p1, Point2<Real, Real>[] p2, Point2<Real, Real>[] p3, Name name = null, bool commit = true)
		{
			DoAtSync(() => { _Layers[ActiveLayer].AddTris(p1, p2, p3, GetName(name), commit); });
		}

		public void UpdateTriColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3, bool commit = true)
		{
			DoAtSync(() => { _Layers[ActiveLayer].UpdateTriColors(name, c1, c2, c3, commit); });
		}

		/// <summary>
		/// Reads the active layer directly, without DoAtSync or the lock.
		/// </summary>
		public int NumberOfTriElements(Name name)
		{
			return _Layers[ActiveLayer].NumberOfTriElements(name);
		}

		public void RemoveItem(Name name, bool commit = true)
		{
			DoAtSync(() =>
			{
				// The name is removed from every layer, since items with that name may have been
				// added while different layers were active.
				foreach (var kvp in _Layers) { kvp.Value.RemoveItem(name, commit); }
			});
		}

		public void Clear(Name name = null, bool commit = true)
		{
			DoAtSync(() => { foreach (var kvp in _Layers) { kvp.Value.Clear(name, commit); } });
		}

		public void Replace(Name name, Action addAction)
		{
			// Removal from all layers happens before addAction in the same sync action, so
			// re-added items do not mix with the old ones.
			DoAtSync(() => { RemoveItem(name); addAction(); });
		}

		public void Commit()
		{
			DoAtSync(() => { foreach (var kvp in _Layers) { kvp.Value.Commit(); } });
		}

        public override Vector2d CalculateContentSize()
        {
            lock (_Baton)
            {
                if (_Layers.Count == 0) { return new Vector2d(0, 0); }
                var all = _Layers.Values.Select(i => i.CalculateContentSize()).ToArray();
                // Each axis takes its own maximum, so layers of (100, 20) and (50, 80) give (100,
                // 80).
                return new Vector2d(all.Max(i => i.X), all.Max(i => i.Y));
            }
        }

        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            lock (_Baton)
            {
                foreach (var kvp in _Layers)
                {
                    // Example: baseLayer 10 and layer key 2 serialize that layer at 12, which
                    // keeps layers stacked in key order.
                    kvp.Value.LayoutAndSerialize(baseLayer + kvp.Key, location, size);
                }
                // Location is stored for FractionalPos once the layers have been laid out.
                Location = location;
                DoneSerializing(baseLayer, location, size);
            }
        }

        #endregion Proxies

        public void UpdateTriPositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, V2<Real, Real>[] v3, bool commit = true)
        {
            DoAtSync(() => { _Layers[ActiveLayer].UpdateTriPositions(name, v1, v2, v3, commit); });
        }
        public void UpdateLinePositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, bool commit = true)
        {
            DoAtSync(() => { _Layers[ActiveLayer].UpdateLinePositions(name, v1, v2, commit); });
        }
        public void UpdatePointPositions(Name name, V2<Real, Real>[] v1, bool commit = true)
        {
            DoAtSync(() => { _Layers[ActiveLayer].UpdatePointPositions(name, v1, commit); });
        }
        public int NumberOfPointElements(Name name)
        {
            return _Layers[ActiveLayer].NumberOfPointElements(name);
        }
        public int NumberOfLineElements(Name name)
        {
            return _Layers[ActiveLayer].NumberOfLineElements(name);
        }
    }
}
