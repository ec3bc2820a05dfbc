/*
 * Helpers that map between data coordinates and screen pixels for a plot sync, and gather the
 * color range of its content. Data goes to pixels through the view's Converter (data to GL) and
 * then Camera.Project. Pixels come back by unprojecting onto the camera's subject plane and
 * converting back to data. The 2D overloads narrow 3D vectors to the right and up axes of the
 * camera's NearestBasis. The color helpers union the ColorMinMax of each IColorSyncable item and
 * stop when either bound is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public static class IPlotSyncExtensions
    {
        /// <summary>
        /// True when CompletedFrames is above zero, so it stays false until a frame has finished.
        /// </summary>
        public static bool RenderedOnce(this IPlotSyncBase sync)
        {
            return sync.CompletedFrames > 0;
        }

        /// <summary>
        /// Forwards one item to Add by way of LoneArray and passes the composition flag through
        /// unchanged.
        /// </summary>
        public static void AddItem(this IPlotSyncBase sync, ISyncable item, bool isOriginalComposition = false)
        {
            sync.Add(item.LoneArray(), isOriginalComposition);
        }

        public static Vector2d ToPixels<TP, TV>(this IPlotSync<TP, TV> sync, TP p)
            where TP : IPoint<TP, TV>
            where TV : IV<TV>
        {
            // Delegates to the sync's own vector overload, using only the point's Point vector.
            return sync.ToPixels(p.Point);
        }

        public static Vector2d ToPixels<TX, TY>(this IPlotSync<Point2<TX, TY>, V2<TX, TY>> sync, TX x, TY y)
            where TX : IReal<TX>
            where TY : IReal<TY>
        {
            return sync.ToPixels(new V2<TX, TY>(x, y));
        }

        public static Vector2d ToPixels(this IPlotSyncBase sync, Vector3d data)
        {
            // A raw numeric data vector is first converted to GL coordinates and only then
            // projected, because Project is given GL coordinates here.
            return sync.View.Camera.Project(sync.View.Converter.ToGlCoords(data));
        }

        public static Vector3d ToDataCoords<TP, TV>(this IPlotSync<TP, TV> sync, Vector2d pixel)
            where TP : IPoint<TP, TV>
            where TV : IV<TV>
        {
            // Inverse of ToPixels: the pixel is unprojected onto the camera's subject plane to get
            // a GL point, and the converter turns that point back into data. Depth therefore comes
            // from that plane, not from any item under the pixel.
            return sync.View.Converter.ToDataCoords(sync.View.Camera.UnProjectOntoSubjectPlane(pixel));
        }
        public static Vector3d ToDataCoords<TX, TY, TZ>(this IPlotSync<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> sync, Vector2d pixel)
            where TX : IReal<TX>
            where TY : IReal<TY>
            where TZ : IReal<TZ>
        {
            return sync.View.Converter.ToDataCoords(sync.View.Camera.UnProjectOntoSubjectPlane(pixel));
        }
        public static Vector2d ToDataCoords<TX, TY>(this IPlotSync<Point2<TX, TY>, V2<TX, TY>> sync, Vector2d pixel)
            where TX : IReal<TX>
            where TY : IReal<TY>
        {
            // Same unprojection as the 3D form, after which only the components along the nearest
            // basis' right and up axes are kept; this mirrors how PlotSync2 lays a 2D value onto
            // those axes.
            var v = sync.View.Converter.ToDataCoords(sync.View.Camera.UnProjectOntoSubjectPlane(pixel));
            var basis = sync.View.Camera.NearestBasis;
            return DimHelpers.GetComponents(v, basis.RightAxis, basis.UpAxis);
        }

        public static List<Vector2d> ToDataCoords<TX, TY>(this IPlotSync<Point2<TX, TY>, V2<TX, TY>> sync, RectangleF window)
            where TX : IReal<TX>
            where TY : IReal<TY>
        {
            // Corners come in the order top-left, bottom-left, top-right, bottom-right, and the
            // returned list keeps that order.
            return new List<Vector2d>() {
                new Vector2d(window.Left,window.Top),
                new Vector2d(window.Left,window.Bottom),
                new Vector2d(window.Right,window.Top),
                new Vector2d(window.Right,window.Bottom)
            }.Select(i => ToDataCoords<TX, TY>(sync, i)).ToList();
        }
        public static List<Vector3d> ToDataCoords<TX, TY, TZ>(this IPlotSync<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> sync, RectangleF window)
            where TX : IReal<TX>
            where TY : IReal<TY>
            where TZ : IReal<TZ>
        {
            return new List<Vector2d>() {
                new Vector2d(window.Left,window.Top),
                new Vector2d(window.Left,window.Bottom),
                new Vector2d(window.Right,window.Top),
                new Vector2d(window.Right,window.Bottom)
            }.Select(i => ToDataCoords<TX, TY, TZ>(sync, i)).ToList();
        }

        public static RectangularArea VisibleArea<TX, TY>(this IPlotSync<Point2<TX, TY>, V2<TX, TY>> sync)
            where TX : IReal<TX>
            where TY : IReal<TY>
        {
            // The visible data volume is flattened onto the plane of the nearest basis, with its
            // right axis as X and its up axis as Y.
            var cube = sync.View.VisibleVolumeData();
            var basis = sync.View.Camera.NearestBasis;
            var x = basis.RightAxis;
            var y = basis.UpAxis;
            return cube.ToArea(x, y);
        }


        public static double[] RelativeAxisScales(this IPlotSyncBase sync)
        {
            var converter = sync.View.Converter;
            var cube = sync.View.VisibleVolumeData();

            var min = converter.ToGlCoords(cube.Min);
            var max = converter.ToGlCoords(cube.Max);
            // Per axis, the data length is divided by the GL length. Example: side lengths (10, 2,
            // 5) over GL extents (2, 2, 2) give (5, 1, 2.5); after absolute values and division by
            // the largest this becomes (1, 0.2, 0.5), so the most stretched axis gets 1.
            var ratio = VectorExtensions.ComponentWiseDivide(cube.SideLengths, max - min);

            var scales = ratio
                .Components()
                .Select(i => Math.Abs(i))
                .ToArray();

            var max1 = scales.Max();
            for (var _ = 0; _ < scales.Length; _++) scales[_] /= max1;
            return scales;
        }


        public static void ResetColors(this IPlotSyncBase sync, IResetWaiter waiter = null)
        {
            var inputRange = sync
                            .ContentOfType<IColorSyncable>()
                            .Select(i => i.ColorMinMax())
                            .Union();
            // When no content reports a range, or either end is unknown, the current visible range
            // is left as it is.
            if (inputRange == null) return;
            if (inputRange.MinValue == null || inputRange.MaxValue == null) return;

            // Sanitize runs before the Value reads, and the waiter is handed on to
            // UpdateVisibleRange.
            inputRange = inputRange.Sanitize();
            sync.ColorConversion.UpdateVisibleRange(inputRange.MinValue.Value, inputRange.MaxValue.Value, waiter);
        }

        public static bool TryGetColorContentRange(this IPlotSyncBase sync, out Interval range)
        {
            var bounds = sync
                .ContentOfType<IColorSyncable>()
                .Select(i => i.ColorMinMax())
                .Union();

            // Gathers the range the same way as ResetColors but reports it instead of applying it;
            // on failure range is the default Interval and the method returns false.
            if (bounds == null || bounds.MinValue == null || bounds.MaxValue == null)
            {
                range = default(Interval);
                return false;
            }

            bounds = bounds.Sanitize();
            range = new Interval(bounds.MinValue.Value, bounds.MaxValue.Value);

            return true;
        }
    }
}
