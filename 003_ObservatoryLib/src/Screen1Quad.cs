/*
 * Draws one four-corner shape with a color at each corner and serializes it into the screen buffer
 * at layout time. The corners UL, LL, LR and UR are kept in local coordinates. MakeQuad offsets
 * them by the layout location, and in stretchy mode also scales them by the allocated size. It
 * creates the Quad1Serializer on the first pass and updates its positions, colors, visibility and
 * stencil on later passes. Color, size and alpha changes are deferred through DoAtSync.
 * AliveFactorFunc turns the cursor's distance from the corners' window-space bounding box into a
 * mouse alive factor.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
	public class Screen1Quad : ScreenBase
	{
		private Quad1Serializer _Quad;
		/// <summary>
		/// When true, corner coordinates are fractions of the allocated layout size, and the
		/// reported content size is zero so layout picks the size.
		/// </summary>
		private bool _IsStretchy;
		/// <summary>
		/// Last size passed to LayoutAndSerialize, used by AliveFactorFunc to scale stretchy
		/// corners; it starts at 1×1, so before the first layout the fractions are used unscaled.
		/// </summary>
		private Vector2d _LayoutSize = new Vector2d(1, 1);

		#region User Set/update

		/// <summary>
		/// Prefer use of Next(PickId) so we don't have to declare types twice.
		/// </summary>
		public readonly PickId ClickId;

		public static Screen1Quad Stretchy(Color color)
		{
			// The object initializer runs after the constructor, so the constructor's zero-size
			// check still sees the 1×1 unit square and passes; afterwards the corners act as
			// fractions of the allocated size.
			return new Screen1Quad(new Vector2d(1, 1), color) { _IsStretchy = true };
		}
		public void UpdateColor(Color color)
        {
            UpdateColor(color, color, color, color);
		}
		public void UpdateColor(Color ul, Color ll, Color lr, Color ur)
        {
            DoAtSync(() =>
            {
                UL.Color = new RealColor(ul);
                LL.Color = new RealColor(ll);
                LR.Color = new RealColor(lr);
                UR.Color = new RealColor(ur);
            }, _ColorUpdateAction);
        }

		public void UpdateSize(Vector2d size)
        {
            DoAtSync(() =>
            {
                // Resets the corners to an axis-aligned rectangle anchored at the origin,
                // replacing any custom corner positions; WithPosition keeps each corner's color.
                UL = UL.WithPosition(new V2<Real, Real>(0, 0));
                LL = LL.WithPosition(new V2<Real, Real>(0, size.Y));
                LR = LR.WithPosition(new V2<Real, Real>(size.X, size.Y));
                UR = UR.WithPosition(new V2<Real, Real>(size.X, 0));
                OnContentSizeUpdated();
            });
        }

		public Point2<Real, Real> UL { get; private set; }
        public Point2<Real, Real> LL { get; private set; }
        public Point2<Real, Real> LR { get; private set; }
        public Point2<Real, Real> UR { get; private set; }

        #endregion User Set/update

        #region Constructors

        public Screen1Quad(Vector2d size, Color color, Name name = null, string humanName = "quad1")
			: this(new Vector2d(0, 0), new Vector2d(0, size.Y), size, new Vector2d(size.X, 0), color, name, humanName) { }

		public Screen1Quad(Vector2d size, IColor color, Name name = null, string humanName = "quad1")
			: this(new Vector2d(0, 0), new Vector2d(0, size.Y), size, new Vector2d(size.X, 0), color, name, humanName) { }

		public Screen1Quad(Vector2d size, Color ul, Color ll, Color lr, Color ur,
			Name name = null, string humanName = "quad1")
			: this(new Point2(0, 0, ul), new Point2(0, size.Y, ll), new Point2(size.X, size.Y, lr), new Point2(size.X, 0, ur), name, humanName)
		{ }

		public Screen1Quad(Vector2d ul, Vector2d ll, Vector2d lr, Vector2d ur, Color color, 
			Name name = null, string humanName = "quad1")
			: this(ul, ll, lr, ur, new RealColor(color), name, humanName) { }

		public Screen1Quad(Vector2d ul, Vector2d ll, Vector2d lr, Vector2d ur, IColor color,
			Name name = null, string humanName = "quad1")
			: this(new Point2(ul, color), new Point2(ll, color),
				  new Point2(lr, color), new Point2(ur, color), name, humanName)
		{ }

		public static Screen1Quad Triangle(Point2<Real, Real> p1, Point2<Real, Real> p2, Point2<Real, Real> p3,
			Name name = null, string humanName = "tri1")
		{
			// Passing p3 as both LR and UR collapses the fourth corner onto the third, so the quad
			// draws as a triangle.
			return new Screen1Quad(p1, p2, p3, p3, name, humanName);
		}

		public Screen1Quad(Point2<Real, Real> ul, Point2<Real, Real> ll, Point2<Real, Real> lr, Point2<Real, Real> ur,
			Name name = null, string humanName = "quad1") : base(humanName)
		{
			UL = ul;
			LL = ll;
			LR = lr;
			UR = ur;
			// An explicit name is registered manually as the pick name; without one an automatic
			// pick name is taken.
			if (name != null) { ClickId = new PickId(name); Actions.PickNames.AddManual(ClickId.Name); }
			else { ClickId = Actions.PickNames.Auto(); }
			var sz = CalculateContentSize();
			// Content size is the maximum X and maximum Y of the corners, so a size such as (0, 5)
			// throws here.
			if (sz.X == 0 || sz.Y == 0) { throw new Exception("Cannot make 0 sized screen quad intentionally."); }
		}

		//Location passed in
		public void SetQuadDefaultMouseAlive() { SetIsMouseAlive(AliveFactorFunc); }

		private IEnumerable<Point2<Real, Real>> _Verts()
		{
			yield return UL;
			yield return LL;
			yield return LR;
			yield return UR;
		}

		public double AliveFactorFunc(MouseEventArgs m)
		{
			var minX = double.MaxValue;
			var maxX = double.MinValue;
			var minY = double.MaxValue;
			var maxY = double.MinValue;

			// Example: corners spanning X 0..100 with Location.X 50 give a window range of
			// 50..150; a cursor at X 170 gives xDist 20, and any cursor inside the box gives 0.
			foreach (var pt in _Verts())
            {
                var x = pt.Point.X.Value * (_IsStretchy ? _LayoutSize.X : 1);
                var y = pt.Point.Y.Value * (_IsStretchy ? _LayoutSize.Y : 1);
                if (x > maxX) { maxX = x; }
                if (x < minX) { minX = x; }
                if (y > maxY) { maxY = y; }
                if (y < minY) { minY = y; }
            }

			//Get window-relative
			//Don't DoAtSyc() since we're not doing much with the reference.
			//Note: Not relying on Tick to set Location.
			minX += Location.X;
			maxX += Location.X;
			minY += Location.Y;
			maxY += Location.Y;

			var xDist = 0.0;
			if (m.Location.X < minX) { xDist = minX - m.Location.X; }
			else if (m.Location.X > maxX) { xDist = m.Location.X - maxX; }

			var yDist = 0.0;
			if (m.Location.Y < minY) { yDist = minY - m.Location.Y; }
			else if (m.Location.Y > maxY) { yDist = m.Location.Y - maxY; }

			// The larger of the two axis gaps is used as the distance, so the measure forms a
			// square ring around the box.
			return DefaultAliveFactorFromDistance(Math.Max(xDist, yDist), 10, 100);
		}

		protected override void OnAliveFactorChanged(double factor)
		{
            DoAtSync(() => 
            {
                // Each corner's color gets the new alpha; WithAlpha leaves corners unchanged when
                // their color is not a RealColor with a flat value.
                UL = WithAlpha(UL, factor); LL = WithAlpha(LL, factor);
                LR = WithAlpha(LR, factor); UR = WithAlpha(UR, factor);
            });
		}

		public static Point2<Real, Real> WithAlpha(Point2<Real, Real> p, double alpha)
		{
			if (!(p.Color is RealColor r)) { return p; }
			if (!r.FlatColor.HasValue) { return p; }
			return p.WithColor(new RealColor(r.FlatColor.Value.WithAlpha(alpha)));
		}

		#endregion Constructors

		public override Vector2d CalculateContentSize()
		{
			if (_IsStretchy) { return new Vector2d(0, 0); }
			// Only maxima are taken, so size is measured from the local origin and corners at
			// negative coordinates do not enlarge it.
			return new Vector2d(_Vertices.Max(i => i.Point.X.Value), _Vertices.Max(i => i.Point.Y.Value));
		}

		public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
		{
            // Location and _LayoutSize are stored before the short-circuit check so
            // AliveFactorFunc sees the latest layout even when the quad is not rebuilt.
            Location = location;
            _LayoutSize = size;
			if (ShortCircuit(baseLayer, location, size)) { DoneSerializing(baseLayer, location, size); return; }
            MakeQuad(location, size);
			_Sync.BufferSet.Screen.AddOrUpdate(SyncableOwnerId, baseLayer, _Quad);
			DoneSerializing(baseLayer, location, size);
		}

		private SyncActionToken _ColorUpdateAction = new SyncActionToken();

        public override Bounds<IColor> ColorMinMax()
        {
            lock (_Baton)
            {
                return Bounds<IColor>.FromValues(_Vertices.Select(i => i.Color));
            }
        }

		private void MakeQuad(Vector2d location, Vector2d s)
		{
			double xFac;
			double yFac;
			if (_IsStretchy)
			{
				xFac = s.X;
				yFac = s.Y;
			}
			else
			{
				xFac = 1;
				yFac = 1;
			}

			var conv = _Sync.ColorConversion;
			
			// Window positions come out in UL, LL, LR, UR order, the same order _Verts yields
			// colors in the update branch; stretchy example: corner (0.5, 1), size (200, 40) and
			// location (10, 10) give (110, 50).
			var pxl = _Verts().Select(v => location + new Vector2d(v.Point.X.Value * xFac, v.Point.Y.Value * yFac)).ToArray();
			// The first layout builds the serializer with SerializerIds[0]; later layouts modify
			// that same instance in place.
			if (_Quad == null)
			{
				_Quad = new Quad1Serializer(SerializerIds[0], new Vertex2(pxl[0], UL.Color.GetColor(conv)),
					new Vertex2(pxl[1], LL.Color.GetColor(conv)), new Vertex2(pxl[2], LR.Color.GetColor(conv)),
					new Vertex2(pxl[3], UR.Color.GetColor(conv)), ClickId, Stencil, IsVisible);
			}
			else
			{
				_Quad.UpdatePositions(pxl);

				var colors = new List<GLColor>(4);
				foreach (var v in _Verts())
				{
					colors.Add(v.Color.GetColor(conv));
				}
				_Quad.UpdateColors(colors);
				_Quad.UpdateVisibility(IsVisible);
                _Quad.UpdateStencil(Stencil);
			}
		}

		/// <summary>
		/// Builds a fresh list on every access.
		/// </summary>
		private List<Point2<Real, Real>> _Vertices => new List<Point2<Real, Real>>() { UL, LL, LR, UR };
	}
}
