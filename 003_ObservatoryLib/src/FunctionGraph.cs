using System;
using System.Linq;
using ObservatoryLib.Forms;

namespace ObservatoryLib
{
	public partial class FunctionGraph<TX, TY> : PhysicalSyncableBase<Point2<TX, TY>, V2<TX, TY>>  where TX : IReal<TX> where TY : IReal<TY>
	{
		private Func<TX, TY> _Source;
		private Func<TX, IColor> _Color;
		
		private TypeFactory<TX, TY> _Factory = new TypeFactory<TX, TY>();

		private Bounds<TX> _ForceMinMaxX;

		/// <summary>
		/// The function graph draws through this child drawing, which is excluded from data bounds
		/// so only DataMinMax sets them.
		/// </summary>
		private Drawing2<TX, TY> _Drawing = new Drawing2<TX, TY>(8, 2);

		/// <summary>
		/// Passing this token with sync actions lets bursts of resize and camera events share one
		/// queued redraw.
		/// </summary>
		private SyncActionToken _UpdateToken = new SyncActionToken("update drawing");
		private Bounds<V2<TX, TY>> _LastMinMax;

		/// <summary>
		/// Force the computed min-max bounds to be between these values of X.
		/// </summary>
		public void ForceMinMaxX(TX min, TX max)
		{
			DoAtSync(() =>
			{
				_ForceMinMaxX = new Bounds<TX>(min, max);

				// Forced bounds change what DataMinMax returns, so the data range must be
				// recalculated.
				OnDataRangeHasUpdated(true);
			});
		}

		public void ClearForcedMinMaxX()
		{
			DoAtSync(() =>
			{
				_ForceMinMaxX = null;

				OnDataRangeHasUpdated(true);
			});
		}

		public FunctionGraph(Func<TX, TY> source, Func<TX, IColor> color) : base("plottablebase")
		{
			_Source = source;
			_Color = color;

			_Drawing.ExcludeFromDataMinMax = true;
			AddChildToTree(_Drawing);
		}

		public override void WasAddedToSync(IPlotSyncBase sync)
		{
			lock (_Baton)
			{
				base.WasAddedToSync(sync);

				// Update whenever the window is resized.
				sync.WindowSizeUpdated += (_, __) => UpdateDrawingWithToken();

				// And we also update whenever the camera is updated.
				sync.View.VisibleVolumeUpdated += UpdateDrawingWithToken;

				// Draws once right away so the graph appears before any resize or camera event
				// fires.
				UpdateDrawing();
			}

		}

		private void UpdateDrawingWithToken()
		{
			DoAtSync(UpdateDrawing, _UpdateToken);
		}

		/// <summary>
		/// Updates the drawing on the sync thread.
		/// </summary>
		private void UpdateDrawing()
		{
			var cam = _PlotSync;

			// We need to find out how wide the visible x-region is so that we know where to start sampling.
			var visibleArea = cam.VisibleArea();

			TX visibleMin = _Factory.X.GetValue(visibleArea.Min.X);
			TX visibleMax = _Factory.X.GetValue(visibleArea.Max.X);

			var pixelBounds = _PlotSync.GetWindowArea(WindowAreaType.VizOnly);

			// Now, we find the maximum number of pixels in the x-direction for the function to be sampled in.
			int numSamples = (int)(pixelBounds.Max.X - pixelBounds.Min.X);

			// Evenly spaced fractions of the visible range, from 0 to 1.
			var ts = ObsMath.Linspace(0, 1, numSamples).ToList();
			// The count is re-read from Linspace's output rather than assumed to equal the
			// requested number.
			numSamples = ts.Count;

			var funcPoints = new Point2<TX, TY>[numSamples];

			for (int i = 0; i < numSamples; i++)
			{
				double t = ts[i];

				// Each x is interpolated within the visible range, so panning or zooming resamples
				// the function rather than stretching old points.
				var x = visibleMin.FracToOther(visibleMax, t);
				var y = _Source(x);
				var c = _Color(x);

				var val = new Point2<TX, TY>(x, y, c);

				funcPoints[i] = val;
			}

			var mm = funcPoints.MinMax<Point2<TX, TY>, V2<TX, TY>>();
			var ml = mm == null ? null : mm.PhysicalBounds;

			// The stored bounds only grow, combining every range drawn so far.
			_LastMinMax = new[] { _LastMinMax, ml }.Union();

			// The drawing is cleared before the new polyline is added, so each redraw replaces the
			// previous one.
			_Drawing.Clear();

			_Drawing.AddLinesConnected(funcPoints);
		}

		public void SetLayer(int layer)
		{
			_Drawing.SetLayer(layer);
		}

		public void UpdateSourceFunction(Func<TX, TY> newSource)
		{
			DoAtSync(() =>
			{
				_Source = newSource;
				UpdateDrawing();
			});
		}

		public void UpdateColorFunction(Func<TX, IColor> newColorSource)
		{
			DoAtSync(() =>
			{
				_Color = newColorSource;
				UpdateDrawing();
			});
		}

		public void UpdateSourceAndColors(Func<TX, TY> source, Func<TX, IColor> colors)
		{
			DoAtSync(() =>
			{
				_Source = source;
				_Color = colors;
				UpdateDrawing();
			});
		}

		public override Bounds<V2<TX, TY>>  DataMinMax()
		{
			// With no forced X range the graph reports no bounds, so the camera is not fitted to
			// the function.
			if (_ForceMinMaxX == null) return null;

			var minX = _ForceMinMaxX.MinValue;
			var maxX = _ForceMinMaxX.MaxValue;

			Func<double, TX> f = ff => minX.FracToOther(maxX, ff);

			// 100 intervals give 101 points, including both ends of the forced range.
			var samplePts = 100;
			var points = new V2<TX, TY>[samplePts + 1];

			for (int i = 0; i <= samplePts; ++i)
			{
				var x = f(i / (double)samplePts);
				points[i] = new V2<TX, TY>(x, _Source(x));
			}

			return points.MinMax();
		}
	}
}
