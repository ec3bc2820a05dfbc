using System;
using BytePackage;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// The rules the 3-D views rest on: CameraState's projection and unprojection (GLProjections
    /// over the camera's matrices), its serialization, RotationChaser's two-step rotation, and
    /// chases that follow one another.
    /// </summary>
    public class CameraTests
    {
        static CameraState TurnedPerspectiveCamera()
        {
            var camera = new CameraState(false, new Size(640, 480), () => { });
            camera.Orientation.SetTarget(RotationChaser.RotateToDirAndUp(new Vector3d(1, 1, 1).Unitize(), new Vector3d(0, 0, 1)), true);
            return camera;
        }

        [Fact]
        public void ProjectedPointsUnprojectOntoTheirRay()
        {
            var camera = TurnedPerspectiveCamera();

            // The subject sits in the middle of the viewport, and a point projects back onto the
            // ray through its pixel.
            var centre = camera.Project(camera.Subject);
            Assert.Equal(320, centre.X, 6);
            Assert.Equal(240, centre.Y, 6);

            var point = new Vector3d(0.3, -0.2, 0.1);
            var ray = camera.UnprojectRay(camera.Project(point));
            var toPoint = point - ray.Origin;
            var along = ray.Direction.Unitize();
            Assert.True((toPoint - along * VectorExtensions.Dot(toPoint, along)).Length < 1e-6);
        }

        [Fact]
        public void CameraStateSurvivesItsOwnSerialization()
        {
            var camera = TurnedPerspectiveCamera();

            var back = CameraState.FromBytes(BytePack.Read(camera.Serialize().Pack()));

            Assert.Equal(camera.Direction, back.Direction);
            Assert.Equal(camera.Up, back.Up);
            var p = new Vector3d(0.4, 0.1, -0.3);
            Assert.Equal(camera.Project(p).X, back.Project(p).X, 6);
            Assert.Equal(camera.Project(p).Y, back.Project(p).Y, 6);
        }

        [Fact]
        public void RotationChaserEndsOnItsTargetAndPassesThroughPartialTurns()
        {
            var start = Matrix3.Identity();
            var target = RotationChaser.RotateToDirAndUp(new Vector3d(0, -1, 0), new Vector3d(1, 0, 0));
            var chaser = new RotationChaser(start, () => { }, () => { });
            chaser.Duration = TimeSpan.FromMilliseconds(50);

            chaser.SetTarget(target, false);
            chaser.TryAdvanceTowardTarget();
            var midway = chaser.Current;
            System.Threading.Thread.Sleep(80);
            chaser.TryAdvanceTowardTarget();

            Assert.True(chaser.IsComplete());
            foreach (var c in new[] { 1, 2, 3 })
            {
                Assert.True((Column(chaser.Current, c) - Column(target, c)).Length < 1e-9);
            }
            // Part way the frame stays a rotation (unit, orthogonal columns).
            Assert.Equal(1, midway.Column3.Length, 9);
            Assert.Equal(0, VectorExtensions.Dot(midway.Column2, midway.Column3), 9);

            // A jump straight to the target ends the move as a chase does: both completions run.
            int completions = 0;
            var jumper = new RotationChaser(start, () => { }, () => completions++);
            jumper.SetTarget(target, true, () => completions++);
            Assert.Equal(2, completions);
        }

        /// <summary>
        /// A chase set when another ends, as the histogram's held y rescale is, runs to its own
        /// end, and each completion runs once.
        /// </summary>
        [Fact]
        public void AChaseSetWhenAnotherEndsRunsToItsOwnEnd()
        {
            var chaser = new TargetChaser(0) { Duration = TimeSpan.FromMilliseconds(1) };
            int firstDone = 0, secondDone = 0;
            chaser.SetTarget(1, _ => { }, () => { firstDone++; chaser.SetTarget(2, _ => { }, () => secondDone++); });
            for (int i = 0; i < 100 && !chaser.IsComplete(); i++)
            {
                System.Threading.Thread.Sleep(5);
                chaser.TryAdvanceTowardTarget();
            }
            Assert.Equal(1, firstDone);
            Assert.Equal(1, secondDone);
            Assert.Equal(2, chaser.Current);
        }

        static Vector3d Column(Matrix3 m, int i) => i == 1 ? m.Column1 : i == 2 ? m.Column2 : m.Column3;
    }
}
