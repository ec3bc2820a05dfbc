/*
 * Histogram variant of the two-axis camera man: X comes from the item ranges, but Y is rebuilt to
 * run from 0 to the tallest histogram peak plus two standard deviations. The override applies on
 * GetRecommendation, whereas subscriber notifications use the base computation.
 */
using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Class to decide where the camera should be.
    /// </summary>
    /// <typeparam name="TX"></typeparam>
    public class HistCameraMan<TX> : CameraMan2<TX, Real> where TX : struct, IReal<TX>
    {
        public HistCameraMan(IEnumerable<IPhysicalSyncable<V2<TX, Real>>> items) : base(items) { }

        protected override void Recalculate(bool forceRecalculate)
        {
            base.Recalculate(forceRecalculate);
            
            // Runs on every call, even when the base kept its cached value, so the Y range always
            // reflects current peaks.
            var local = _LastCalculated;

            // X from the base result is sanitized and buffered again before peaks within it are
            // queried.
            var sanitize = new Bounds<TX>(local.MinValue.X, local.MaxValue.X).Sanitize().Buffer(0.02);
            double crntMax = 0, crntMaxStd = 0;

            var hists = _Items.Keys.WhereIsAs<HistogramSyncable<TX>>();

            foreach (var hist in hists)
            {
                // Peak value and its standard deviation are maximised separately across all
                // histogram items; non-histogram items are skipped.
                crntMax = Math.Max(crntMax, hist.PeekAtMaxValue(sanitize, out double crntMaxStdCnd));
                crntMaxStd = Math.Max(crntMaxStd, crntMaxStdCnd);
            }

            var recommended = new Bounds<V2<TX, Real>>(new V2<TX, Real>(sanitize.MinValue, (Real)0d), 
                new V2<TX, Real>(sanitize.MaxValue, (Real)HistCameraMan<TX>.RecommendedYMax(crntMax, crntMaxStd)));
            _LastCalculated = recommended;
        }

        public static double RecommendedYMax(double maxValue, double maxStd)
        {
            // Empty or non-positive peaks give a Y maximum of 1; otherwise for example peak 10
            // with deviation 1.5 gives 10 + 3 = 13.
            if(maxValue <= 0)
            {
                return 1;
            }

            return maxValue + 2 * maxStd;
        }
    }
}
