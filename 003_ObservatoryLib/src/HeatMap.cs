/*
 * Bins 2D points into a grid and draws each bin as a quad colored by its count, either through the
 * color map or as a flat color whose opacity scales with the count. HeatMapBinSpec maps points to
 * integer bin indices and back, and HeatMapBinnedValues counts points per bin over the spec's
 * index range. HeatMap<TX, TY> rebuilds its spec when the visible volume, the window aspect or the
 * wheel-chosen resolution changes, and redraws on the sync thread. DataMinMax also refreshes the
 * padded color range that ColorMinMax reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Forms;
using ObservatoryLib.Extensions;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
	/// <summary>
	/// Grid geometry: bins start at Zero and are Size.X wide and Size.Y * Aspect tall. Min and Max
	/// bound the range whose bins are counted and drawn.
	/// </summary>
	public struct HeatMapBinSpec
	{
		public Vector2d Min;
		public Vector2d Max;
		public Vector2d Size;
		public Vector2d Zero;
		/// <summary>
		/// This scales only the Y bin height. UpdateSpecForAspectRatio sets it to the display
		/// volume's width over its height.
		/// </summary>
		public double Aspect;

		public Vector2d TrueSize { get {

				return new Vector2d(Size.X, Size.Y * Aspect);
			} }

		public HeatMapBinSpec(Vector2d min, Vector2d max, Vector2d size, Vector2d zero, double aspect = 1.0)
		{
			Min = min;
			Max = max;
			Size = size;
			Zero = zero;
			Aspect = aspect;
		}

		public static HeatMapBinSpec FromValuesAndRange(Vector2d[] values, Vector2d min, Vector2d max)
		{
			// Counts the values strictly above min and at or below max on both axes, asks BinSpec
			// for a bin total, and uses its rounded-up square root as the bin count along each
			// axis.
			var size = MakeSize((int)Math.Ceiling(Math.Sqrt(BinSpec.DefaultNumberOfBins(values.Count(i => i.X > min.X && i.X <= max.X && i.Y > min.Y && i.Y <= max.Y)))), min.X, min.Y, max.X, max.Y);

			return new HeatMapBinSpec(min, max, size, min);
		}

		public void UpdateForNewRange(Vector2d[] values, Vector2d min, Vector2d max)
		{
			// Reads the current X bin count from the old Min, Max and Size before they are
			// replaced. This keeps the resolution across a pan or zoom while the bins are resized
			// to the new range.
			var size = MakeSize(MaxIndex().X - MinIndex().X + 1, min.X, min.Y, max.X, max.Y);

			Min = min;
			Max = max;
			Zero = min;
			Size = size;
		}

		public static HeatMapBinSpec DefaultFromValues(Vector2d[] values)
		{
			var min = new Vector2d();
			var max = new Vector2d(1, 1);

			if (values.Length > 0)
			{
				min = new Vector2d(values.Min(i => i.X), values.Min(i => i.Y));
				max = new Vector2d(values.Max(i => i.X), values.Max(i => i.Y));
			}

			var size = MakeSize((int)(Math.Ceiling(Math.Sqrt(BinSpec.DefaultNumberOfBins(values.Length)))), min.X, min.Y, max.X, max.Y);

			return new HeatMapBinSpec(new Vector2d(min.X, min.Y), new Vector2d(max.X, max.Y), size, new Vector2d(min.X, min.Y));
		}

		private static Vector2d MakeSize(int numX, double minX, double minY, double maxX, double maxY)
		{
			// Both axes use the same count. The 1.001 factor makes the end of the range fall
			// inside the last bin: with a range of 0 to 10 and 5 bins, the size is 2.002, so Max
			// maps to index 4 and MaxIndex - MinIndex + 1 is 5, not 6.
			return new Vector2d((maxX - minX) / numX, (maxY - minY) / numX) * 1.001;
		}

		public IntPair MinIndex()
		{
			return GetIndex(Min);
		}

		public IntPair MaxIndex()
		{
			return GetIndex(Max);
		}

		public IntPair GetIndex(Vector2d val)
		{
			var trueSizeY = Size.Y * Aspect;

			// The int cast truncates toward zero, so a point less than one bin below Zero also
			// lands in index 0.
			return new IntPair((int)((val.X - Zero.X) / Size.X), (int)((val.Y - Zero.Y) / trueSizeY));
		}

		public Vector2d LowerCorner(IntPair index)
		{
			var trueSizeY = Size.Y * Aspect;

			return new Vector2d((index.X * Size.X) + Zero.X, (index.Y * trueSizeY) + Zero.Y);
		}

		public void TryDecreaseSpacing()
		{
			var numBins = MaxIndex().X - MinIndex().X + 1;
			// Grows the X bin count by 10%, by at least one and to at most 80: 10 becomes 11, and
			// 5 becomes 6.
			var newNum = (int)(numBins * 1.1);

			if (newNum == numBins) newNum++;

			if (newNum > 80) newNum = 80;

			var size = MakeSize(newNum, Min.X, Min.Y, Max.X, Max.Y);

			Size = size;
		}

		public void TryIncreaseSpacing()
		{
			var numBins = MaxIndex().X - MinIndex().X + 1;
			// Shrinks the bin count by about 10%, by at least one and never below 3: 10 becomes 9,
			// and 3 stays 3.
			var newNum = (int)(numBins / 1.1);

			if (newNum == numBins) newNum--;

			if (newNum < 3) newNum = 3;

			var size = MakeSize(newNum, Min.X, Min.Y, Max.X, Max.Y);

			Size = size;
		}
	}

	public struct HeatMapBinnedValues
	{
		public readonly Dictionary<IntPair, int> Counts;
		public readonly int NumberBelowX;
		public readonly int NumberBelowY;
		public readonly int NumberAboveX;
		public readonly int NumberAboveY;

		private HeatMapBinnedValues(Dictionary<IntPair, int> counts, int numBelowX, int numBelowY, int numAboveX, int numAboveY)
		{
			Counts = counts;
			NumberBelowX = numBelowX;
			NumberBelowY = numBelowY;
			NumberAboveX = numAboveX;
			NumberAboveY = numAboveY;
		}

		public static HeatMapBinnedValues Calculate(Vector2d[] values, HeatMapBinSpec spec)
		{
			var min = spec.MinIndex();
			var max = spec.MaxIndex();

			var counts = new Dictionary<IntPair, int>();
			// Every bin in the index range starts at zero, so empty bins still get a quad and
			// still count toward the minimum.
			for (int i = min.X; i <= max.X; i++)
				for (int j = min.Y; j <= max.Y; j++)
					counts.Add(new IntPair(i, j), 0);

			int numBelowX = 0;
			int numBelowY = 0;
			int numExceedX = 0;
			int numExceedY = 0;

			for (int i = 0; i < values.Length; i++)
			{
				var index = spec.GetIndex(values[i]);

				// Out-of-range tallies are kept per axis, so one point can raise both an X tally
				// and a Y tally. A point whose index falls outside the prefilled grid is added to
				// no bin.
				if (index.X < min.X) numBelowX++;
				if (index.Y < min.Y) numBelowY++;
				if (index.X > max.X) numExceedX++;
				if (index.Y > max.Y) numExceedY++;

				if (counts.ContainsKey(index)) counts[index]++;
			}

			return new HeatMapBinnedValues(counts, numBelowX, numBelowY, numExceedX, numExceedY);
		}
	}

	public class HeatMapSettings
	{
		public event Action Updated;

		private bool drawPointsAtVertices;
		private Color? vertexColors;
		private double vertexSize;

		private bool drawLinesAroundEdges;
		private Color? edgeColors;
		private double edgeThickness;

		/// <summary>
		/// HeatMap reads this public field directly when drawing. Assigning it here skips the
		/// Updated event, unlike setting FlatColor.
		/// </summary>
		public Color? flatColor = null;

		/// <summary>
		/// Each setter raises Updated, which HeatMap wires to a full redraw.
		/// </summary>
		public bool DrawPointsAtVertices { get { return drawPointsAtVertices; } set { drawPointsAtVertices = value; OnUpdate(); } }
		public Color? VertexColors { get { return vertexColors; } set { vertexColors = value; OnUpdate(); } }
		public double VertexSize { get { return vertexSize; } set { vertexSize = value; OnUpdate(); } }

		public bool DrawLinesAroundEdges { get { return drawLinesAroundEdges; } set { drawLinesAroundEdges = value; OnUpdate(); } }
		public Color? EdgeColors { get { return edgeColors; } set { edgeColors = value; OnUpdate(); } }
		public double EdgeThickness { get { return edgeThickness; } set { edgeThickness = value; OnUpdate(); } }

		/// <summary>
		/// A color that will flat color the heat map at the given opacity, overriding the default grayscale.
		/// </summary>
		public Color? FlatColor { get { return flatColor; } set { flatColor = value; OnUpdate(); } }

		public HeatMapSettings(bool drawPointsAtVertices, Color vertexColors, double vertexSize, bool drawLinesAroundEdges, Color edgeColors, double edgeThickness)
		{
			this.drawPointsAtVertices = drawPointsAtVertices;
			this.vertexColors = vertexColors;
			this.vertexSize = vertexSize;

			this.drawLinesAroundEdges = drawLinesAroundEdges;
			this.edgeColors = edgeColors;
			this.edgeThickness = edgeThickness;
		}

		private void OnUpdate()
		{
			if (Updated != null) Updated.Invoke();
		}
	}

	public class HeatMap : HeatMap<Real, Real>
	{
		public HeatMap(double[] x, double[] y) : this(MakeVectors(x, y)) { }

		public HeatMap(Vector2d[] values) : this(values.Select(i => new V2<Real, Real>((Real)i.X, (Real)i.Y)).ToArray()) { }

		public HeatMap(V2<Real, Real>[] values) : base(values) { }

		private static Vector2d[] MakeVectors(double[] x, double[] y)
		{
			// Arrays of different lengths throw rather than being truncated to the shorter one.
			if (x.Length != y.Length) throw new Exception("Cannot create HeatMap because X and Y must be the same length.");

			var values = new Vector2d[x.Length];
			for (int i = 0; i < x.Length; i++) values[i] = new Vector2d(x[i], y[i]);
			return values;
		}
	}

	public class HeatMap<TX, TY> : PhysicalSyncableBase<Point2<TX, TY>, V2<TX, TY>>, IBackgroundInputRecipient where TX : IReal<TX> where TY : IReal<TY>
	{
		private Vector2d[] _RawValues;

		protected TypeFactory<TX, TY> _Factory = new TypeFactory<TX, TY>();
		private HeatMapSettings _Settings = new HeatMapSettings(false, Colors.Black, 1, false, Colors.Gray, 1);

		private Drawing2<TX, TY> _Drawing = new Drawing2<TX, TY>(8, 2);

		/// <summary>
		/// This is a mutable struct held in a field, so calls such as TryIncreaseSpacing change it
		/// in place. Copying it to a local first would discard the change.
		/// </summary>
		private HeatMapBinSpec _Spec;

		public const int MaxNumberOfHeatmapBins = 100;


		// The minimum and maximum for the we use for colors is slightly larger than the BinnedValue minimum and maximum.  This ensures that when you plot a heatmap and zoom in, the colors don't change dramatically, because the minimum and maximum are raised or lowered on every redraw, updating the color gamut.
		private double _LastColorMax = 0;
		private double _LastColorMin = 0;
		
		public HeatMap(V2<TX, TY>[] values) : base("plottablebase")
		{
			_Settings.Updated += UpdateDrawingSource;

			_Drawing.ExcludeFromDataMinMax = true;
			AddChildToTree(_Drawing);

			_RawValues = values.Select(i => new Vector2d(i.X.Value, i.Y.Value)).ToArray();

			_Spec = HeatMapBinSpec.DefaultFromValues(_RawValues);
			
		}

		public void SetFlatColor(Color  color)
		{
			DoAtSync(() =>
			{
				_Settings.FlatColor = color;
			});
		}

		public void SetLayer(int layer)
		{
			DoAtSync(() =>
			{
				_Drawing.SetLayer(layer);
			});
		}

		#region Update bins

		/// <summary>
		/// Updates the bins to cover the given 3D volume as seen by the camera.
		/// </summary>
		public void SetDataVolume(RectangularSolid volume)
		{
			// The camera's nearest right and up axes choose which two components of the 3D volume
			// become the heat map's X and Y.
			var x = DimHelpers.ToAxis(_Sync.View.Camera.NearestBasis.right);
			var y = DimHelpers.ToAxis(_Sync.View.Camera.NearestBasis.up);

			var xMin = DimHelpers.GetComponents(volume.Min, x, y);
			var xMax = DimHelpers.GetComponents(volume.Max, x, y);

			UpdateForNewBounds(xMin, xMax);
		}

		private void UpdateForNewBounds(Vector2d min, Vector2d max)
		{
			DoAtSync(() =>
			{
				_Spec.UpdateForNewRange(_RawValues, min, max);
				UpdateDrawingSource();
			});
		}

		public void UpdateForPrimaryScroll(bool increase)
		{
			DoAtSync(() =>
			{
				// Increasing the spacing gives fewer, wider bins, and decreasing it gives more,
				// narrower ones.
				if (increase) _Spec.TryIncreaseSpacing(); else _Spec.TryDecreaseSpacing();

				UpdateDrawingSource();
			});
		}

		public override Bounds<V2<TX, TY>> DataMinMax()
		{
			// If we aren't visible, don't do any updating.  (Only happens with Hidden initial visibility states)
			if (!IsVisible || _RawValues.Length == 0) return null;

			var min = new Vector2d(_RawValues.Min(i => i.X), _RawValues.Min(i => i.Y));
			var max = new Vector2d(_RawValues.Max(i => i.X), _RawValues.Max(i => i.Y));

			// Save these so that the camera knows where to move to look at the represented data.
			var retBounds = new Bounds<V2<TX, TY>>(_Factory.GetV2(min), _Factory.GetV2(max));


			// Extra logic is to allow Heatmaps to have some margin with the color axis, because those min and max values from the data will come from binned values only.

			var binValues = HeatMapBinnedValues.Calculate(_RawValues, _Spec);
			double minValue = binValues.Counts.Min(i => i.Value);
			double maxValue = binValues.Counts.Max(i => i.Value);
			var avgValue = (double)_RawValues.Length / (double)binValues.Counts.Count;

			// The color range is padded. With 400 points in 100 bins the average is 4, so a
			// minimum count of 1 becomes 1 - 2, clamped to 0, and a maximum of 16 becomes 16 + 4 =
			// 20.
			minValue = minValue - Math.Sqrt(avgValue);
			maxValue = maxValue + Math.Sqrt(maxValue);

			if (minValue < 0) minValue = 0;

			_LastColorMax = maxValue;
			_LastColorMin = minValue;

			return retBounds;
		}

		public override Bounds<IColor> ColorMinMax()
		{
			// Called for its side effect of refreshing _LastColorMin and _LastColorMax. When the
			// map is hidden or has no values, they keep their previous values, which start at 0.
			DataMinMax();

			return new Bounds<IColor>(new RealColor(_LastColorMin), new RealColor(_LastColorMax));
		}

		#endregion

		#region Coming from PlotBase

		public override void WasAddedToSync(IPlotSyncBase sync)
		{
			lock (_Baton)
			{
				base.WasAddedToSync(sync);

				var volume = sync.View.VisibleVolumeData();

				// We specifically do this too before, just to make sure that the current camera volume is used, and we aren't waiting for the event to fire from View Camera.

				SetDataVolume(volume);


				// Add us to the camera's update arsenal.
				sync.View.VisibleVolumeUpdated += OnVisibleVolumeUpdated;

				// Sets Aspect from the current window and redraws, so a first drawing exists
				// before any resize event.
				UpdateSpecForAspectRatio();

				sync.WindowSizeUpdated += OnWindowSizeUpdated;

			}

		}

		public override void RemoveFromSync()
		{
			lock (_Baton)
			{
				if (_Sync != null)
				{
					// The handlers are named methods rather than lambdas, so the same delegates
					// can be removed here.
					_Sync.View.VisibleVolumeUpdated -= OnVisibleVolumeUpdated;
					_Sync.WindowSizeUpdated -= OnWindowSizeUpdated;
				}
				base.RemoveFromSync();
			}
		}

		private void OnVisibleVolumeUpdated() => SetDataVolume(_Sync.View.VisibleVolumeData());

		private void OnWindowSizeUpdated(Size size, RectangularArea area) => UpdateSpecForAspectRatio();

		private void UpdateSpecForAspectRatio()
		{
			var area = _Sync.GetWindowArea(WindowAreaType.DisplayVolume);
			var aspect = (area.SideLengths.X / area.SideLengths.Y);

			// If the window is too small, it can have weird zeros.  Just do nothing if that happens.
			if (ObsMath.IsOK(aspect) && aspect != 0)
			{
				// With an 800 by 400 display area, Aspect is 2, so bins become twice as tall in
				// data units as Size.Y. The redraw below runs even when the aspect is rejected.
				_Spec.Aspect = area.SideLengths.X / area.SideLengths.Y;
			}

			UpdateDrawingSource();

		}


		#endregion

		#region Update drawing

		#region For scatters etc.

		protected void UpdateDrawingSource()
		{
			_Drawing.Clear();

			var binValues = HeatMapBinnedValues.Calculate(_RawValues, _Spec);

			double maxPerBin = binValues.Counts.Select(i => i.Value).Max();

			// The bin maximum is compared against the sync's current color range. A maximum above
			// that range, or below half of it, requests a new color range and is then raised to at
			// least 1.
			var maxValue = _Sync.GetColorDataRange().MaxValue.Value;

			// If we're more than 50% different from before, update the colorbar.
			if (maxPerBin > maxValue || maxPerBin < 0.5 * maxValue)
			{
				maxPerBin = Math.Max(maxPerBin, 1);

				OnColorDataRangeHasUpdated();
			}


			var lowerLeft = new List<Point2<TX, TY>>();
			var lowerRight = new List<Point2<TX, TY>>();
			var upperLeft = new List<Point2<TX, TY>>();
			var upperRight = new List<Point2<TX, TY>>();

			Func<Vector2d, int, Point2<TX, TY>> c;

			if (_Settings.flatColor != null)
			{
				c = (v, count) =>
				{
					// Opacity scales linearly with the count against the largest bin: a count of 5
					// with a maximum of 20 gives 63.
					int opacity = (int)(((double)count / maxPerBin) * 255);
					return new Point2<TX, TY>(_Factory.GetV2(v), Color.FromArgb(opacity, _Settings.flatColor.Value));
				};
			}
			else
			{
				// Without a flat color, each vertex carries the raw count as its color value, to
				// be read against the color range.
				c = (v, count) => new Point2<TX, TY>(_Factory.GetV2(v), (double)count);
			}

			foreach (var pair in binValues.Counts)
			{
				// We add a quad, going clockwise from lower left.

				var baseVec = _Spec.LowerCorner(pair.Key);

				var ll = baseVec;
				var lr = baseVec + new Vector2d(_Spec.TrueSize.X, 0);
				var ur = baseVec + _Spec.TrueSize;
				var ul = baseVec + new Vector2d(0, _Spec.TrueSize.Y);

				// The four corner lists grow in step, so entry k of each list describes the same
				// bin's quad.
				lowerLeft.Add(c(ll, pair.Value));
				lowerRight.Add(c(lr, pair.Value));
				upperRight.Add(c(ur, pair.Value));
				upperLeft.Add(c(ul, pair.Value));
			}

			_Drawing.AddQuads(lowerLeft.ToArray(), lowerRight.ToArray(), upperRight.ToArray(), upperLeft.ToArray());
		}

		#endregion

		#endregion

		#region IBackgroundInputRecipient

		/// <summary>
		/// Returns the interactions this heat map responds to when the user acts on the background of a window.
		/// </summary>
		public List<UserActionBase> BackgroundInteractions()
		{
			var list = new List<UserActionBase>();

			// Turning the wheel while holding H changes the resolution: wheel up gives fewer bins,
			// and wheel down gives more.
			list.Add(new UserActionMouse(new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.H)), "Change resolution of heat map", m =>
			{
				UpdateForPrimaryScroll(m.Delta > 0);
			}, InputEventType.Wheel, MenuItemInfo.Hidden(true)));

			return list;
		}

		#endregion
	}
}
