/*
 * Presents the items of type T held by an IPlotSyncBase as a named item set, forwarding listing,
 * adding and removing to it.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class PlotSyncItemSet<T> : INamedItemSet<T> where T : class, ISyncable
    {
        IPlotSyncBase _Sync;

        public PlotSyncItemSet(IPlotSyncBase sync)
        {
            _Sync = sync;
        }

        public List<T> ExistingItems()
        {
            // Listing is filtered by T, so items of other types never appear.
            return _Sync.ContentOfType<T>();
        }

        public void Add(T item)
        {
            _Sync.AddItem( item);
        }

        public bool Remove(T item)
        {
            return _Sync.Remove(item);
        }
    }
}
