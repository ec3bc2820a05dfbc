/*
 * Tracks a set of syncable items and the range each reports through DataMinMax, and derives one
 * recommended Bounds meant to hold all of them. Ranges are cached per item in _Items and refreshed
 * when an item raises PhysicalDataRangeHasUpdated. The cached ranges are unioned, passed through
 * Sanitize and Buffer(0.02), and then clipped by the subclass in EnforceUserLimits. Adding,
 * removing or updating an item, and any subclass limit change, goes through
 * OnPossibleRecommendationChange. With subscribers it recomputes and notifies them; with none it
 * only marks the result stale for the next GetRecommendation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Class to decide where the camera should be.
    /// </summary>
    /// <typeparam name="TV"></typeparam>
    public abstract class CameraMan<TV> where TV : IV<TV>
    {
        //--------------- protected vars ---------------//
        
        protected Bounds<TV> _LastCalculated = null;
        /// <summary>
        /// Lock shared by the reads and writes of _Items, _LastCalculated and the stale flag below.
        /// </summary>
        private object _Baton = new object();
        /// <summary>
        /// Cached range per item; keys are unique, so adding the same item twice makes
        /// Dictionary.Add throw.
        /// </summary>
        protected Dictionary<IPhysicalSyncable<TV>, Bounds<TV>> _Items = new Dictionary<IPhysicalSyncable<TV>, Bounds<TV>>();
        //--------------- vars ---------------//

        private bool _NeedsRecalculation = false;
        /// <summary>
        /// Raised, with the caller's waiter, only when a recomputation yields bounds that differ
        /// from the previous ones.
        /// </summary>
        public event Action<IResetWaiter> RecommendationUpdated;
        
        //--------------- constructor ---------------//

        public CameraMan(IEnumerable<IPhysicalSyncable<TV>> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    // No handlers can be attached during construction, so each add here only marks
                    // the recommendation stale instead of computing it.
                    OnItemAdded(item);
                }
            }
        }

        //--------------- public methods ---------------//

        /// <summary>
        /// This will return a range within which all items should be stored
        /// </summary>
        /// <returns></returns>
        public Bounds<TV> GetRecommendation(bool forceRecalculate = false)
        {
            lock (_Baton)
            {
                Recalculate(forceRecalculate);
                return _LastCalculated;
            }
        }

        protected virtual void Recalculate(bool forceRecalculate)
        {
            // Normally reuses the cached per-item ranges; only forceRecalculate asks every item
            // for a fresh DataMinMax before unioning.
            if(_NeedsRecalculation | forceRecalculate)
            { 
                if(forceRecalculate)
                {
                    _Items = _Items.ToDictionary(i => i.Key, i => i.Key.DataMinMax());
                }
                _LastCalculated = CalculateShallow();
                _NeedsRecalculation = false;
            }
            return;
        }

        /// <summary>
        /// Stateless variant: reads ranges straight from the given items and neither reads nor
        /// updates _Items or _LastCalculated.
        /// </summary>
        public Bounds<TV> CalculateRecommendation(IEnumerable<IPhysicalSyncable<TV>> items)
        {
            return EnforceUserLimits(items.Select(i => i.DataMinMax()).Union().Sanitize().Buffer(0.02));

        }

        protected Bounds<TV> CalculateShallow()
        {
            return EnforceUserLimits(_Items.Select(i => i.Value).Union().Sanitize().Buffer(0.02));
        }

        public void OnItemAdded(IPhysicalSyncable<TV> item)
        {
            // The handler captures the item, so after OnItemRemoved it stays attached but exits
            // early on the key check.
            item.PhysicalDataRangeHasUpdated += (b) => item_PhysicalDataRangeHasUpdated(item);
            var range = item.DataMinMax();
                            
            lock (_Baton)
            {
                _Items.Add(item, range);
            }

            OnPossibleRecommendationChange(null);
        }

        public void OnItemRemoved(IPhysicalSyncable<TV> item)
        {
            lock (_Baton)
            {
                if (!_Items.ContainsKey(item))
                {
                    return;
                }
                _Items.Remove(item);
            }

            OnPossibleRecommendationChange(null);
        }

        private void item_PhysicalDataRangeHasUpdated(IPhysicalSyncable<TV> item)
        {
            Bounds<TV> range = item.DataMinMax();
                        
            lock (_Baton)
            {
                // Updates from items that have already been removed are ignored.
                if (!_Items.ContainsKey(item))
                {
                    return;
                }
                _Items[item] = range;
            }
            
            OnPossibleRecommendationChange(null);
        }

        protected void OnPossibleRecommendationChange(IResetWaiter waiter)
        {          

            // With no subscribers nothing is computed here: the work is deferred to the next
            // GetRecommendation through the stale flag, and the waiter is released at once.
            if (RecommendationUpdated != null)
            {
                bool reset = false;
                Action<IResetWaiter> localEvent = null;

                lock (_Baton)
                {
                    var updatedRecommendation = _LastCalculated;
                    _LastCalculated = CalculateShallow();
                    _NeedsRecalculation = false;
                    // A null previous value counts as a change; otherwise Min and Max are compared
                    // with ValueEquals, so a recomputation giving equal bounds raises nothing.
                    if(updatedRecommendation == null || !_LastCalculated.MinValue.ValueEquals(updatedRecommendation.MinValue) || !_LastCalculated.MaxValue.ValueEquals(updatedRecommendation.MaxValue))
                    {
                        reset = true;
                    }
                }

                lock(_Baton)
                {
                    if (reset && RecommendationUpdated != null)
                    {
                        // The handler list is copied under the lock and invoked afterwards, so
                        // handlers run without _Baton held.
                        localEvent = RecommendationUpdated;
                    }
                }

                if (localEvent != null)
                {
                    localEvent(waiter);
                }

            }
            else
            {
                _NeedsRecalculation = true;

                if (waiter != null)
                {
                    waiter.Set();
                }
            }

        }

        /// <summary>
        /// Called at the end of every recomputation to apply subclass limits; the shown subclasses
        /// return null for null input.
        /// </summary>
        public abstract Bounds<TV> EnforceUserLimits(Bounds<TV> bounds);

    }
}
