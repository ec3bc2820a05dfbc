using System;
using System.Linq;

namespace ObservatoryLib
{
	/// <summary>
	/// Mouse postion provider for 3d
	/// </summary>
	public class MouseInfoProvider3d : IMouseLocationProvider3d, IMouseInfoProvider
	{
		private VantageController3d _View;
		private Func<int> _GetWindowHeight; // from sync

		/// <summary>
		/// Kept as a delegate so SetRenderer can switch the depth source after construction.
		/// </summary>
		private Func<int, int, float> _ReadDepthAtPixel; // allow late bind to swtich texture

		/// <summary>
		/// readDepthAtPixel.arg(x,y) -> depth value | x,y in pixels from apex
		/// </summary>
		public MouseInfoProvider3d(VantageController3d view, Func<int> getWindowHeight, Func<int, int, float> readDepthAtPixel = null)
		{
			_View = view;
			_GetWindowHeight = getWindowHeight;
			_ReadDepthAtPixel = readDepthAtPixel;
		}

		/// <summary>
		/// Sets whose read depths we should use
		/// </summary>
		/// <param name="renderer">Which renderer's texture data to use</param>
		public void SetRenderer(IRenderer renderer)
		{
			// The renderer is captured by reference, so the latest one set is the one read.
			_ReadDepthAtPixel = (x, y) => renderer.ReadDepthAtPixel(x, y);
		}

		/// <summary>
		/// Gets mouse position info as string
		/// </summary>
		public string GetMousePosInfo(int x, int y)
		{
			var mp = GetMousePos(x, y);

			// A NaN X means no surface was under the pixel; the data part is then left out of the
			// readout.
			if (!ObsMath.IsOK(mp.X)) // non assigned hopefully
			{ return ""; }

			return ";  (X,Y,Z) = (" + AxisDemarcations.GoodString(mp.X) + "," + AxisDemarcations.GoodString(mp.Y) + "," + AxisDemarcations.GoodString(mp.Z) + ")";
		}
		
		public Vector3d GetMousePos(int x, int y)
		{
			if (_ReadDepthAtPixel == null)
			{ throw new Exception("Cannot get mouse position because no method has been provided to get the depth value at a specified pixel."); }

			// Flips y because the depth source counts rows from the opposite edge of the window
			// from mouse coordinates, e.g. height 600 and mouse y 100 reads row 500.
			int y_pixel = _GetWindowHeight() - y;
			float depth = _ReadDepthAtPixel(x, y_pixel);

			// A depth of exactly 1 is treated as empty background at the far plane, and all
			// components are returned as NaN.
			if (depth == 1f)
			{ return new Vector3d(double.NaN, double.NaN, double.NaN); }

			Ray3 ray = _View.Camera.UnprojectRay(_View.Camera.WindowPixelToScreenPixel(new Vector2d(x, y)));
			
			double nPlane = CameraState.NearClipPlaneFraction * _View.Camera.SubjectDistance;
			double fPlane = CameraState.FarClipPlane;
			
			// Maps depth from 0..1 to -1..1, e.g. 0.75 becomes 0.5.
			double nT = 2 * depth - 1;

			if (_View.Camera.IsOrtho)
			{ // nT is with respect to nPlane of dist n,f add half height of the projection bounds above/below center
				// Linear inversion for orthographic depth; nT of -1 gives nPlane and nT of 1 gives
				// fPlane.
				double orthoZ = (nT + (fPlane + nPlane) / (fPlane - nPlane)) * (fPlane - nPlane) / 2;
				return _View.ToDataCoords(ray.Origin + ray.Direction * (orthoZ - 0.5));
			}
			else
			{ // nT is with respect to zero but need add n since its scale change from 0->f to n->f means nT has to be adjusted
				// Perspective depth is not linear in distance, so it is inverted with the
				// hyperbolic form; nT of -1 gives nPlane.
				double zEye = 2 * nPlane * fPlane / (fPlane + nPlane - nT * (fPlane - nPlane));
				return _View.ToDataCoords(_View.Camera.Position + ray.Direction * (zEye + nPlane));
			}
		}
	}

	/// <summary>
	/// Mouse position provider for 2d
	/// </summary>
	public class MouseInfoProvider2d : IMouseLocationProvider2d, IMouseInfoProvider
	{
		private IViewer2d _View2d;
		private Func<SignedAxisBasis> _GetCameraAxisBasis;

		public MouseInfoProvider2d(IViewer2d view, Func<SignedAxisBasis> getCameraAxisBasis)
		{
			_View2d = view;
			_GetCameraAxisBasis = getCameraAxisBasis;
		}

		public string GetMousePosInfo(int x, int y)
		{
			var mp = GetMousePos(x, y);

			return ";  (X,Y) = (" + AxisDemarcations.GoodString(mp.X) + "," + AxisDemarcations.GoodString(mp.Y) + ")";
		}

		public Vector2d GetMousePos(int x, int y)
		{
			return _View2d.PixelToDataCoords(_View2d.Camera.WindowPixelToScreenPixel(new Vector2d(x, y)));
		}
	}
}
