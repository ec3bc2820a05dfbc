/*
 * A first-in first-out buffer that discards its oldest items once more than MaxItems are held,
 * with all access under one lock.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class SpillQueue<T>
    {
        public int MaxItems { get; private set; }
        Queue<T> _Items = new Queue<T>();
        object _Baton = new object();

        public SpillQueue(int maxItems)
        {
            MaxItems = maxItems;
        }

        public void Enqueue(T item)
        {
            lock (_Baton)
            {
                _Items.Enqueue(item);

                // With MaxItems 3 holding a, b, c, enqueueing d drops a; MaxItems of zero or less
                // keeps nothing.
                while(_Items.Count > MaxItems)
                {
                    _Items.Dequeue();
                }
            }
        }

        public List<T> ReadAll(bool clear)
        {
            lock(_Baton)
            {
                var ret = new List<T>();
                // A snapshot in oldest-first order, taken together with the optional clear.
                ret = new List<T>(_Items);

                if (clear)
                {
                    _Items.Clear();
                }

                return ret;
            }
        }
    }
}
