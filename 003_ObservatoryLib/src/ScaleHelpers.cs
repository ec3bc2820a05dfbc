/*
 * Maps 3D points between data, scaled and GL coordinates by running one TwoStepLinearConverter per
 * axis, and bundles the per-axis ranges and linear parameters into small structs. Each method
 * makes the same call on X, Y and Z and combines the answers: vectors and boxes are rebuilt from
 * the three results, and a boolean result is true when any axis reports true. All three axis
 * converters receive the sync object given to the constructor. ConversionRanges lets callers
 * compare ranges between updates, and ConversionParameters passes factors and offsets on as
 * single-precision Vector3 values.
 */
using System;
using System.Numerics;

namespace ObservatoryLib
{
	public class TwoStepLinearConverter3d : IConverter3d
	{
		TwoStepLinearConverter X;
		TwoStepLinearConverter Y;
		TwoStepLinearConverter Z;

		object _SyncBaton;

		public TwoStepLinearConverter3d(Vector3d min, Vector3d max, object syncBaton)
		{
			X = new TwoStepLinearConverter(syncBaton, min.X, max.X);
			Y = new TwoStepLinearConverter(syncBaton, min.Y, max.Y);
			Z = new TwoStepLinearConverter(syncBaton, min.Z, max.Z);

			_SyncBaton = syncBaton;
		}

		public ConversionRanges CurrentRanges()
		{
			return new ConversionRanges(X.CurrentRanges(), Y.CurrentRanges(), Z.CurrentRanges());
		}

		/// <summary>
		/// Per-axis factor and offset of the scaled-to-GL step (BToC), not of the whole data-to-GL
		/// map.
		/// </summary>
		public ConversionParameters GetConversionParameters()
		{
			return new ConversionParameters(X.GetParametersBToC(), Y.GetParametersBToC(), Z.GetParametersBToC());
		}

		public ConversionRanges Reset(Vector3d min, Vector3d max)
		{
			// All three axes are reset, and their new ranges are returned together.
			var x = X.Reset(min.X, max.X);
			var y = Y.Reset(min.Y, max.Y);
			var z = Z.Reset(min.Z, max.Z);

			return new ConversionRanges(x, y, z);
		}

		public bool MapToRange(RectangularSolid data, RectangularSolid gl)
		{
			// Each axis call is made and stored before the results are combined, so all three axes
			// are mapped even when the first one returns true.
			var rx = X.MapToRange(data.Min.X, data.Max.X, gl.Min.X, gl.Max.X);
			var ry = Y.MapToRange(data.Min.Y, data.Max.Y, gl.Min.Y, gl.Max.Y);
			var rz = Z.MapToRange(data.Min.Z, data.Max.Z, gl.Min.Z, gl.Max.Z);

			return rx || ry || rz;
		}

		public bool UpdateRange(Vector3d min, Vector3d max)
		{
			// As in MapToRange, every axis is updated before the results are ORed.
			var rx = X.UpdateDataRange(min.X, max.X);
			var ry = Y.UpdateDataRange(min.Y, max.Y);
			var rz = Z.UpdateDataRange(min.Z, max.Z);

			return rx || ry || rz;
		}

		/// <summary>
		/// Returns the ranges the given bounds would produce; willReset is true if any single axis
		/// would reset.
		/// </summary>
		public ConversionRanges PeekAtRanges(Vector3d min, Vector3d max, out bool willReset)
		{
			var x = X.PeekAtRange(min.X, max.X, out bool rx);
			var y = Y.PeekAtRange(min.Y, max.Y, out bool ry);
			var z = Z.PeekAtRange(min.Z, max.Z, out bool rz);

			var ret = new ConversionRanges(x, y, z);
			willReset = rx || ry || rz;

			return ret;
		}

		public Vector3d ToGlCoords(Vector3d data)
		{
			// AToC goes from data straight to GL; ToDataCoords uses CToA for the reverse.
			return new Vector3d(X.AToC(data.X), Y.AToC(data.Y), Z.AToC(data.Z));
		}

		public Vector3d ToDataCoords(Vector3d gl)
		{
			return new Vector3d(X.CToA(gl.X), Y.CToA(gl.Y), Z.CToA(gl.Z));
		}

		public RectangularSolid ToGlCoords(RectangularSolid data)
		{
			// Only the min and max corners are converted, and the box is rebuilt from those two
			// points.
			var min = ToGlCoords(data.Min);
			var max = ToGlCoords(data.Max);

			return RectangularSolid.FromMinMax(min, max);
		}

		public RectangularSolid ToDataCoords(RectangularSolid gl)
		{
			var min = ToDataCoords(gl.Min);
			var max = ToDataCoords(gl.Max);

			return RectangularSolid.FromMinMax(min, max);
		}

		public Vector3d ToScaledCoords(Vector3d data)
		{
			// AToB stops at the scaled step, with no GL mapping.
			return new Vector3d(X.AToB(data.X), Y.AToB(data.Y), Z.AToB(data.Z));
		}

		public Vector3 ToScaledCoordsF(Vector3d data)
		{
			// Same values as ToScaledCoords, narrowed to float for System.Numerics.
			return new Vector3((float)X.AToB(data.X), (float)Y.AToB(data.Y), (float)Z.AToB(data.Z));
		}
	}

	/// <summary>
	/// Per-axis snapshot of data, scaled and GL bounds, as returned by the converters.
	/// </summary>
	public struct ConversionRanges
	{
		public ConversionRange1D X;
		public ConversionRange1D Y;
		public ConversionRange1D Z;

		public ConversionRanges(ConversionRange1D x, ConversionRange1D y, ConversionRange1D z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3d DataMin
			=> new Vector3d(X.MinData, Y.MinData, Z.MinData);

		public Vector3d DataMax
			=> new Vector3d(X.MaxData, Y.MaxData, Z.MaxData);

		public RectangularSolid DataRange
			=> RectangularSolid.FromMinMax(DataMin, DataMax);

		/// <summary>
		/// True when any axis has different data or scaled bounds from other.
		/// </summary>
		public bool DataToScaleDiffer(ConversionRanges other)
		{
			return X.DataToScaleDiffer(other.X)
				|| Y.DataToScaleDiffer(other.Y)
				|| Z.DataToScaleDiffer(other.Z);
		}

		public bool ScaleToGlDiffer(ConversionRanges other)
		{
			return X.ScaleToGlDiffer(other.X)
				|| Y.ScaleToGlDiffer(other.Y)
				|| Z.ScaleToGlDiffer(other.Z);
		}

		public override string ToString()
		{
			return $"X: {X.ToString()} | Y: {Y.ToString()} | Z: {Z.ToString()}";
		}
	}

	public struct ConversionRange1D
	{
		public double MinData;
		public double MaxData;

		public double MinScaled;
		public double MaxScaled;

		public double MinGl;
		public double MaxGl;

		public ConversionRange1D(double minData, double maxData,
			double minScaled, double maxScaled,
			double minGl, double maxGl)
		{
			MinData = minData;
			MaxData = maxData;

			MinScaled = minScaled;
			MaxScaled = maxScaled;

			MinGl = minGl;
			MaxGl = maxGl;
		}

		/// <summary>
		/// Exact double comparison, so even a rounding-level difference counts as a change.
		/// </summary>
		public bool DataToScaleDiffer(ConversionRange1D other)
			=> MinData != other.MinData
				|| MaxData != other.MaxData
				|| MinScaled != other.MinScaled
				|| MaxScaled != other.MaxScaled;

		/// <summary>
		/// Scaled bounds are checked here and in DataToScaleDiffer, so a change in them makes both
		/// report true.
		/// </summary>
		public bool ScaleToGlDiffer(ConversionRange1D other)
			=> MinGl != other.MinGl
				|| MaxGl != other.MaxGl
				|| MinScaled != other.MinScaled
				|| MaxScaled != other.MaxScaled;

		public override string ToString()
		{
			// "g3" keeps three significant digits, so 0.123456 prints as "0.123".
			Func<double, string> sf = (d) => d.ToString("g3");

			return $"d: ({sf(MinData)},{sf(MaxData)}) " +
				$"s: ({sf(MinScaled)},{sf(MaxScaled)}) " +
				$"g: ({sf(MinGl)},{sf(MaxGl)}) ";
		}
	}

	public struct ConversionParameters
	{
		public ConversionParameters1D X;
		public ConversionParameters1D Y;
		public ConversionParameters1D Z;

		public ConversionParameters(ConversionParameters1D x, ConversionParameters1D y, ConversionParameters1D z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Doubles are cast to float, losing precision beyond about seven significant digits.
		/// </summary>
		public Vector3 Factors()
			=> new Vector3((float)X.Factor, (float)Y.Factor, (float)Z.Factor);

		public Vector3 Offsets()
			=> new Vector3((float)X.Offset, (float)Y.Offset, (float)Z.Offset);

		public override string ToString()
		{
			var f = Factors();
			var o = Offsets();

			return $"Factor: {f.ToString()}| Offset: {o.ToString()}";
		}
	}

	public struct ConversionParameters1D
	{
		/// <summary>
		/// Slope and intercept of one axis's linear map, as produced by GetParametersBToC.
		/// </summary>
		public double Factor;
		public double Offset;

		public ConversionParameters1D(double factor, double offset)
		{
			Factor = factor;
			Offset = offset;
		}
	}
}
