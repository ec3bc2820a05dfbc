/*
 * A locked first-in, first-out list of items, each with a length, whose total length is capped at
 * MaxLength. Adding an item drops the oldest items until the total fits. An item longer than
 * MaxLength on its own is dropped as well, even when it was just added. Items are dictionary keys,
 * so adding the same item twice throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class SpillConsole<T>
    {
        public readonly double MaxLength;
        Queue<T> _Order = new Queue<T>();
        Dictionary<T, double> _Items = new Dictionary<T,double>();
        object _Baton = new object();

        public SpillConsole(double maxLength)
        {
            if (maxLength <= 0)
                throw new Exception("MaxLength must be > 0");

            MaxLength = maxLength;
        }
        public void AddItem(T item, double length)
        {
            lock (_Baton)
            {
                // Dictionary.Add throws on a duplicate key before anything is enqueued, so the
                // queue and the dictionary stay in step.
                _Items.Add(item, length);
                _Order.Enqueue(item);
                
                ClearOverflowingItems();
            }
        }

        private int ClearOverflowingItems()
        {
            // The nested lock on the same object is allowed, because Monitor locks are reentrant.
            lock (_Baton)
            {
                var numCleared = 0;
                var totalLength = _Items.Sum(i => i.Value);

                // For example, with MaxLength 10 and lengths 4 and 4 present, adding 5 makes the
                // total 13, so the first 4 is dropped and the total becomes 9.
                while (totalLength > MaxLength && _Order.Any())
                {
                    var first = _Order.Dequeue();
                    var length = _Items[first];

                    _Items.Remove(first);

                    totalLength -= length;
                    numCleared++;
                }

                return numCleared;
            }
        }
        /// <summary>
        /// Items are returned oldest first, in insertion order.
        /// </summary>
        public T[] AllItems()
        {
            lock (_Baton)
            {
                return _Order.ToArray();
            }
        }
        public T[] ClearAllItems()
        {
            lock (_Baton)
            {
                var toReturn = _Order.ToArray();

                _Order.Clear();
                _Items.Clear();

                return toReturn;
            }
        }

    }
}
