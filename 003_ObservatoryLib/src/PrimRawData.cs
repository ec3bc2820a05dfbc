/*
 * Small value types used when building GPU data: vertex-index records for points, lines and
 * triangles, two ways of packing a double into four floats, and records for GL limits, the GL
 * version and the number of vertices per primitive kind. Both packing schemes give entry n of an
 * array the four floats starting at 4n. Instead of storing positive infinity, negative infinity or
 * NaN, they write marker values. GLLimits.QueryAliasedPointSizeRange is a process-wide switch that
 * PlatformBase.Init turns off on macOS.
 */
using System;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public struct PointElement {
        public readonly int P1;

        public PointElement(int p1) {
            P1 = p1;
        }
    }

    public struct LineElements {
        public readonly int P1;
        public readonly int P2;

        public LineElements(int p1, int p2) {
            P1 = p1;
            P2 = p2;
        }

        public override string ToString() {
            return $"{P1} -> {P2}";
        }
    }

    public struct TriElements {
        public readonly int P1;
        public readonly int P2;
        public readonly int P3;

        public TriElements(int p1, int p2, int p3) {
            P1 = p1;
            P2 = p2;
            P3 = p3;
        }
    }

    public struct GlTexColor
    {
        public float R, G, B, A;
        /// <summary>
        /// Writes value into slots 4n to 4n+3 of target as R, G, B, A, so target must hold at least
        /// 4*(ordinalIndex+1) floats. Ordinary numbers give R = 0, or 0.4 when negative, with G =
        /// value and B = 1; for example -2.5 becomes [0.4, -2.5, 1, 1]. The markers 0.1, 0.2 and
        /// 0.3 in R stand for +inf, -inf and NaN, and in those cases only R and A are written.
        /// </summary>
        public static void Serialize(double value, ref float[] target, int ordinalIndex)
        {
            // float alignment
            int i = 4 * ordinalIndex; // ordinarIndex
            var asFloat = (float)value;

            target[i + 3] = 1.0f;
            // The test uses the float cast, so a finite double beyond float range, such as 1e300,
            // is stored as the +inf marker.
            if (float.IsPositiveInfinity(asFloat))
            { target[i] = 0.1f; return; }
            if (float.IsNegativeInfinity(asFloat))
            { target[i] = 0.2f; return; }
            if (float.IsNaN(asFloat))
            { target[i] = 0.3f; return; }

            if (value < 0)
                target[i] = 0.4f;
            else
                target[i] = 0.0f;
            target[i + 1] = (float)value;
            target[i + 2] = 1.0f;
        }

        public static float[] Serialize(double[] values)
        {
            // This should be used for vertex data
            var total = new float[values.Length * 4];

            for (int n = 0; n < values.Length; n++)
            {
                Serialize(values[n], ref total, n);
            }
            return total;
        }

        /// <summary>
        /// Inverts Serialize by comparing R with the same float literals it wrote; for [0.4, -2.5,
        /// 1] it returns -2.5 / 1 = -2.5.
        /// </summary>
        public static double Value(float r, float g, float b)
        {
            if (r == (float)0.1)
                return double.PositiveInfinity;
            if (r == (float)0.2)
                return double.NegativeInfinity;
            if (r == (float)0.3)
                return double.NaN;

            // G already holds the signed value, as the shader reads it; R = 0.4 only marks it
            // negative.
            return g / b;
        }
    }

    public struct GLColor
    {
        /// <summary>
        /// Codes start at 1 so that G = 0 means an ordinary number.
        /// </summary>
        public enum Special : int {
            PosInf = 1,
            NegInf,
            NaN
        }

        public enum Type
        {
            Flat = 0,
            Numeric
        }

        public float R, G, B, A;
        public float[] GetComponents()
        {
            return new float[] { R, G, B, A };
        }

        /// <summary>
        /// Scales each 0–255 channel to the range 0 to 1; for example 128 becomes about 0.502.
        /// </summary>
        public GLColor(Color color)
        {
            R = color.R / 255.0f;
            G = color.G / 255.0f;
            B = color.B / 255.0f;
            A = color.A / 255.0f;
        }

        public static float NumericRedChannelValue() { return float.NaN; }

        /// <summary>
        /// NaN never compares equal to itself, so the NaN marker needs the IsNaN check; the final
        /// comparison matters only if the marker becomes an ordinary number.
        /// </summary>
        public static bool IsNumericRedChannel(float value)
        {
            if (float.IsNaN(value) && float.IsNaN(NumericRedChannelValue()))
                return true;

            return value == NumericRedChannelValue();
        }

        /// <summary>
        /// Numeric form: R holds the NaN marker, G holds the Special code (0 for ordinary values)
        /// and B holds the value itself, so B stays 0 for infinities and NaN.
        /// </summary>
        public GLColor(double value)
        {
            R = NumericRedChannelValue();
            A = 1;
            B = 0; // B is used on the backend as a value multiplier; this breaks the normal "not not being able to use BLUE switch on if RED is numeric"
            var newValue = (float)value;

            if (float.IsPositiveInfinity(newValue)) { G = (float)Special.PosInf; return;  }
            if (float.IsNegativeInfinity(newValue)) { G = (float)Special.NegInf; return; }
            if (float.IsNaN(newValue)) { G = (float)Special.NaN; return; }

            G = 0;
            B = newValue;
        }

        /// <summary>
        /// Unlike the constructor, this writes R = 0 rather than the NaN marker; G gets the Special
        /// code or 0, and B gets the float value. For example, +inf at index 1 writes slots 4, 5
        /// and 7 as 0, 1 and 1, and leaves slot 6 as it was (0 in a new array).
        /// </summary>
        public static void Serialize(double value, ref float[] target, int ordinalIndex)
        {
            // float alignment
            int i = 4 * ordinalIndex; // ordinarIndex
            var asFloat = (float)value;

            target[i + 0] = 0;
            target[i + 3] = 1.0f;

            if (float.IsPositiveInfinity(asFloat))
            { target[i + 1] = 1; return; }
            if (float.IsNegativeInfinity(asFloat))
            { target[i + 1] = 2; return; }
            if (float.IsNaN(asFloat))
            { target[i + 1] = 3; return; }

            target[i + 1] = 0;
            target[i + 2] = asFloat;
        }

        public static float[] Serialize(double[] values)
        {
            var total = new float[values.Length * 4];

            for (int n = 0; n < values.Length; n++)
            {
                Serialize(values[n], ref total, n);
            }
            return total;
        }

        public static float[] Serialize(double value)
        {
            return Serialize(new double[] { value });
        }

        public Type ColorSpecType
        {
            get
            {
                if (IsNumericRedChannel(R))
                    return Type.Numeric;
                else
                    return Type.Flat;
            }
        }

        public Color? FlatColor
        {
            get
            {
                // Flat colours are scaled back to 0–255 with rounding, so 0.502 × 255 = 128.01
                // gives 128 again.
                if (IsNumericRedChannel(R))
                    return null;
                else
                    return Color.FromArgb((int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
            }
        }
    }

    public class GLLimits
    {
        public static bool QueryAliasedPointSizeRange = true;

        public readonly int MaxRenderBufferSize;
        public readonly IntPair MaxViewportDims;
        public readonly int MaxVertexAttributes;
        public readonly int MaxTextureSize;
        public readonly IntPair PointSizeRange;
        public readonly IntPair AliasedPointSizeRange;

        public GLLimits(int maxRender, IntPair maxViewport, int maxVertexAtt, int maxTextureSize, IntPair psRange, IntPair apsRange) {
            MaxRenderBufferSize = maxRender;
            MaxViewportDims = maxViewport;
            MaxVertexAttributes = maxVertexAtt;
            MaxTextureSize = maxTextureSize;
            PointSizeRange = psRange;
            AliasedPointSizeRange = apsRange;
        }

        public override string ToString() {
            return $"MaxRenderBufferSize: {MaxRenderBufferSize} | MaxViewportDims: {MaxViewportDims} | MaxVertexAttributes: {MaxVertexAttributes} | MaxTextureSize: {MaxTextureSize} | PointSizeRange: {PointSizeRange} | AliasedPointSizeRange: {AliasedPointSizeRange}";
        }
    }

    public struct GLVersion
    {
        const double MinModernGlVersion = 3.3;
        public double GL;
        public double SL;
        public bool IsWeb;

        public GLVersion(double gl, double sl, bool isWeb)
        {
            GL = gl;
            SL = sl;
            IsWeb = isWeb;
        }

        /// <summary>
        /// Web contexts count as modern whatever GL says; otherwise 3.0 is not modern, while 3.3
        /// and above are.
        /// </summary>
        public bool IsModern => IsWeb || GL >= MinModernGlVersion;

        public override string ToString()
        {
            // The doubles are formatted with the current culture, so the decimal separator can
            // vary.
            return GL + "|" + SL;
        }
    }

    public static class IPrimitiveExtensions {
        /// <summary>
        /// Any PrimType other than the four listed throws.
        /// </summary>
        public static int GetNumberVertsPerElement(this PrimType p)
        {
            switch (p)
            {
                case PrimType.Points: return 1;
                case PrimType.Lines: return 2;
                case PrimType.Tris: return 3;
                case PrimType.TriFan: return 4;
                default:
                    throw new Exception("Unknown prim type");
            }
        }
    }
}
