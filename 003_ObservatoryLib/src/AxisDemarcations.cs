/*
 * Builds the tick marks and labelled bands for a chart axis. Numeric ranges get major ticks at 2,
 * 5 or 10 times a power of ten, with evenly spaced minor ticks between them. Time ranges are
 * sorted by span length into a cascade of granularities, each pairing interval generators (whole
 * years, months, day chunks, days, minutes, seconds) with point generators (hours, minutes,
 * seconds, milliseconds). PointsFromYears and PointsFromMs reuse the numeric algorithm on year
 * numbers and millisecond offsets. Every position is stored as DateTime.NumericValue(), and every
 * label comes from the stringer helpers at the end. All methods are static and share no state, and
 * an instance only carries the two resulting lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib {

    /// <summary>
    /// Result container: Points are single positions with a label, and Intervals are labelled spans
    /// with a start and an end, both in the axis's numeric units.
    /// </summary>
    public class AxisDemarcations {

        public List<DemarcationPoint> Points;
        public List<DemarcationInterval> Intervals;

        /// <summary>
        /// Keeps references to the given lists rather than copies, so a caller's later changes to
        /// them show through.
        /// </summary>
        public AxisDemarcations(List<DemarcationPoint> points, List<DemarcationInterval> intervals) {
            Points = points;
            Intervals = intervals;
        }

        #region "creators"

        /// <summary>
        /// Neither list is ever null, which lets callers iterate without checks.
        /// </summary>
        public static AxisDemarcations Empty() {
            return new AxisDemarcations(new List<DemarcationPoint>(), new List<DemarcationInterval>());
        }

        public static AxisDemarcations FromPoints(List<DemarcationPoint> points) {
            return new AxisDemarcations(points, new List<DemarcationInterval>());
        }

        /// <summary>
        /// As an iterator, nothing here runs until the sequence is enumerated, so the exception for
        /// bad bounds surfaces at enumeration time, not at the call. The value max itself is never
        /// emitted because both loops require values strictly below it. Continuing the example
        /// below with step 200 and minorDivs 4, the output is majors at 0, 200, 400, 600 and 800,
        /// with minors every 50 between them and after 800 up to 950.
        /// </summary>
        public static IEnumerable<DemarcationPoint> NumericDemarcations(double min, double max, int desiredTicks) {
            // as an example...
            // suppose our axis goes from 0 to 1,000 (range = 1000)
            // we want 7 tickmarks, which means there are 8 intervals
            // so, 1000/(7 + 1) = 125
            // logg10(125) = 2.096910013 (thus numIntervalsLog = 2)
            // 125/10^2 = 1.25 (thus numStepsPerInterval = 1.25 and remainderScale = 100)
            // so because we know that 1.25 is in the category [1,2]
            // we want to use 2*remainderScale for our final stepPerInterval
            // meaning that our stepPerInterval = 200

            if (!min.IsOK() || !max.IsOK()) {
                throw new Exception($"Cannot make demarcations for interval from {min} to {max}");
            }
            double range = max - min;
            // A zero or inverted range yields an empty sequence rather than throwing.
            if (range <= 0) {
                yield break;
            }

            double numIntervalsLog = Math.Floor(Math.Log10(range / (desiredTicks + 1)));
            double remainderScale = Math.Pow(10, numIntervalsLog);
            double remainder = range / (desiredTicks + 1) / remainderScale;
            if (remainder < 1) { throw new ArgumentException("Scale needs to be on the interval [1,10]"); }

            double scalePerTick;
            int minorDivs;
            // The mantissa is rounded up to the next of 2, 5 or 10, so the real tick count is at
            // most desiredTicks. A step of 2 gets 4 minor divisions (quarters), and 5 or 10 get 5.
            if (remainder < 2) {
                scalePerTick = remainderScale * 2;
                minorDivs = 4;
            } else if (remainder < 5) {
                scalePerTick = remainderScale * 5;
                minorDivs = 5;
            } else if (remainder <= 10) {
                scalePerTick = remainderScale * 10;
                minorDivs = 5;
            } else {
                throw new ArgumentException("Scale needs to be on the interval [1,10]");
            }
            double minorScale = scalePerTick / minorDivs;

            // Starts at the largest multiple of the step at or below min, so majors fall on round
            // multiples. For example, with min 130 and step 200 this is 0: the major 0 and the
            // minors 50 and 100 are skipped as below min, and the first value emitted is the minor
            // 150.
            double toAdd = Math.Floor(min / scalePerTick) * scalePerTick;
            // Decimal places for major labels come from the exponent. An exponent of -2 (step
            // 0.02, 0.05 or 0.1) gives 2 places, and any exponent of 0 or above gives 0 places.
            int places = Math.Max(0, (int)(-1 * numIntervalsLog));
            while (toAdd < max) {
                if (toAdd >= min) {
                    yield return new DemarcationPoint(toAdd, DemarcationLevel.Major, GoodString(toAdd, places: places));
                }
                // Minors below min are skipped, but the loop goes on. The first minor at or past
                // max ends this block, and the outer condition then ends the loop.
                for (int i = 1; i < minorDivs; i++) {
                    double minorToAdd = toAdd + minorScale * i;
                    if (minorToAdd >= min) {
                        if (minorToAdd < max) {
                            yield return new DemarcationPoint(minorToAdd, DemarcationLevel.Minor, "");
                        } else {
                            break;
                        }
                    }
                }
                double nextToAdd = toAdd + scalePerTick;
                // Guards against a step too small to change toAdd in double precision, which would
                // otherwise loop forever.
                if (nextToAdd == toAdd) {
                    break;
                } else {
                    toAdd = nextToAdd;
                }
            }

        }

        /// <summary>
        /// Tests run from the longest span down, and the first match wins, so each threshold is the
        /// lower bound of its band. A zero or negative span falls to the last branch.
        /// </summary>
        public static AxisDemarcations TimeDemarcations(DateTime min, DateTime max) {
            // Both lists start empty, so branches that assign only one of them return the other as
            // an empty list.
            List<DemarcationPoint> points = new List<DemarcationPoint>();
            List<DemarcationInterval> intervals = new List<DemarcationInterval>();

            TimeSpan totalScale = max - min;
            // Over ten years only year ticks are made, with no bands. From four to ten years only
            // one band per year is made.
            if (totalScale.TotalDays > 365 * 10) {
                points = PointsFromYears(min, max);
            } else if (totalScale.TotalDays > 365 * 4) {
                intervals = IntervalsFromYears(min, max, DemarcationLevel.Minor);
            } else if (totalScale.TotalDays > 300) {
                // Month bands labelled with the first letter of the month's abbreviated name,
                // overlaid with Major year bands that carry the year.
                intervals = IntervalsFromMonths(min, max, DemarcationLevel.Minor, (t) => t.ToString("MMM").Substring(0, 1)).Concat(
                            IntervalsFromYears(min, max, DemarcationLevel.Major)).ToList();
            } else if (totalScale.TotalDays > 100) {
                intervals = IntervalsFromMonths(min, max, DemarcationLevel.Minor, MMMYY);
            } else if (totalScale.TotalDays > 50) {
                // Major month bands over Minor chunks of about 10 days (or 5 in the next branch),
                // which are cut inside each month by IntervalsFromIntraMonthDayRange.
                intervals = IntervalsFromMonths(min, max, DemarcationLevel.Major, MMMYYYY).Concat(
                            IntervalsFromIntraMonthDayRange(10, min, max, DemarcationLevel.Minor)).ToList();
            } else if (totalScale.TotalDays > 25) {
                intervals = IntervalsFromMonths(min, max, DemarcationLevel.Major, MMMYYYY).Concat(
                            IntervalsFromIntraMonthDayRange(5, min, max, DemarcationLevel.Minor)).ToList();
            } else if (totalScale.TotalDays > 12) {
                intervals = IntervalsFromMonths(min, max, DemarcationLevel.Major, MMMYYYY).Concat(
                            IntervalsFromDays(min, max, DemarcationLevel.Minor, t => t.Day.ToString())).ToList();
            } else if (totalScale.TotalDays > 3) {
                intervals = IntervalsFromMonths(min, max, DemarcationLevel.Major, MMMYYYY).Concat(
                            IntervalsFromDays(min, max, DemarcationLevel.Minor, t => AddOrdinal(t.Day))).ToList();
            } else if (totalScale.TotalDays > 2) {
                // From here down to a few minutes, days are the Major bands and the minor ticks
                // get finer: every 6, 4, 2 or 1 hours, then every 30, 15, 10, 5, 3 or 1 minutes.
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromHours(min, max, 6, DemarcationLevel.Minor);
            } else if (totalScale.TotalHours > 24) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromHours(min, max, 4, DemarcationLevel.Minor);
            } else if (totalScale.TotalHours > 12) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromHours(min, max, 2, DemarcationLevel.Minor);
            } else if (totalScale.TotalHours > 6) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromHours(min, max, 1, DemarcationLevel.Minor);
            } else if (totalScale.TotalHours > 2) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromMinutes(min, max, 30, DemarcationLevel.Minor);
            } else if (totalScale.TotalMinutes > 60) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromMinutes(min, max, 15, DemarcationLevel.Minor);
            } else if (totalScale.TotalMinutes > 40) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromMinutes(min, max, 10, DemarcationLevel.Minor);
            } else if (totalScale.TotalMinutes > 25) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromMinutes(min, max, 5, DemarcationLevel.Minor);
            } else if (totalScale.TotalMinutes > 10) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromMinutes(min, max, 3, DemarcationLevel.Minor);
            } else if (totalScale.TotalMinutes > 3) {
                intervals = IntervalsFromDays(min, max, DemarcationLevel.Major, MMMDDYYYY);
                points = PointsFromMinutes(min, max, 1, DemarcationLevel.Minor);
            } else if (totalScale.TotalMinutes > 1) {
                // At a few minutes and below, minute bands with full date-time labels become
                // Major, and the second ticks shrink to 10, 5, 3, 1, 0.5 and 0.1 s. The last three
                // steps pass true so that labels show tenths.
                intervals = IntervalsFromMinutes(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMTT);
                points = PointsFromSeconds(min, max, 10, DemarcationLevel.Minor);
            } else if (totalScale.TotalSeconds > 30) {
                intervals = IntervalsFromMinutes(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMTT);
                points = PointsFromSeconds(min, max, 5, DemarcationLevel.Minor);
            } else if (totalScale.TotalSeconds > 15) {
                intervals = IntervalsFromMinutes(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMTT);
                points = PointsFromSeconds(min, max, 3, DemarcationLevel.Minor);
            } else if (totalScale.TotalSeconds > 8) {
                intervals = IntervalsFromMinutes(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMTT);
                points = PointsFromSeconds(min, max, 1, DemarcationLevel.Minor);
            } else if (totalScale.TotalSeconds > 3) {
                intervals = IntervalsFromMinutes(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMTT);
                points = PointsFromSeconds(min, max, 0.5, DemarcationLevel.Minor, true);
            } else if (totalScale.TotalSeconds > 1) {
                intervals = IntervalsFromMinutes(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMTT);
                points = PointsFromSeconds(min, max, 0.5, DemarcationLevel.Minor, true);
            } else if (totalScale.TotalSeconds > 0.3) {
                intervals = IntervalsFromMinutes(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMTT);
                points = PointsFromSeconds(min, max, 0.1, DemarcationLevel.Minor, true);
            } else {
                intervals = IntervalsFromSeconds(min, max, DemarcationLevel.Major, MMMDDYYYYHHMMSSTT);
                points = PointsFromMs(min, max);
            }
            return new AxisDemarcations(points, intervals);
        }

        #endregion

        #region "points"
        /// <summary>
        /// Runs the numeric algorithm on year numbers and keeps only its majors, turning each into
        /// January 1 of that year with the year as label. For a 40-year span starting on a multiple
        /// of 10, the step is 10 (40/8 = 5, which rounds up to 10). Months of min and max are
        /// ignored because only their years are used.
        /// </summary>
        private static List<DemarcationPoint> PointsFromYears(DateTime min, DateTime max) {
            return NumericDemarcations(min.Year, max.Year, 7)
                .Where(i => i.IsMajor)
                .Select(i => new DemarcationPoint(new DateTime((int)i.Value, 1, 1).NumericValue(), DemarcationLevel.Minor, i.Value.ToString()))
                .ToList();
        }

        /// <summary>
        /// Takes day offsets from ObsMath.Linspace across the span, adds each to min and truncates
        /// the result to midnight. Each date is labelled through the supplied formatter.
        /// </summary>
        private static List<DemarcationPoint> PointsFromDays(DateTime min, DateTime max, DemarcationLevel level, Func<DateTime, string> toString) {
            IEnumerable<double> days = ObsMath.Linspace(0, (max - min).TotalDays, 7);
            List<DateTime> dates = days.Select(i => {
                DateTime good = min + TimeSpan.FromDays(i);
                return new DateTime(good.Year, good.Month, good.Day);
            }).ToList();
            return dates.Select(i => new DemarcationPoint(i.NumericValue(), level, toString(i))).ToList();
        }

        /// <summary>
        /// Walks from midnight of min's day in numHours steps, so ticks line up with the day
        /// (6-hour steps give 0, 6, 12 and 18 h). Steps before min are skipped, and ticks are
        /// collected up to and including max. numHours must be positive, or base1 never passes max.
        /// For example, with min at 03:10 and a step of 4, the ticks are at 04:00, 08:00 and so on,
        /// labelled "4am" and "8am".
        /// </summary>
        private static List<DemarcationPoint> PointsFromHours(DateTime min, DateTime max, int numHours, DemarcationLevel level) {
            DateTime base1 = new DateTime(min.Year, min.Month, min.Day);
            List<DateTime> dates = new List<DateTime>();
            while (true) {
                if (base1 < min) {
                    base1 = base1.AddHours(numHours);
                } else if (base1 > max) {
                    break;
                } else {
                    dates.Add(base1);
                    base1 = base1.AddHours(numHours);
                }
            }
            return dates.Select(i => new DemarcationPoint(i.NumericValue(), level, HHTT(i))).ToList();
        }

        /// <summary>
        /// Same walk as PointsFromHours but in minutes from midnight. Labels drop ":00" on the
        /// hour, so a tick reads "3pm" and the next one reads "3:15pm".
        /// </summary>
        private static List<DemarcationPoint> PointsFromMinutes(DateTime min, DateTime max, int numMinutes, DemarcationLevel level) {
            DateTime base1 = new DateTime(min.Year, min.Month, min.Day);
            List<DateTime> dates = new List<DateTime>();
            while (true) {
                if (base1 < min) {
                    base1 = base1.AddMinutes(numMinutes);
                } else if (base1 > max) {
                    break;
                } else {
                    dates.Add(base1);
                    base1 = base1.AddMinutes(numMinutes);
                }
            }
            return dates.Select(i => new DemarcationPoint(i.NumericValue(), level, HHMMTT(i))).ToList();
        }

        /// <summary>
        /// Starts from min's minute with the seconds zeroed, so ticks line up with whole minutes.
        /// Fractional steps such as 0.5 or 0.1 are passed to AddSeconds, and keepMs adds tenths to
        /// the label.
        /// </summary>
        private static List<DemarcationPoint> PointsFromSeconds(DateTime min, DateTime max, double numSeconds, DemarcationLevel level, bool keepMs = false) {
            DateTime base1 = new DateTime(min.Year, min.Month, min.Day, min.Hour, min.Minute, 0);
            List<DateTime> dates = new List<DateTime>();
            while (true) {
                if (base1 < min) {
                    base1 = base1.AddSeconds(numSeconds);
                } else if (base1 > max) {
                    break;
                } else {
                    dates.Add(base1);
                    base1 = base1.AddSeconds(numSeconds);
                }
            }
            return dates.Select(i => new DemarcationPoint(i.NumericValue(), level, SS(i, keepMs))).ToList();
        }

        /// <summary>
        /// Works in milliseconds from the start of min's second. For example, with min at second 12
        /// and 250 ms and a span of 200 ms, the range 250 to 450 gives a step of 50 (200/8 = 25,
        /// which rounds up to 50). Ticks are then at 250, 300, 350 and 400 ms, labelled ":12.250",
        /// ":12.300" and so on. A span under 1 ms gives no ticks.
        /// </summary>
        private static List<DemarcationPoint> PointsFromMs(DateTime min, DateTime max) {
            double totalMs = (max - min).TotalMilliseconds;
            if (totalMs < 1) {
                return new List<DemarcationPoint>();
            }
            // min.Millisecond drops any sub-millisecond ticks, so positions are taken from the
            // truncated second plus a whole or fractional ms offset.
            double minMs = min.Millisecond;
            double maxMs = minMs + totalMs;
            List<DemarcationPoint> thesePoints = NumericDemarcations(minMs, maxMs, 7).Where(i => i.IsMajor).ToList();
            DateTime pseudoMin = new DateTime(min.Year, min.Month, min.Day, min.Hour, min.Minute, min.Second);
            List<DateTime> dates = thesePoints.Select(i => pseudoMin.AddMilliseconds(i.Value)).ToList();
            return dates.Select(i => new DemarcationPoint(i.NumericValue(),
                                                          DemarcationLevel.Minor,
                                                          SSFFF(i))).ToList();
        }
        #endregion

        #region "intervals"

        /// <summary>
        /// Produces one band per calendar year, from January 1 to the next January 1, starting with
        /// min's year. The loop stops at the first year whose start is after max, so a year
        /// starting exactly at max is included.
        /// </summary>
        private static List<DemarcationInterval> IntervalsFromYears(DateTime min, DateTime max, DemarcationLevel level) {
            List<DemarcationInterval> intervals = new List<DemarcationInterval>();
            int minYear = min.Year;
            int year = minYear;
            while (true) {
                DateTime start = new DateTime(year, 1, 1);
                DateTime end = new DateTime(year + 1, 1, 1);
                double startD;
                double endD;
                if (end < min) {
                    year++;
                    continue;
                } else if (start > max) {
                    break;
                } else {
                    startD = start.NumericValue();
                    endD = end.NumericValue();
                }
                intervals.Add(new DemarcationInterval(startD, endD, level, year.ToString()));
                year++;
            }
            return intervals;
        }

        /// <summary>
        /// Produces whole-month bands from the first of min's month. Because the test is &lt;= max,
        /// a month starting exactly at max still gets a band. The first band can start before min,
        /// and the last can end after max.
        /// </summary>
        private static List<DemarcationInterval> IntervalsFromMonths(DateTime min, DateTime max, DemarcationLevel level, Func<DateTime, string> toString) {
            List<DateTime> monthStarts = new List<DateTime>();
            DateTime curr = new DateTime(min.Year, min.Month, 1);
            while (curr <= max) {
                monthStarts.Add(curr);
                curr = curr.AddMonths(1);
            }
            List<DemarcationInterval> intervals = new List<DemarcationInterval>();
            for (int i = 0; i < monthStarts.Count; i++) {
                string str = toString(monthStarts[i]);
                intervals.Add(new DemarcationInterval(monthStarts[i].NumericValue(), monthStarts[i].AddMonths(1).NumericValue(), level, str));
            }
            return intervals;
        }

        /// <summary>
        /// Splits each month touched by the range into chunks, using day numbers from
        /// ObsMath.RegularSpacing truncated to int as chunk starts.
        /// </summary>
        private static List<DemarcationInterval> IntervalsFromIntraMonthDayRange(int numDays, DateTime min, DateTime max, DemarcationLevel level) {
            // first get the months that we should chop up
            List<DateTime> monthStarts = new List<DateTime>();
            DateTime curr = min;
            curr = new DateTime(curr.Year, curr.Month, 1);
            // Uses < max, unlike IntervalsFromMonths, so a month starting exactly at max gets no
            // chunks.
            while (curr < max) {
                monthStarts.Add(curr);
                curr = curr.AddMonths(1);
            }

            // now we have the monthly intervals we want to create daily chunks for
            List<DemarcationInterval> intervals = new List<DemarcationInterval>();
            for (int i = 0; i < monthStarts.Count; i++) {
                DateTime monthStart = monthStarts[i];
                int daysInMonth = DateTime.DaysInMonth(monthStart.Year, monthStart.Month);
                List<DateTime> monthGrabbers = ObsMath.RegularSpacing(1, daysInMonth, numDays)
                                                      .Select(d => new DateTime(monthStart.Year, monthStart.Month, (int)d)).ToList();
                // The next month's first day is added as the closing boundary, so the last chunk
                // runs to the month's end whatever its length.
                monthGrabbers.Add(monthStart.AddMonths(1));
                for (int j = 0; j < monthGrabbers.Count - 1; j++) {
                    DateTime start = monthGrabbers[j];
                    DateTime end = monthGrabbers[j + 1];
                    string name = DayRangeString(start, end);
                    // Only chunks that overlap [min, max) are kept, and touching at an edge does
                    // not count.
                    if (start >= max || end <= min) {
                        continue;
                    }
                    intervals.Add(new DemarcationInterval(start.NumericValue(), end.NumericValue(), level, name));
                }
            }
            return intervals;
        }

        /// <summary>
        /// Produces one band per day, from midnight of min's day through the last midnight at or
        /// before max, each one day long. The first band can start before min.
        /// </summary>
        private static List<DemarcationInterval> IntervalsFromDays(DateTime min, DateTime max, DemarcationLevel level, Func<DateTime, string> toString) {
            List<DateTime> monthStarts = new List<DateTime>();
            DateTime curr = new DateTime(min.Year, min.Month, min.Day);
            while (curr <= max) {
                monthStarts.Add(curr);
                curr = curr.AddDays(1);
            }
            List<DemarcationInterval> intervals = new List<DemarcationInterval>();
            foreach (DateTime start in monthStarts) {
                DateTime end = start.AddDays(1);
                intervals.Add(new DemarcationInterval(start.NumericValue(), end.NumericValue(), level, toString(start)));
            }
            return intervals;
        }

        /// <summary>
        /// Same as IntervalsFromDays at minute granularity, starting from min truncated to its
        /// minute.
        /// </summary>
        private static List<DemarcationInterval> IntervalsFromMinutes(DateTime min, DateTime max, DemarcationLevel level, Func<DateTime, string> toString) {
            List<DateTime> monthStarts = new List<DateTime>();
            DateTime curr = new DateTime(min.Year, min.Month, min.Day, min.Hour, min.Minute, 0);
            while (curr <= max) {
                monthStarts.Add(curr);
                curr = curr.AddMinutes(1);
            }
            List<DemarcationInterval> intervals = new List<DemarcationInterval>();
            foreach (DateTime start in monthStarts) {
                DateTime end = start.AddMinutes(1);
                intervals.Add(new DemarcationInterval(start.NumericValue(), end.NumericValue(), level, toString(start)));
            }
            return intervals;
        }

        /// <summary>
        /// Same at second granularity, starting from min truncated to its second. When min equals
        /// max, this still yields the single second containing it.
        /// </summary>
        private static List<DemarcationInterval> IntervalsFromSeconds(DateTime min, DateTime max, DemarcationLevel level, Func<DateTime, string> toString) {
            List<DateTime> monthStarts = new List<DateTime>();
            DateTime curr = new DateTime(min.Year, min.Month, min.Day, min.Hour, min.Minute, min.Second);
            while (curr <= max) {
                monthStarts.Add(curr);
                curr = curr.AddSeconds(1);
            }
            List<DemarcationInterval> intervals = new List<DemarcationInterval>();
            foreach (DateTime start in monthStarts) {
                DateTime end = start.AddSeconds(1);
                intervals.Add(new DemarcationInterval(start.NumericValue(), end.NumericValue(), level, toString(start)));
            }
            return intervals;

        }

        #endregion

        #region "stringers"

        /// <summary>
        /// Numbers ending in 11, 12 or 13 in their last two digits take "th" before the last-digit
        /// rule applies, so 12 gives "12th", 112 gives "112th" and 22 gives "22nd". Zero and
        /// negatives come back as plain numbers.
        /// </summary>
        private static string AddOrdinal(int num) {
            if (num <= 0) { return num.ToString(); }
            switch (num % 100) {
                case 11:
                case 12:
                case 13:
                    return num + "th";
            }

            switch (num % 10) {
                case 1:
                    return num + "st";
                case 2:
                    return num + "nd";
                case 3:
                    return num + "rd";
                default:
                    return num + "th";
            }
        }

        /// <summary>
        /// end is exclusive, so one day is taken off it. A chunk from day 11 to day 21 reads
        /// "11-20", and a final chunk ending on the first of the next month reads up to the last
        /// day, such as "21-31".
        /// </summary>
        private static string DayRangeString(DateTime start, DateTime end) {
            return start.Day.ToString() + "-" + end.AddDays(-1).Day.ToString();
        }

        /// <summary>
        /// Rounds to places when given, then switches to scientific form outside [0.01,
        /// 10^maxPower]. For example, 0.123456 with 2 places gives 12.3456, which rounds to 12 and
        /// reads "0.12". Math.Round uses round-half-to-even by default, and ToString follows the
        /// current culture.
        /// </summary>
        public static string GoodString(double value, int maxPower = 5, int? places = null) {
            if (Double.IsNaN(value)) {
                return "NaN";
            }
            if (Double.IsPositiveInfinity(value)) {
                return "+Inf";
            }
            if (Double.IsNegativeInfinity(value)) {
                return "-Inf";
            }
            if (places != null) {
                double shift = Math.Pow(10, (double)places);
                value = Math.Round(value * shift) / (int)shift;
            }
            // With the default maxPower of 5, 123456 gives power 5 and part 1.23456, which reads
            // "1.2346E5". Values below 1e-12 in magnitude, including exactly 0, read "0".
            if (Math.Abs(value) > Math.Pow(10, maxPower) || Math.Abs(value) < 0.01) {
                if (Math.Abs(value) < 1e-12) {
                    return "0";
                }
                double power = Math.Floor(Math.Log10(Math.Abs(value)));
                double part = value / Math.Pow(10, power);
                return part.ToString("G5") + "E" + power;
            } else {
                // In range, "G5" keeps five significant digits, so 1234.5678 reads "1234.6".
                return value.ToString("G" + maxPower.ToString());
            }
        }

        public static string FormatRange(double value, DataFormat format) {
            switch (format) {
                case DataFormat.Numeric: return GoodString(value);
                // Datetime ranges are read as a length in ticks, as dates are stored, and shown as a
                // TimeSpan, whereas FormatValue reads a value as a point in time.
                case DataFormat.Datetime: return TimeSpan.FromTicks((long)value).ToString();
                default: return value.ToString();
            }
        }

        public static string FormatValue(double value, DataFormat format) {
            switch (format) {
                case DataFormat.Numeric: return GoodString(value);
                // Reads the stored number back as a time through TimeValue and labels it with the
                // full date and time down to seconds.
                case DataFormat.Datetime: return MMMDDYYYYHHMMSSTT(value.TimeValue());
                default: return value.ToString();
            }
        }

        /// <summary>
        /// Abbreviated month plus the year modulo 100 after an apostrophe. Under an English culture
        /// a year ending in 95 gives "Jan '95".
        /// </summary>
        private static string MMMYY(DateTime time) {
            return time.ToString("MMM") + " '" + (time.Year % 100).ToString();
        }

        private static string MMMYYYY(DateTime time) {
            return time.ToString("MMM") + " " + time.Year.ToString();
        }

        private static string MMDD(DateTime time) {
            return time.ToString("MM") + "/" + time.ToString("dd");
        }

        private static string MMMDDYYYY(DateTime time) {
            return time.ToString("MMM") + " " + AddOrdinal(time.Day) + ", " + time.ToString("yyyy");
        }

        /// <summary>
        /// "hhtt" gives a two-digit hour with the designator, such as "03PM". That is lowercased
        /// and its leading zero removed, giving "3pm".
        /// </summary>
        private static string HHTT(DateTime time) {
            var str = time.ToString("hhtt").ToLower();
            if (str.StartsWith("0")) { str = str.Substring(1, str.Length - 1); }
            return str;
        }

        /// <summary>
        /// On the hour the minutes are dropped ("3pm") unless alwaysKeep is set, which gives
        /// "3:00pm". Otherwise the form is "3:15pm".
        /// </summary>
        private static string HHMMTT(DateTime time, bool alwaysKeep = false) {
            if (time.Minute == 0 && !alwaysKeep) { return HHTT(time); }
            var str = time.ToString("hh:mmtt").ToLower();
            if (str.StartsWith("0")) { str = str.Substring(1, str.Length - 1); }
            return str;
        }

        private static string MMMDDYYYYHHMMTT(DateTime time) {
            return MMMDDYYYY(time) + " " + HHMMTT(time, true);
        }

        /// <summary>
        /// Unlike HHMMTT, this keeps the hour's leading zero and the culture's designator case, as
        /// in "03:04:05PM".
        /// </summary>
        private static string MMMDDYYYYHHMMSSTT(DateTime time) {
            return MMMDDYYYY(time) + " " + time.ToString("hh:mm:sstt");
        }

        /// <summary>
        /// The label shows only seconds after a colon, such as ":05", or ":05.5" with keepMs, where
        /// "f" is tenths of a second.
        /// </summary>
        private static string SS(DateTime time, bool keepMs) {
            if (keepMs) {
                return ":" + time.ToString("ss.f");
            }
            return ":" + time.ToString("ss");
        }

        /// <summary>
        /// Three fractional digits give millisecond labels such as ":12.250".
        /// </summary>
        private static string SSFFF(DateTime time) {
            return ":" + time.ToString("ss.fff");
        }

        #endregion // "stringers"
    }
}
