/*
 * Animates an orientation matrix from its current value toward a target by splitting the move into
 * two axis-angle rotations, and offers static helpers that build or turn orientation matrices and
 * convert between directions and spherical angles. A non-immediate SetTarget asks ObsMath for the
 * two axes and angles, stores them in fields, and hands the target to the base chaser, whose
 * MakeFractional calls turn StartedAt by the same fraction of both angles. Every update runs the
 * caller's callback and, each tenth time, rescales Current. Both completion paths run the optional
 * per-call action before the constructor's completion action.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObservatoryLib
{
	public class RotationChaser : TargetChaser<Matrix3>
	{
		/// <summary>
		/// Axes and angles of the two-part rotation from start to target; MakeFractional reads
		/// them, so SetTarget stores them before starting the base chase.
		/// </summary>
		Vector3d _Axis1;
		Vector3d _Axis2;

		double _Angle1;
		double _Angle2;

		Action _OnUpdated;
		Action _OnCompleteAlways;

		/// <summary>
		/// Counts updates since Current was last rescaled; on reaching MaxRotationForRenormalize
		/// (10) it rescales and goes back to 0.
		/// </summary>
		int _RenormalizePressure = 0;
		const int MaxRotationForRenormalize = 10;

		public RotationChaser(Matrix3 initial, Action onUpdated, Action onComplete)
			: base(initial)
		{
			_OnCompleteAlways = onComplete;

			// Wraps the caller's callback so that repeated small rotations get their column
			// lengths restored every tenth update.
			_OnUpdated = () =>
			{
				onUpdated();

				_RenormalizePressure += 1;
				if (_RenormalizePressure >= MaxRotationForRenormalize)
				{
					Current = ReNormalize(Current);
					_RenormalizePressure = 0;
				}
			};
		}

		/// <summary>
		/// The renderer will call this as the vrp and its associated vectors move
		/// </summary>
		public void Rotate(Func<Matrix3, Matrix3> getDest, bool goNow)
		{
			// Builds the new destination from Target rather than Current, so several calls made
			// before a move ends build on each other.
			var dest = getDest(Target.Copy());
			SetTarget(dest, goNow);
		}

		/// <summary>
		/// Create a transition matrix between two directions
		/// </summary>
		public void SetTarget(Vector3d direction, bool goImmediately)
		{
			// Keeps the target's second column as the up vector, so only the viewing direction
			// changes.
			var oldUp = Target.Copy().Column2;

			SetTarget(direction, oldUp, goImmediately);
		}

		public void SetTarget(Vector3d pos, Vector3d up, bool goImmediately)
		{
			// Columns become up×pos, up and pos; up is used as given and is not made perpendicular
			// to pos here.
			var z = VectorExtensions.Cross(up, pos);
			var mat = new Matrix3(z.X, up.X, pos.X,
				z.Y, up.Y, pos.Y,
				z.Z, up.Z, pos.Z);

			SetTarget(mat, goImmediately);
		}

		public void SetTarget(Matrix3 target, bool goImmediately, Action alsoOnComplete = null)
		{
			// Both ends are rescaled before the rotation is split, so column length error does not
			// enter the computed axes and angles.
			target = ReNormalize(target);
			Current = ReNormalize(Current);

			// Immediate path: jumps to the target, fires the update once, then the per-call
			// action, then the always action.
			if (goImmediately)
			{
				SetState(target);
				_OnUpdated();
				if (alsoOnComplete != null)
					alsoOnComplete();
				_OnCompleteAlways();
				return;
			}

			ObsMath.RotateMatrixFromStartToFinish(Current, target,
				out Vector3d Axis1, out Vector3d Axis2, out double Angle1, out double Angle2);

			_Axis1 = Axis1;
			_Angle1 = Angle1;
			_Axis2 = Axis2;
			_Angle2 = Angle2;

			// The matrix passed to the step callback is ignored; completion runs alsoOnComplete
			// first, then the constructor's action.
			SetTarget(target, (m) => _OnUpdated(), () =>
			{
				if (alsoOnComplete != null)
					alsoOnComplete();

				_OnCompleteAlways();
			});
		}

		protected override Matrix3 MakeFractional(double frac)
		{
			// frac scales both angles: at 0 the result is StartedAt, and at 1 both full rotations
			// are applied, first about _Axis1, then about _Axis2.
			return StartedAt
				.RotateAboutAxis(_Axis1, _Angle1 * frac)
				.RotateAboutAxis(_Axis2, _Angle2 * frac);
		}

		#region Various cardinal rotations
		/// <summary>
		/// Flip the given matrix about the X axis (reverse Y and Z axes and their orientations)
		/// </summary>
		public static Matrix3 Rotate180(Matrix3 target)
		{
			var x = target.Column1;
			var y = target.Column2;
			var z = target.Column3;

			// Negating the second and third columns is a 180° turn about the first column.
			return new Matrix3(x, -y, -z);
		}

		public static Matrix3 Rotate180LeftRight(Matrix3 target)
		{
			var x = target.Column1;
			var y = target.Column2;
			var z = target.Column3;

			// Negating the first and third columns is a 180° turn about the second column.
			return new Matrix3(-x, y, -z);
		}

		public static Matrix3 RotateAboutUpAxis(Matrix3 target, double theta)
		{
			return target.RotateAboutAxis(target.Column2, theta);
		}

		public static Matrix3 RotateRight(Matrix3 target)
		{
			var x = target.Column1;
			var y = target.Column2;
			var z = target.Column3;

			// A 90° turn about the third column: the negated old second column becomes the first,
			// and the old first becomes the second.
			var newX = -1 * y;
			var newY = x;
			var newZ = z;

			return new Matrix3(newX, newY, newZ);
		}

		public static Matrix3 RotateLeft(Matrix3 target)
		{
			var x = target.Column1;
			var y = target.Column2;
			var z = target.Column3;

			var newX = y;
			var newY = -1 * x;
			var newZ = z;

			return new Matrix3(newX, newY, newZ);
		}
		#endregion

		public static Matrix3 RotateRelative(Matrix3 target, double theta, double phi)
		{
			double currTheta = theta;
			double currPhi = phi;
			Matrix3 toTransform = target;
			// phi tips about the target's first column; theta then turns about the cardinal vector
			// that NearestCardinalVector picks for the original second column.
			var ret = toTransform.RotateAboutAxis(target.Column1, currPhi);
			// stop rolling, keep theta angle constant.
			// the anchor vector is the eta vector of the target
			var vec = target.Column2.NearestCardinalVector();
			ret = ret.RotateAboutAxis(vec, currTheta);

			return ReNormalize(ret);
		}

		/// <summary>
		/// Now Obsolete in favor of RotateRelative Method.
		/// </summary>
		public static Matrix3 RotateAndPreserveUp(Matrix3 start, double theta, double phi, Vector3d up)
		{
			Matrix3 toTransform = start;
			var ret = toTransform.RotateAboutAxis(start.Column1, phi);

			ret = ret.RotateAboutAxis(up, theta);

			return ReNormalize(ret);
		}

		public static Matrix3 RotateToDirAndUp(Vector3d pos, Vector3d up)
		{
			var x = VectorExtensions.Cross(up, pos);
			// Recomputes up as pos×x so it ends perpendicular to both pos and x.
			up = VectorExtensions.Cross(pos, x);

			return new Matrix3(x, up, pos);
		}

		public static Matrix3 RotateToDir(Matrix3 target, Vector3d pos)
		{
			var up = target.Column2;
			var x = VectorExtensions.Cross(up, pos);

			return new Matrix3(x, up, pos);
		}

		/// <summary>
		/// Theta is longitude, phi is colatitude
		/// </summary>
		public static Vector3d DirectionForThetaPhi(double theta, double phi)
		{
			// Example: theta 0, phi π/2 gives (1, 0, 0); phi 0 gives (0, 0, 1) for any theta.
			var x = Math.Sin(phi) * Math.Cos(theta);
			var y = Math.Sin(phi) * Math.Sin(theta);
			var z = Math.Cos(phi);

			return new Vector3d(x, y, z);
		}

		/// <summary>
		/// returns x: theta, longitude, y: phi, colatitude
		/// </summary>
		public static Vector2d ThetaPhiForDirection(Vector3d dir)
		{
			dir = VectorExtensions.Unitize(dir);

			// cos(phi) = z
			double phi = Math.Acos(dir.Z);
			// Atan2 gives theta in (−π, π]; for (0, 1, 0) theta is π/2 and phi is π/2.
			double theta = Math.Atan2(dir.Y, dir.X);

			return new Vector2d(theta, phi);
		}

		/// <summary>
		/// Only scales each column to unit length; the angles between columns stay as they are.
		/// </summary>
		static Matrix3 ReNormalize(Matrix3 c)
		{
			var x = VectorExtensions.Unitize(c.Column1);
			var y = VectorExtensions.Unitize(c.Column2);
			var z = VectorExtensions.Unitize(c.Column3);
			return new Matrix3(
				x.X, y.X, z.X,
				x.Y, y.Y, z.Y,
				x.Z, y.Z, z.Z);
		}
	}
}
