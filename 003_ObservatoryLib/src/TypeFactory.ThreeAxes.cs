/*
 * Groups three per-axis factories so one object can turn a Vector3d into a V3 and supply axis
 * marks for X, Y or Z. Each axis's mark source is taken from its factory once, at construction. It
 * is wrapped in an AxisMarksCache, and GetAxisMarks reuses that cache.
 */
using System;

namespace ObservatoryLib
{
    public class TypeFactory<TX, TY, TZ>
        where TX : IReal<TX>
        where TY : IReal<TY>
        where TZ : IReal<TZ>
    {
        public ITypeFactory<TX>                   X;
        public ITypeFactory<TY>                   Y;
        public ITypeFactory<TZ>                   Z;
        private readonly AxisMarksCache           _XAxis;
        private readonly AxisMarksCache           _YAxis;
        private readonly AxisMarksCache           _ZAxis;
        public TickSet GetAxisMarks(D3 axis, AxisMarkSpec spec) {
            switch(axis){
                case D3.X: return _XAxis.GetDemarcations(spec);
                case D3.Y: return _YAxis.GetDemarcations(spec);
                case D3.Z: return _ZAxis.GetDemarcations(spec);
                // Any D3 value other than X, Y or Z throws.
                default: throw new Exception("impossible axismarks3 because axis = " + axis.ToString());
            }
        }

        public TypeFactory() : this(new TypeFactory<TX>(),
                                    new TypeFactory<TY>(),
                                    new TypeFactory<TZ>()){}
        public TypeFactory(ITypeFactory<TX> x, 
                           ITypeFactory<TY> y, 
                           ITypeFactory<TZ> z) {
            X = x;
            Y = y;
            Z = z;
            // X, Y and Z must be assigned first because the caches are built from their
            // GetAxisMarks results. Assigning a new X later does not refresh _XAxis.
            _XAxis = new AxisMarksCache(X.GetAxisMarks());
            _YAxis = new AxisMarksCache(Y.GetAxisMarks());
            _ZAxis = new AxisMarksCache(Z.GetAxisMarks());
        }
        /// <summary>
        /// Each component goes through its own axis factory, so one Vector3d can become three
        /// values of different types.
        /// </summary>
        public V3<TX, TY, TZ> GetV3(Vector3d v) => new V3<TX, TY, TZ>(X.GetValue(v.X), Y.GetValue(v.Y), Z.GetValue(v.Z));

    }
}
