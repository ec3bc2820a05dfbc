/*
 * Static helpers over sequences, dictionaries and lists: joining items into strings, reordering,
 * random picks, component-wise vector bounds and selector shortcuts. Shuffle and ShuffleTake run
 * Fisher-Yates on an array copied by ToArray, so the source is not reordered. FireAsync runs a
 * delegate through Task.Run. The zero- and one-argument forms chain Warily, which on a fault
 * writes the inner exception to the console and to a crash file, calls Debugger.Break and exits
 * the process with code 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ObservatoryLib.Drawing;
using Observatory.Setup;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Windows.Input;

namespace ObservatoryLib.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Prefix of each crash file path. Warily appends "@", a UTC timestamp, ten GUID characters
        /// and ".txt".
        /// </summary>
        static string _CrashFileBase = @"C:\Obs\Crash_";
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> items) { return new HashSet<T>(items); }
        public static List<T> Lone<T>(this T item) { return new List<T> { item }; }
        public static T[] LoneArray<T>(this T item) { return new[] { item };}
        public static double[] LoneZero() { return new[] { 0.0 }; }
        public static double[] LoneOne() { return new[] { 1.0 }; }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> values)
        {
            // Resolves to LINQ's two-selector ToDictionary, not to itself. Duplicate keys make
            // that call throw.
            return values.ToDictionary(i => i.Key, j => j.Value);
        }
        public static string ToEnumeratedString<T>(this IEnumerable<T> values, string separator)
        {
            string ret = "";
            // An empty sequence returns "" early; otherwise the trim below would pass Substring a
            // negative length.
            if (values.Count() == 0) return ret;
            foreach (var val in values)
                ret += val.ToString() + separator;
            // Cuts the separator added after the last item: a, b with ", " build "a, b, " and
            // return "a, b".
            return ret.Substring(0, ret.Length - separator.Length);
        }
        public static IEnumerable<T> SingleItemList<T>(this T item) { return new List<T> { item }; }

        public static string ToStringDelimited(this IEnumerable<Object> values, string delim)
        {
            List<object> l = values.ToList();
            string ret = "";
            for (int i = 0; i < l.Count; i++)
                ret += l[i].ToString() + delim;
            // Trims only when something was appended and the delimiter is non-empty.
            if (l.Count > 0 && delim.Length > 0)
                ret = ret.Substring(0, ret.Length - delim.Length);
            return ret;
        }

        /// <summary>
        /// Reads the member name from a lambda such as () =&gt; x. A body that is not a member
        /// access makes the cast throw InvalidCastException.
        /// </summary>
        static String GetName<T>(Expression<Func<T>> expr)
        {
            return ((MemberExpression)expr.Body).Member.Name;
        }

        public static void RenameKey<TKey, TValue>(this IDictionary<TKey, TValue> values, TKey oldKey, TKey newKey)
        {
            // A missing old key leaves the dictionary untouched. Add throws if newKey is already
            // present.
            if (!values.ContainsKey(oldKey)) return;
            TValue value = values[oldKey];

            values.Remove(oldKey);
            values.Add(newKey, value);
        }
        /// <summary>
        /// Returns original indices in ascending value order. OrderBy is stable, so ties keep index
        /// order. For example, [30, 10, 20] gives [1, 2, 0].
        /// </summary>
        public static List<int> SortedOrder<T>(this List<T> values)
        {
            Dictionary<int, T> ret = new Dictionary<int, T>();
            for (int i = 0; i < values.Count; i++)
                ret.Add(i, values[i]);
            return ret.OrderBy(i => i.Value).Select(i => i.Key).ToList();
        }
        public static Dictionary<TKey, TValue> Subset<TKey, TValue>(this Dictionary<TKey, TValue> value, List<TKey> keys)
        {
            // List.Contains makes each key test linear in keys.Count.
            return value.Where(i => keys.Contains(i.Key)).ToDictionary();
        }
        public static T Replace<T>(this List<T> items, T item, int index)
        {
            // Reading first means an out-of-range index throws before the list changes. The
            // displaced value is returned.
            T ret = items[index];
            items.RemoveAt(index);
            items.Insert(index, item);
            return ret;
        }

        /// <summary>
        /// Folds Min from the first item onward. Any, First and Skip each enumerate the source, so
        /// a lazy source is produced up to three times.
        /// </summary>
        public static TV ComponentWiseMin<TV>(this IEnumerable<TV> items) where TV : IV<TV>
        {
            // An empty sequence yields default(TV) instead of throwing.
            if (!items.Any()) return default(TV);
            TV min = items.First();
            foreach (var i in items.Skip(1)) 
                min = min.Min(i);
            return min;
        }
        public static TV ComponentWiseMax<TV>(this IEnumerable<TV> items) where TV : IV<TV>
        {
            // Same fold as ComponentWiseMin, using Max.
            if (!items.Any()) return default(TV);
            TV ret = items.First();
            foreach (var i in items.Skip(1)) 
                ret = ret.Max(i);
            return ret;
        }

        /// <summary>
        /// Null items fail the is test and are dropped.
        /// </summary>
        public static List<S> WhereIsAs<S>(this IEnumerable<Object> items) where S : class
        { return items.Where(i => i is S).Select(i => i as S).ToList(); }
        /// <summary>
        /// Projects each item first, then removes duplicates by the projected values' default
        /// equality.
        /// </summary>
        public static IEnumerable<T2> Distinct<T, T2>(this IEnumerable<T> items, Func<T, T2> selector)
        { return items.Select(i => selector(i)).Distinct(); }

        public static List<T2> ToList<T, T2>(this IEnumerable<T> items, Func<T, T2> selector)
        { return items.Select(i => selector(i)).ToList(); }

        public static T2[] ToArray<T, T2>(this IEnumerable<T> items, Func<T, T2> selector)
        { return items.Select(i => selector(i)).ToArray(); }

        public static Queue<T2> ToQueue<T, T2>(this IEnumerable<T> items, Func<T, T2> selector)
        { return new Queue<T2>(items.Select(selector)); }


        /// <summary>
        /// Lazily yields the same reference n times. Zero or negative n yields nothing.
        /// </summary>
        public static IEnumerable<T> ManyOfTheSame<T>(T item, int n) { for (int i = 0; i < n; i++) yield return item; }

        // Fisher-Yates algorithm
        public static T[] Shuffle<T>(this IEnumerable<T> items, Random r = null) 
        {
            // A new Random is made per call unless one is passed. Pass a seeded one for repeatable
            // order.
            if (r == null) r = new Random();
            T[] arr = items.ToArray();
            // Walks from the end, swapping each slot with one at or before it. r.Next(i + 1)
            // returns 0..i, so a slot may swap with itself.
            for (int i = arr.Length-1; i >= 0; i--)
            {
                T elem = arr[i];
                int choice = r.Next(i + 1);
                arr[i] = arr[choice];
                arr[choice] = elem;
            }
            return arr;
        }
        
        /// <summary>
        /// If n exceeds the item count, it is clamped. Each step fills ret from the back of the
        /// array.
        /// </summary>
        public static T[] ShuffleTake<T>(this IEnumerable<T> items, int n, Random r = null)
        {
            if (r == null) r = new Random();

            // Partially-shuffling Fisher-Yates to choose random subset
            T[] arr = items.ToArray();
            int arrLen = arr.Length;
            if (n > arrLen) n = arrLen; // can't take more elements than we have!

            int idx = 0;
            // n of zero returns an empty array. A negative n makes this allocation throw.
            T[] ret = new T[n];
            for (int i = n-1; i >= 0; i--)
            {
                // j covers the last n slots from the back: arrLen 10 and n 3 give j = 9, 8, 7.
                int j = i + (arrLen - n);
                T elem = arr[j];
                // Draws the choice from [0, i + arrLen - n]. For example, with arrLen 10 and n 3,
                // the first step (i = 2) picks from 0..9.
                int choice = r.Next(j + 1);
                arr[j] = arr[choice];
                arr[choice] = elem;
                ret[idx++] = arr[j]; // populate here rather than later
            }
            return ret;
        }

        // Runs an action in another thread without blocking the current
        public static Task FireAsync(this Action a) { return Task.Run(() => a?.Invoke()).Warily(); }
        /// <summary>
        /// A null action lets the task finish without running anything.
        /// </summary>
        public static Task FireAsync<T>(this Action<T> a, T obj) { return Task.Run(() => a?.Invoke(obj)).Warily(); }
        public static Task Warily(this Task t)
        {
            // The continuation runs only when t faults. t itself is returned, so callers can still
            // await it.
            t.ContinueWith(prec =>
            {
                // The millisecond stamp plus ten GUID characters keeps names distinct between
                // crashes in the same millisecond.
                string path = _CrashFileBase + "@" + DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss-fff") + Guid.NewGuid().ToString().Substring(0, 10) + ".txt";
                // For a Task.Run task, the inner exception is the one the action threw.
                string output = $"A task crashed: {prec.Exception.InnerException?.ToString()}";
                Console.WriteLine(output);
                try
                {
                    System.IO.File.WriteAllLines(path, new string[] { output });
                }
                catch (Exception) { }
                Debugger.Break();
                // Ends the whole process with code 1 after any faulted task.
                Environment.Exit(1);
            }, TaskContinuationOptions.OnlyOnFaulted);
            return t;
        }
        /// <summary>
        /// These two forms do not chain Warily, so a fault stays on the returned task.
        /// </summary>
        public static Task FireAsync<T1, T2>(this Action<T1, T2> a, T1 obj1, T2 obj2) { return Task.Run(() => a?.Invoke(obj1, obj2)); }
        public static Task FireAsync<T1, T2, T3>(this Action<T1, T2, T3> a, T1 obj1, T2 obj2, T3 obj3) { return Task.Run(() => a?.Invoke(obj1, obj2, obj3)); }

        /// <summary>
        /// Returns at most take items after skip. Shorter sources give fewer.
        /// </summary>
        public static IEnumerable<T> SkipTake<T>(this IEnumerable<T> items, int skip, int take) => items.Skip(skip).Take(take);
    }
}
