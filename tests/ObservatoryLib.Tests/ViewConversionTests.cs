/*
 * Each test builds its own converter, view or camera, drives it through public calls and compares
 * the results within a tolerance, so no state is shared between tests. The conversion tests check
 * a round trip through GL coordinates and rebuild the renderer's factor-and-offset step by hand.
 * The view and camera tests need Synchronize calls between changing state and reading it back.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Data-to-GL conversion of the plot axes, the one-step zoom of a 2D view, and a camera tween
    /// run to its end.
    /// </summary>
    public class ViewConversionTests
    {
        [Fact]
        public void ConverterMapsDataRangeToGlAndBack()
        {
            var conversion = new TwoStepLinearConverter3d(new Vector3d(0, 0, 0), new Vector3d(10, 4, 2), new object());
            var data = RectangularSolid.FromMinMax(new Vector3d(2, -1, 0), new Vector3d(6, 3, 2));
            var gl = RectangularSolid.FromMinMax(new Vector3d(-1, -0.5, -0.25), new Vector3d(1, 0.5, 0.25));

            // X maps data 2..6 onto GL -1..1, a factor of 0.5 per unit, so data 2 gives -1 and
            // data 6 gives 1.
            conversion.MapToRange(data, gl);

            AssertNear(gl.Min, conversion.ToGlCoords(data.Min), 1e-12);
            AssertNear(gl.Max, conversion.ToGlCoords(data.Max), 1e-12);
            var point = new Vector3d(3, 0.5, 1.5);
            // Point X of 3 maps to -1 + 0.5 * (3 - 2) = -0.5, and converting back must return the
            // point unchanged.
            AssertNear(point, conversion.ToDataCoords(conversion.ToGlCoords(point)), 1e-12);
            // The renderer applies factor and offset to the scaled coordinates.
            var p = conversion.GetConversionParameters();
            var scaled = conversion.ToScaledCoords(point);
            // The factors and offsets are applied to the scaled coordinates, and the result must
            // match ToGlCoords.
            var rendered = new Vector3d(scaled.X * p.X.Factor + p.X.Offset, scaled.Y * p.Y.Factor + p.Y.Offset, scaled.Z * p.Z.Factor + p.Z.Offset);
            AssertNear(conversion.ToGlCoords(point), rendered, 1e-12);
        }

        [Fact]
        public void DeepZoomRebasesScaledCoordinatesSoFloatsStayPrecise()
        {
            var conversion = new TwoStepLinearConverter3d(new Vector3d(0, 0, 0), new Vector3d(1000, 1, 1), new object());
            var gl = RectangularSolid.FromMinMax(new Vector3d(-1, -1, -1), new Vector3d(1, 1, 1));

            // The test expects false for the 800-wide range and true only for the 0.001-wide one.
            Assert.False(conversion.MapToRange(RectangularSolid.FromMinMax(new Vector3d(100, 0, 0), new Vector3d(900, 1, 1)), gl));
            Assert.True(conversion.MapToRange(RectangularSolid.FromMinMax(new Vector3d(700, 0, 0), new Vector3d(700.001, 1, 1)), gl));

            // Float path of the renderer: the point three quarters across the tiny range.
            var p = conversion.GetConversionParameters();
            // 700.00075 lies three quarters across 700..700.001, so GL X is -1 + 0.75 * 2 = 0.5.
            // The float path is checked only to 3 decimals.
            var scaled = conversion.ToScaledCoordsF(new Vector3d(700.00075, 0.5, 0.5));
            Assert.Equal(0.5, scaled.X * p.Factors().X + p.Offsets().X, 3);
        }

        [Fact]
        public void WheelZoomStepShrinksVisibleAreaAboutItsCentre()
        {
            var view = new ViewingManager2d(new NamedLock("test"), RectangularArea.FromMinMax(0, 0, 10, 4), SignedAxisBasis.XpYp(), 800, 600);
            view.Synchronize();
            var before = view.VisibleAreaData();

            // A single zoom-in step with no anchor must keep the centre and divide both side
            // lengths by ZoomStep.
            view.Zoom(true, null, null, true);
            view.Synchronize();
            var after = view.VisibleAreaData();

            Assert.Equal(before.Center.X, after.Center.X, 9);
            Assert.Equal(before.Center.Y, after.Center.Y, 9);
            Assert.Equal(before.SideLengths.X / CameraState.ZoomStep, after.SideLengths.X, 9);
            Assert.Equal(before.SideLengths.Y / CameraState.ZoomStep, after.SideLengths.Y, 9);
        }

        [Fact]
        public void HeightTweenReachesDestinationAndCompletesOnce()
        {
            var camera = new CameraState(false, new Size(800, 600), () => { });
            // The tween must change SubjectDistance while leaving this value as it was.
            var visibleHeight = camera.ZoomInvariant;
            var tweens = new TweenManager(new object(), false);
            int completions = 0;
            var tween = camera.TweenHeightZoomInvariant(camera.SubjectDistance, CameraState.CamHighEnough);
            tween.OnComplete += () => completions++;
            tweens.Enqueue(tween);

            var clock = Stopwatch.StartNew();
            // The loop polls every 10 ms and stops after 10 seconds, so a tween that never ends
            // fails the test instead of hanging it.
            while (tweens.IsActive && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                tweens.Synchronize();
                Thread.Sleep(10);
            }
            tweens.Synchronize();

            Assert.False(tweens.IsActive);
            Assert.Equal(CameraState.CamHighEnough, camera.SubjectDistance);
            Assert.Equal(visibleHeight, camera.ZoomInvariant, 9);
            // OnComplete must fire exactly once, even after the extra Synchronize call.
            Assert.Equal(1, completions);
        }

        private static void AssertNear(Vector3d expected, Vector3d actual, double tolerance)
        {
            // The check uses the Euclidean length of the difference, not a per-component test.
            Assert.True((expected - actual).Length <= tolerance, "expected " + expected + " but got " + actual);
        }
    }
}
