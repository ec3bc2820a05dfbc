using System.Collections.Generic;

namespace ObservatoryLib
{
    public static class ISyncableExtensions
    {
        /// <summary>
        /// Gets a parent queue for a syncable item
        /// The first item that is dequeued should be
        /// the child of the last item dequeued
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Queue<ISyncable> ParentQueue(this ISyncable item)
        {
            var q = new Queue<ISyncable>();
            // The item comes out first and the root comes out last.
            for (ISyncable i = item; i != null; i = i.Parent) q.Enqueue(i);
            return q;
        }
    }
}
