/*
 * Holds sampled values for one histogram and bins them on request through BinnedValues.Calculate.
 * HistogramDisplayInfo carries the face color, edge color and edge thickness, and raises Updated
 * whenever one of those is set.
 */
using ObservatoryLib.Drawing;
using System;
using System.Linq;

namespace ObservatoryLib
{
    public class Histogram : IHistogram
    {
        public double[] Source;
        public HistogramDisplayInfo Settings { get; private set; }



        public Histogram(double[] source, HistogramDisplayInfo settings)
        {
            // Values rejected by ObsMath.IsOK are dropped once here, so NumPoints, the min, the
            // max and the binning all see only the kept values.
            Source = source.Where(i => ObsMath.IsOK(i)).ToArray();
            Settings = settings;
        }

       public bool HasPoints 
       {
            get
            {
                return Source.Length != 0;
            }
       }

        public bool IsAllIntegers()
        {
            if (HasPoints)
            {
                // Uses the remainder by 1, so 3.0 counts as an integer; an empty source reports
                // false.
                return Source.All(i => i % 1 == 0);
            }
            return false;
        }

        public BinnedValues GetBinnedValues(BinSpec spec)
        {
            return BinnedValues.Calculate(Source, spec);
        }

        public int NumPoints
        {
            get
            {
                return Source.Length;
            }
        }

        /// <summary>
        /// Recomputed on every read; LINQ Min and Max throw on an empty source, so check HasPoints
        /// first.
        /// </summary>
        public double MinX { get => Source.Min(); }
        public double MaxX { get => Source.Max(); }
    }

   

    public class HistogramDisplayInfo
    {
        Color _FaceColor;
        Color _EdgeColor;
        double _EdgeThickness;

        public Color FaceColor
        {
            get
            {
                return _FaceColor;
            }
            set
            {
                _FaceColor = value;
                OnUpdated();
            }
        }

        public Color EdgeColor
        {
            get
            {
                return _EdgeColor;
            }
            set
            {
                _EdgeColor = value;
                OnUpdated();
            }
        }

        public double EdgeThickness
        {
            get
            {
                return _EdgeThickness;
            }
            set
            {
                _EdgeThickness = value;
                OnUpdated();
            }
        }

        /// <summary>
        /// Raised by each property setter even when the new value equals the old; the constructors
        /// do not raise it.
        /// </summary>
        public event Action Updated;
        private void OnUpdated()
        {
            if (Updated != null)
            {
                Updated();
            }
        }

        public HistogramDisplayInfo(Color faceColor, Color edgeColor, double edgeThickness)
        {
            _FaceColor = faceColor;
            _EdgeColor = edgeColor;
            _EdgeThickness = edgeThickness;
        }

        /// <summary>
        /// Copies only the three values; handlers subscribed to the other instance's Updated are
        /// not carried over.
        /// </summary>
        public HistogramDisplayInfo(HistogramDisplayInfo other)
        {
            _FaceColor = other._FaceColor;
            _EdgeColor = other._EdgeColor;
            _EdgeThickness = other._EdgeThickness;

        }


        public static HistogramDisplayInfo Default()
        {
            return new HistogramDisplayInfo(Colors.Gray, Colors.Black, 2);
        }

        public static HistogramDisplayInfo FromColor(Color color)
        {
            // Edge and face use the same color.
            Color ec = color;
            return new HistogramDisplayInfo(color, ec, 2);
        }
    }

   
}
