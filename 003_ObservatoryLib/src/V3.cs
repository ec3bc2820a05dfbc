/*
 * Three-axis form of V2. X, Y and Z may be different IReal types. Each operation calls the same
 * IReal method on every component and returns a new V3, and MakePoint wraps the point with a color
 * as a Point3.
 */
namespace ObservatoryLib {

    /// <summary>
    /// A 3-dimensional point.
    /// </summary>
    public struct V3<TX,TY,TZ> :IV3<V3<TX,TY,TZ>, TX,TY,TZ>, IVP<V3<TX,TY,TZ>, Point3<TX,TY,TZ>> 
        where TX : IReal<TX>
        where TY : IReal<TY>
        where TZ : IReal<TZ>
    {
        private TX _X;
        private TY _Y;
        private TZ _Z;
        public TX     X { get => _X; set => _X = value; }
        public TY     Y { get => _Y; set => _Y = value; }
        public TZ     Z { get => _Z; set => _Z = value; }

        /// <summary>
        /// Built fresh from the three Value readings on every access, so it matches
        /// GetNumericValue.
        /// </summary>
        public Vector3d Point {
            get =>  new Vector3d(_X.Value, _Y.Value, _Z.Value);
        }

        public V3(TX x, TY y, TZ z) {
            _X = x; _Y = y;  _Z = z;
        }

        /// <summary>
        /// Min and Max work on each component separately, so the result may take its X from this
        /// value and its Y from other.
        /// </summary>
        public V3<TX,TY,TZ> Min(V3<TX,TY,TZ> other)                     => new V3<TX,TY,TZ>(X.Min(other.X         ), Y.Min(other.Y         ), Z.Min(other.Z         ));
        public V3<TX,TY,TZ> Max(V3<TX,TY,TZ> other)                     => new V3<TX,TY,TZ>(X.Max(other.X         ), Y.Max(other.Y         ), Z.Max(other.Z         ));
        /// <summary>
        /// The same frac is passed to all three axes; each component moves toward its counterpart
        /// in other.
        /// </summary>
        public V3<TX,TY,TZ> FracToOther( V3<TX,TY,TZ> other, double frac) => new V3<TX,TY,TZ>(
                                                                                X.FracToOther(other.X, frac), 
                                                                                Y.FracToOther(other.Y, frac),
                                                                                Z.FracToOther(other.Z, frac));
        /// <summary>
        /// Requires all three components to match.
        /// </summary>
        public bool ValueEquals(V3<TX,TY,TZ> other)                     => X.ValueEquals(other.X) && Y.ValueEquals(other.Y) && Z.ValueEquals(other.Z);
        public V3<TX,TY,TZ> IncrementEpsilon(bool upDown)               => new V3<TX,TY,TZ>(X.IncrementEpsilon(  upDown ), Y.IncrementEpsilon(  upDown ), Z.IncrementEpsilon(  upDown ));
        public Vector3d GetNumericValue()                               => new Vector3d(X.Value, Y.Value, Z.Value);
        public V3<TX,TY,TZ> Sanitize(bool upDown, V3<TX,TY,TZ> other)   => new V3<TX,TY,TZ>(X.Sanitize(upDown, other.X), Y.Sanitize(upDown, other.Y), Z.Sanitize(upDown, other.Z));

        /// <summary>
        /// One nasty component is enough to make the whole point nasty.
        /// </summary>
        public bool IsNasty()                                           => X.IsNasty() || Y.IsNasty() || Z.IsNasty();
        /// <summary>
        /// Shows the components in X, Y, Z order inside parentheses, separated by '|', each
        /// formatted by its own ToString.
        /// </summary>
        public override string ToString()                               => "("+X+"|"+Y+"|"+Z+")";
        public Point3<TX, TY, TZ> MakePoint(IColor color) => new Point3<TX, TY, TZ>(this, color);
    }
}
