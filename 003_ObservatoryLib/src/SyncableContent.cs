/*
 * Holds a plot's items and the subset that is interactive, and can freeze the current items as the
 * original composition so later bulk removal spares them. All members take one lock, though Items
 * and GetInteractives return the live collections rather than copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class SyncableContent
    {
        /// <summary>
        /// Null until FinalizeComposition runs; that null state is what _IsComposed reads.
        /// </summary>
        HashSet<ISyncable> _CompositionMembers;
        bool _IsComposed { get { return _CompositionMembers != null; } }

        object _Baton = new object();//For both
        List<ISyncable> _Content = new List<ISyncable>();
        HashSet<IInteractive> _Interactives = new HashSet<IInteractive>();

        /// <summary>
        /// isOriginalComposition takes effect only after finalization; before it, every item ends
        /// up in the composition when FinalizeComposition snapshots the content.
        /// </summary>
        public void Add(ISyncable item, bool isOriginalComposition)
        {
            lock (_Baton)
            {
                _Content.Add(item);
                if (isOriginalComposition && _IsComposed)
                    _CompositionMembers.Add(item);
            }
        }

        /// <summary>
        /// Removing an item also drops it from the interactive set, but a finalized composition
        /// keeps it.
        /// </summary>
        public bool Remove(ISyncable item)
        {
            lock (_Baton)
            {
                var ret = _Content.Remove(item);
                if (ret)
                    _Interactives.Remove(item as IInteractive);
                return ret;
            }
        }

        /// <summary>
        /// Before finalization this returns every item. Afterwards, for example, content A, B, C
        /// with composition A gives B, C in insertion order.
        /// </summary>
        public List<ISyncable> NonCompositionMembers()
        {
            lock (_Baton)
            {
                var ret = _Content.ToList();
                if (_IsComposed)
                    ret = ret.Except(_CompositionMembers).ToList();
                return ret;
            }
        }

        public void RegisterInteractive(IInteractive item)
        {
            lock (_Baton)
            {
                _Interactives.Add(item);
            }
        }

        public void UnregisterInteractive(IInteractive item)
        {
            lock (_Baton)
            {
                _Interactives.Remove(item);
            }
        }

        public IEnumerable<ISyncable> Items()
        {
            return _Content;
        }

        public IEnumerable<IInteractive> GetInteractives()
        {
            return _Interactives;
        }

        public List<T> ContentOfType<T>() where T : class
        {
            lock (_Baton)
            {
                return _Content.Where((i) => i as T != null).Select((i) => i as T).ToList();
            }
        }


        /// <summary>
        /// Allowed once. The nested ContentOfType call re-enters the same lock, which a monitor
        /// permits.
        /// </summary>
        public void FinalizeComposition()
        {
            lock (_Baton)
            {
                if (_IsComposed)
                    throw new Exception("Cannot finalize composition more than once.");
                _CompositionMembers = new HashSet<ISyncable>(ContentOfType<ISyncable>());
            }
        }
    }
}
