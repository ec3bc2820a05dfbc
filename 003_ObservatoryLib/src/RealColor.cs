/*
 * A color that is either a flat Color or a numeric value mapped through an IColorConverter when
 * drawn. HasValue is true exactly when no flat color is set, and the combining methods branch on
 * it. Two numeric colors combine arithmetically, and in most cases a numeric side wins over a flat
 * one. Two flat colors keep this instance's color. Equality and ordering only match numeric with
 * numeric or flat with flat.
 */
using System.Linq;
using System;


using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class RealColor : IColor
    {
        /// <summary>
        /// When set, it takes precedence over Value; the Color constructor sets only this, leaving
        /// Value at 0.
        /// </summary>
        public Color? FlatColor;
        public double Value { get; set; }
        public bool HasValue { get { return !FlatColor.HasValue; } }
        public RealColor(double value)
        {
            Value = value;
        }

        public RealColor(Color flatColor)
        {
            FlatColor = flatColor;
        }

        /// <summary>
        /// A flat color becomes a GLColor directly; otherwise the converter maps the numeric Value.
        /// </summary>
        public GLColor GetColor(IColorConverter color)
        {
            if (FlatColor.HasValue)
            {
                return new GLColor(FlatColor.Value);
            }
            else
            {
                return color.GetColor(Value);
            }
        }

        /// <summary>
        /// Only another RealColor takes part; with any other IColor, this instance is the result,
        /// and the same holds for Max.
        /// </summary>
        public IColor Min(IColor other)
        {
            if (other is RealColor)
            {
                return Min(other as RealColor);
            }
            else
            {
                return this;
            }
        }

        public IColor Max(IColor other)
        {
            if (other is RealColor)
            {
                return Max(other as RealColor);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Numeric colors print as C= followed by the number, for example C=0.5; flat colors print
        /// the Color's own text.
        /// </summary>
        public override string ToString()
        {
            if (HasValue)
            { return "C=" + Value.ToString(); }
            else
            {
                return FlatColor.Value.ToString();
            }
        }

        public bool ValueEquals(IColor other)
        {
            return (other is RealColor && ValueEquals(other as RealColor));
        }

        /// <summary>
        /// If other is numeric, a numeric this interpolates (2 toward 6 at frac 0.25 gives 3) and a
        /// flat this jumps straight to other's value. A flat or non-RealColor other leaves this
        /// unchanged.
        /// </summary>
        public IColor FracToOther(IColor other, double frac)
        {
            if ((other is RealColor) && (other as RealColor).HasValue)
            {
                var o = (other as RealColor).Value;
                if (HasValue)
                {
                    return new RealColor(Value + frac * (o - Value));
                }
                else
                {
                    return new RealColor(o);
                }
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Two numeric colors give the smaller value, and if only one side is numeric that instance
        /// is returned. Two flat colors give a new flat copy of this color, ignoring other's flat
        /// color.
        /// </summary>
        public RealColor Min(RealColor other)
        {
            if (other.HasValue && HasValue)
            {
                return new RealColor(Math.Min(Value, other.Value));
            }
            else if (HasValue)
            {
                return this;
            }
            else if (other.HasValue)
            {
                return other;
            }
            else
            {
                return new RealColor(FlatColor.Value);
            }
        }

        /// <summary>
        /// Mirrors Min, taking the larger value when both are numeric.
        /// </summary>
        public RealColor Max(RealColor other)
        {
            if (other.HasValue && HasValue)
            {
                return new RealColor(Math.Max(Value, other.Value));
            }
            else if (HasValue)
            {
                return this;
            }
            else if (other.HasValue)
            {
                return other;
            }
            else
            {
                return new RealColor(FlatColor.Value);
            }
        }

        /// <summary>
        /// Unlike the IColor overload, a flat other with a numeric this returns a new numeric copy
        /// rather than this, and two flat colors give a copy of this flat color.
        /// </summary>
        public RealColor FracToOther(RealColor other, double frac)
        {
            if (other.HasValue && HasValue)
            {
                return new RealColor(Value + frac * (other.Value - Value));
            }
            else if (other.HasValue)
            {
                return new RealColor(other.Value);
            }
            else if (HasValue)
            {
                return new RealColor(Value);
            }
            else
            {
                return new RealColor(FlatColor.Value);
            }
        }

        /// <summary>
        /// A flat color has no number to move, so it is replaced by a numeric 0.5 or -0.5; a
        /// numeric color moves by 0.5.
        /// </summary>
        public IColor IncrementEpsilon(bool upDown)
        {
            if (!HasValue)
            {
                if (upDown)
                { return new RealColor(.5); }
                else
                {
                    return new RealColor(-.5);
                }
            }
            else
            {
                if (upDown)
                {
                    return new RealColor(Value + .5);
                }
                else
                {
                    return new RealColor(Value - .5);
                }
            }
        }

        /// <summary>
        /// Numeric colors match by exact value and flat colors by equal Color; a numeric color
        /// never equals a flat one.
        /// </summary>
        public bool ValueEquals(RealColor other)
        {
            if (other.HasValue && HasValue && other.Value == Value)
            {
                return true;
            }
            if (!other.HasValue && !HasValue && other.FlatColor.Value == FlatColor.Value)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Flat colors are never nasty; only a numeric Value is checked with ObsMath.IsOK.
        /// </summary>
        public bool IsNasty()
        {
            return HasValue && !ObsMath.IsOK(Value);
        }

        public static implicit operator RealColor(Color color)
        {
            return new RealColor(color);
        }

        public static implicit operator RealColor(double color)
        {
            return new RealColor(color);
        }

        /// <summary>
        /// Nudges only when other is an equal RealColor; a flat color equal to other therefore
        /// becomes numeric 0.5 or -0.5.
        /// </summary>
        public IColor Sanitize(bool upDown, IColor other)
        {
            if (ValueEquals(other))
            {
                return IncrementEpsilon(upDown);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// If either side is flat the pair compares as equal, so flat colors never order before or
        /// after anything.
        /// </summary>
        public int CompareTo(IColor other)
        {
            if (!HasValue || !other.HasValue)
            {
                return 0;
            }
            if (Value == other.Value)
            {
                return 0;
            }
            if (Value > other.Value)
            {
                return 1;
            }
            return -1;
        }
    }
}
