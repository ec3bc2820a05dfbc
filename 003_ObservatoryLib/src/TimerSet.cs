/*
 * Keeps stopwatches keyed by T for profiling. Each key has a main timer, a second timer that
 * measures only the bookkeeping inside Start, a start counter and a nesting depth, created
 * together on first use unless addIfNecessary is false. Start, Stop, StopOne and Switch drive the
 * timers, while Reset and Restart zero them. The print methods format each timer as plain
 * milliseconds or, given a denominator key, as a share of that key's time and a cost per start.
 */
using System;
using System.Collections.Generic;
using ObservatoryLib.Diagnostics;

namespace ObservatoryLib
{
    public class TimerSet<T>
    {
        static IStopwatch MakeWatch()
        {
            return new TimeSpanStopWatch();
        }

        public TimerSet()
        {
            _SinceCreation     = MakeWatch();
            _SinceFirstTimer   = MakeWatch();
            _SinceResetAll     = MakeWatch();
            _SinceCreation.Start();
        }

        private object _Baton = new object();
        private Dictionary<T, IStopwatch> Timers         = new Dictionary<T, IStopwatch>();
        /// <summary>
        /// Per key, accumulates only the time between NullTimers.Start and NullTimers.Stop inside
        /// Start, which the printed output shows as a negative figure in parentheses.
        /// </summary>
        private Dictionary<T, IStopwatch> NullTimers     = new Dictionary<T, IStopwatch>();
        private IStopwatch _SinceCreation;
        private IStopwatch _SinceFirstTimer;
        private IStopwatch _SinceResetAll;

        /// <summary>
        /// Counts starts per key; unlike the timer maps, Remove keeps these entries, so a removed
        /// key still reports its old count.
        /// </summary>
        private Dictionary<T, int> StartCounters = new Dictionary<T, int>();


        /// <summary>
        /// Nesting depth per key: Start raises it and StopOne lowers it, and the main timer stops
        /// only when the depth returns to zero.
        /// </summary>
        Dictionary<T, int> _StartDepth   = new Dictionary<T, int>();

        private void Create(T item, bool addIfNecessary)
        {
            lock (_Baton)
            {
                // Starts _SinceFirstTimer whenever a call arrives while the set holds no timers.
                if ( Timers.Count == 0 )
                    _SinceFirstTimer.Start();
                // With addIfNecessary false an unknown key is not created, so the caller's next
                // indexer access throws KeyNotFoundException.
                if (addIfNecessary)
                    if (!Timers.ContainsKey(item))
                    {
                        Timers.Add(item, MakeWatch());
                        NullTimers.Add(item, MakeWatch());
                        _StartDepth.Add(item, 0);
                    }
            }
        }

        public void Add(T item, bool andStart = false)
        {
            lock (_Baton)
            {
                // Dictionary.Add throws ArgumentException if the key already has timers; Reset,
                // Restart, Start and Stop create keys without that check.
                Timers.Add(item, MakeWatch());
                NullTimers.Add(item, MakeWatch());
                if (!_StartDepth.ContainsKey(item))
                    _StartDepth.Add(item, 0);
                if ( andStart )
                {
                    Start(item);
                }
            }
        }

        public void ResetAll()
        {
            lock (_Baton)
            {
                foreach (var k in Timers.Keys)
                    Reset(k);
                // Resets every timer and count but not the start depths, then restarts the
                // since-reset stopwatch that PrintElapsedAll reports last.
                _SinceResetAll.Restart();
            }
        }

        public void Reset(params T[] items)
        {
            lock (_Baton)
            {
                foreach (var t in items)
                    Reset(t);
            }
        }

        public void Reset(T item, bool addIfNecessary = true)
        {
            lock (_Baton)
            {
                Create(item, addIfNecessary);
                Timers[item].Reset();
                NullTimers[item].Reset();
                if (!StartCounters.ContainsKey(item))
                    StartCounters.Add(item, 0);
                else
                    StartCounters[item] = 0;
            }
        }

        public void Restart(T item, bool addIfNecessary = true)
        {
            lock (_Baton)
            {
                Create(item, addIfNecessary);
                // The main timer restarts from zero and keeps running, while the bookkeeping timer
                // is zeroed and left stopped. The count becomes 1, as for the first Start after a
                // Reset.
                Timers[item].Restart();
                NullTimers[item].Restart();
                NullTimers[item].Stop();
                if (!StartCounters.ContainsKey(item))
                    StartCounters.Add(item, 1);
                else
                    StartCounters[item] = 1;
            }
        }

        /// <summary>
        /// Starts or resumes the timer and counts the start.
        /// </summary>
        public void Start(T item, bool addIfNecessary = true)
        {
            lock (_Baton)
            {
                Create(item, addIfNecessary);
                // The bookkeeping timer brackets the main timer start and the counter and depth
                // updates, so its total is the time those steps take across all starts.
                NullTimers[item].Start();
                Timers[item].Start();
                if (!StartCounters.ContainsKey(item))
                    StartCounters.Add(item, 1);
                else
                    StartCounters[item]++;
                ++_StartDepth[item];
                NullTimers[item].Stop();
            }
        }

        public void Switch(T running, T item)
        {
            lock (_Baton)
            {
                // Both calls run under the lock held here, so no other locked member can run
                // between stopping one key and starting the other.
                Stop(running);
                Start(item);
            }
        }

        public void StopOne(T item)
        {
            // Example: Start, Start, StopOne leaves depth 1 and the timer running; a second
            // StopOne brings the depth to 0 and stops the timer. An unknown key throws
            // KeyNotFoundException.
            _StartDepth[item]--;
            if (_StartDepth[item] == 0)
                Stop(item);
        }

        /// <summary>
        /// Temporarily pauses the timer, preserving its value for next resume.
        /// </summary>
        public void Stop(T item, bool addIfNecessary = true)
        {
            lock (_Baton)
            {
                Create(item, addIfNecessary);
                // Leaves the start depth untouched, so a later StopOne still counts down from the
                // depth built up by Start.
                Timers[item].Stop();
            }
        }

        /// <summary>
        /// Adds to the start count.
        /// </summary>
        public void Increment(T item, int num = 1)
        {
            lock (_Baton)
            {
                Create(item, true);
                if (!StartCounters.ContainsKey(item))
                    StartCounters.Add(item, num);
                else
                    StartCounters[item] += num;
            }
        }

        /// <summary>
        /// Elapsed time on the stopwatch.
        /// </summary>
        public long ElapsedMs(T item)
        {
            lock (_Baton)
            {
                if (!Timers.ContainsKey(item))
                    return 0;
                return Timers[item].ElapsedMs;
            }
        }

        public int GetStartCount(T item)
        {
            lock (_Baton)
            {
                if (StartCounters.ContainsKey(item))
                    return StartCounters[item];
                return 0;
            }
        }

        public void PrintElapsedAll(T denominator, bool toLog = false, bool includeCounts = false, Action<string> printAction = null)
        {
            lock (_Baton)
            {
                string logName = null;
                if (toLog)
                    logName = @"C:\Debug\Log" + TimeStringForFile(DateTime.Now) + ".txt";
                if (printAction == null)
                    printAction = Print(logName);

                var denomTime      = ElapsedMs(denominator);
                // The denominator's start count is the per-start divisor. If that key was never
                // started or counted, this stays null and every line falls back to plain
                // milliseconds.
                var denomCounts    = StartCounters.ContainsKey(denominator) ? (int?)StartCounters[denominator] : null;
                foreach (var k in Timers.Keys)
                    PrintElapsedMs(k, printAction, denomTime, denomCounts);

                printAction(Format("Since reset: ", _SinceResetAll.ElapsedMs, null, 1));
                printAction("-------------------------");
            }
        }

        public static string TimeStringForFile(DateTime t)
        {
            // Fields are joined with underscores and are not zero-padded, so different times can
            // give names of different lengths.
            return t.Year.ToString() + "_" + t.Month.ToString() + "_" + t.Day.ToString() + "_" + t.Hour.ToString() + "_" + t.Minute.ToString() + "_" + t.Second.ToString() + "_" + t.Millisecond.ToString();
        }

        static Action<string> Print(string logName)
        {
            return (s) => { OConsole.WriteLine(s);
            };
        }

        public void PrintElapsedMs( T item, Action<string> printAction=null,long? denom = null, int? denomCounts = null)
        {
            if (printAction == null)
                printAction = (s) => OConsole.WriteLine(s);

            lock (_Baton)
            {
                if (!Timers.ContainsKey(item))
                {
                    printAction("WARNING: TIMER " + item + " does not exist.");
                    return;
                }
                if (Timers[item].IsRunning)
                    printAction("Timer for " + item + " IS STILL RUNNING!");
                // ElapsedMs and GetStartCount take the same lock again, which is allowed because
                // the lock is reentrant.
                var s = Format(item, ElapsedMs(item), NullTimers[item].ElapsedMs, GetStartCount(item), denom, denomCounts) ;
                printAction(s);
            }
        }

        private static string Format(object item, long elapsed, long? nullElapsed, int startCount, long? denom = null, int? denomCounts = null)
        {
            //ensure 30 characters in the name
            string name = item.ToString().PadRight(30);
            // PadRight already makes short names 30 characters wide; this cuts longer names down
            // to 30.
            if (name.Length > 30)
                name = name.Substring(0,30);

            name += ": ";

            if ( denom != null && denomCounts != null )
            {
                // Example: 500 ms against a denominator of 2000 ms and 100 starts gives 25.0% and
                // 5.0 ms/f. A zero denominator time yields Infinity or NaN instead of an
                // exception, because the division is done in double.
                var pct = (double)elapsed / (double)denomCounts.Value;
                var pctf = 100d * (double)elapsed / (double)(denom.Value);

                name += (pctf).ToString("f1").PadLeft(5) + "% | ";
                name += (pct).ToString("f1").PadLeft(6) + " ms/f";
            }
            else
                name += elapsed.ToString().PadLeft(6) + " ms";

            nullElapsed = nullElapsed == null ? 0 : nullElapsed.Value;
            // With a per-start divisor the bookkeeping time is shown per start, e.g. 30 ms over
            // 100 starts prints " (-0.3)"; without one, its raw milliseconds are shown.
            if (denomCounts != null)   //per-frame
            {
                var pct0 = (double)nullElapsed.Value / (double)denomCounts.Value;
                name += " (" + ("-" + pct0.ToString("f1")).PadLeft(4) + ")";
            }
            else
                name += " (" + ("-" + nullElapsed.Value.ToString()).PadLeft(4) + ")";

            // The start count is padded on the right to four characters, e.g. 12 becomes "[#12
            // ]".
            name += " [#" + startCount.ToString().PadRight(4) + "]";

            return name;
        }

        public void StopAndPrint(T item)
        {
            Stop(item);
            PrintElapsedMs(item, null, null);
        }

        public void Remove(T item)
        {
            lock (_Baton)
            {
                Timers.Remove(item);
                NullTimers.Remove(item);
                _StartDepth.Remove(item);
            }
        }
    }
}
