/*
 * Pairs two axis values, which may be different IReal types, into a 2D point. Each operation calls
 * the matching IReal method on X and on Y separately, then builds a new V2 from the results.
 * MakePoint attaches a color to give a Point2.
 */
namespace ObservatoryLib {

    public struct V2<TX,TY> :IV2<V2<TX,TY>, TX,TY>, IVP<V2<TX,TY>, Point2<TX,TY>> 
        where TX : IReal<TX>
        where TY : IReal<TY>
    {
        private TX _X;
        private TY _Y;
        public TX     X     {   get => _X;   set => _X = value;   }
        public TY     Y     {   get => _Y;   set => _Y = value;   }
        /// <summary>
        /// Built on each read from the components' Value, so it always equals GetNumericValue.
        /// </summary>
        public Vector2d Point  {   get =>  new Vector2d(_X.Value, _Y.Value);   } 

        public V2(TX x, TY y) {
            _X = x; _Y = y;
        }

        public V2<TX,TY> Min(V2<TX, TY> other)                      => new V2<TX,TY>(X.Min(other.X         ), Y.Min(other.Y         ));
        public V2<TX,TY> Max(V2<TX, TY> other)                      => new V2<TX,TY>(X.Max(other.X         ), Y.Max(other.Y         ));
        public V2<TX,TY> FracToOther( V2<TX, TY> other, double frac) => new V2<TX,TY>(X.FracToOther(other.X, frac), Y.FracToOther(other.Y, frac));
        /// <summary>
        /// True only when both components match by their own ValueEquals.
        /// </summary>
        public bool ValueEquals(V2<TX, TY> other)                   => X.ValueEquals(other.X) && Y.ValueEquals(other.Y);
        public V2<TX,TY> IncrementEpsilon(bool upDown)              => new V2<TX,TY>(X.IncrementEpsilon(  upDown ), Y.IncrementEpsilon(  upDown ));
        public Vector2d GetNumericValue()                           => new Vector2d(X.Value, Y.Value);
        public override string ToString()                           => "("+X+"|"+Y+")";
        /// <summary>
        /// other supplies each component's partner: X is paired with other.X, and Y with other.Y.
        /// </summary>
        public V2<TX,TY> Sanitize(bool upDown, V2<TX, TY> other)    => new V2<TX,TY>(X.Sanitize(upDown, other.X), Y.Sanitize(upDown, other.Y));
        /// <summary>
        /// True if either component reports IsNasty.
        /// </summary>
        public bool IsNasty()                                       => X.IsNasty() || Y.IsNasty();

        public Point2<TX, TY> MakePoint(IColor color) => new Point2<TX, TY>(this, color);

    }

}
