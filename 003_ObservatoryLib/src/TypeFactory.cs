/*
 * Factories that turn raw doubles into Real or RealTime values, build bounds from them and supply
 * the axis tick generator for each type. TypeFactory<T> picks its conversion and tick generator by
 * T at run time and throws for any other type. The two-axis TypeFactory pairs an X and a Y factory
 * and puts each axis's tick generator behind an AxisMarksCache. Repeated requests with an
 * unchanged AxisMarkSpec then reuse the last TickSet.
 */
using System;

namespace ObservatoryLib
{
    public class TypeFactoryReal : ITypeFactory<Real>
    {
        public Real GetValue(double value)
        {
            return new Real(value);
        }

        public IAxisDemarcations GetAxisMarks()
        {
            return new RealAxisMarks();
        }

        public Bounds<Real> GetBounds(double min, double max)
        {
            return new Bounds<Real>(min, max);
        }
    }

    public class TypeFactoryTime : ITypeFactory<RealTime>
    {
        public RealTime GetValue(double value)
        {
            // The double is read as the numeric form of a time and converted back to a DateTime.
            return new RealTime(DataFormatExtensions.TimeValue(value));
        }

        public IAxisDemarcations GetAxisMarks()
        {
           return new RealTimeAxisMarks();
        }

        public Bounds<RealTime> GetBounds(double min, double max)
        {
            return new Bounds<RealTime>(GetValue(min), GetValue(max));
        }
    }

    public class TypeFactory<T> : ITypeFactory<T>
            where T : IReal<T>
    {
        /// <summary>
        /// Chosen once in the constructor, so an unsupported T throws as soon as the factory is
        /// created.
        /// </summary>
        Func<double, T> _GetValue;
        IAxisDemarcations _Marks;
        public TypeFactory()
        {            
            _GetValue = DecideGetValue();
        }

        public T GetValue(double v)
        {
            return _GetValue(v);
        }

        public Func<double, T> DecideGetValue()
        {
            Type t = typeof(T);
            if (t == typeof(Real))
            {
                // The cast through object is what lets a concrete struct be returned as the
                // generic T.
                return (d) => (T)(object)new Real(d);
            }
            else if (t == typeof(RealTime))
            {
                return (d) => (T)(object)new RealTime(DataFormatExtensions.TimeValue(d));
            }
            throw new Exception("Unknown type " + t.FullName);
        }

        public IAxisDemarcations GetAxisMarks()
        {
            // Built on the first call; later calls return the same instance.
            if (_Marks == null)
            {
                Type t = typeof(T);
                if (t == typeof(Real))
                {
                    _Marks = new RealAxisMarks();
                }
                else if (t == typeof(RealTime))
                {
                    _Marks = new RealTimeAxisMarks();
                }
                else
                {
                    throw new Exception("Unknown axis mark type: " + t.FullName);
                }
            }
            return _Marks;
        }

        public Bounds<T> GetBounds(double min, double max)
        {
            return new Bounds<T>(GetValue(min), GetValue(max));
        }
    }

    public class TypeFactory<TX,TY> 
        where TX : IReal<TX>
        where TY : IReal<TY>

    {
        public ITypeFactory<TX> X;
        public ITypeFactory<TY> Y;

        private readonly AxisMarksCache _XAxis;
        private readonly AxisMarksCache _YAxis;

        /// <summary>
        /// The parameterless form uses the generic factories, so TX and TY must each be Real or
        /// RealTime.
        /// </summary>
        public TypeFactory() : this(new TypeFactory<TX>(), new TypeFactory<TY>()) { }
        public TypeFactory(ITypeFactory<TX> x, ITypeFactory<TY> y)
        {
            X = x;
            Y = y;
            // Each axis has its own cache, so a request for one axis never replaces the cached
            // ticks of the other.
            _XAxis = new AxisMarksCache(X.GetAxisMarks());
            _YAxis = new AxisMarksCache(Y.GetAxisMarks());
        }


        public TickSet GetAxisMarks(D2 axis, AxisMarkSpec spec)
        {

            switch (axis)
            {
                case D2.X:
                    return _XAxis.GetDemarcations(spec);
                case D2.Y:
                    return _YAxis.GetDemarcations(spec);
                default:
                    throw new Exception("impossible axis marks because axis = " + axis.ToString());
            }
        }
        /// <summary>
        /// Converts each component with its own axis factory, for example a Real X from v.X and a
        /// RealTime Y from v.Y.
        /// </summary>
        public V2<TX, TY> GetV2(Vector2d v)
        {
            return new V2<TX, TY>(X.GetValue(v.X), Y.GetValue(v.Y));
        }
    }
    /// <summary>
    /// Compared with the default struct Equals, so a cache hit needs all five fields to match,
    /// including both TickSettings.
    /// </summary>
    public struct AxisMarkSpec
    {

        public readonly double Min;
        public readonly double Max;
        public readonly TickSettings Major;
        public readonly TickSettings Minor;
        public readonly int TargetCount;
        public AxisMarkSpec(double min, double max, TickSettings major, TickSettings minor, int targetCount)
        {
            Min = min;
            Max = max;
            Major = major;
            Minor = minor;
            TargetCount = targetCount;
        }
    }

    public class AxisMarksCache
    {
        /// <summary>
        /// Holds only the most recent result, so alternating between two specs recomputes every
        /// time.
        /// </summary>
        TickSet _Last;
        AxisMarkSpec _LastSpec;
        private readonly object _Baton = new object();
        private readonly IAxisDemarcations _Marks;
        public AxisMarksCache(IAxisDemarcations marks)
        {
            _Marks = marks;
        }

        public TickSet GetDemarcations(AxisMarkSpec spec)
        {
            // The lock makes the check, the computation and the update happen together, so
            // concurrent callers can't get a TickSet paired with the wrong spec.
            lock (_Baton)
            {
                // The null test covers the first call, when the default _LastSpec could equal the
                // requested spec.
                if (_Last == null || !_LastSpec.Equals(spec))
                {
                    _Last = _Marks.AllTicks(spec);
                    _LastSpec = spec;
                }
                return _Last;
            }
        }
    }
}
