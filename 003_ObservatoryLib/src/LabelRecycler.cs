using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;


namespace ObservatoryLib
{
    /// <summary>
    /// A queue that allows its users to Try and Get objects from. Items are recycled (they remain valid objects to get
    /// after that Try fails, after the availableness resets via Refresh).
    /// </summary>
    public class AvailabilityQueue<T>
    {
        /// <summary>
        /// Parallel lists: index i of _Available tells whether _Existing[i] may be handed out.
        /// Items are never removed; only the flag changes.
        /// </summary>
        private List<T> _Existing = new List<T>();
        private List<bool> _Available = new List<bool>();

        public AvailabilityQueue() { }

        /// <summary>
        /// Returns true and sets item if an item is available. If no item is available, this method returns false
        /// and sets the out parameter to its default value.
        /// </summary>
        public bool TryGet(out T item)
        {
            item = default(T);
            // A linear scan that hands out the first free item, so items are reused in the order
            // they were added.
            for(int i = 0; i < _Available.Count; i++)
            {
                if (_Available[i])
                {
                    item = _Existing[i];
                    _Available[i] = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Adds an item to the queue.</summary>
        public void Add (T item)
        {
            _Existing.Add(item);
            _Available.Add(true);
        }

        /// <summary>Marks all items as available again. 
        /// This will end up being the action that restarts a loop.</summary>
        public void Refresh()
        {
            for(int i = 0; i < _Available.Count; i++)
            {
                _Available[i] = true;
            }
        }

        /// <summary>Returns all items still available in the queue (as a new copy of the list).</summary>
        public List<T> Leftovers()
        {
            List<T> leftovers = new List<T>();
            for(int i = 0; i < _Available.Count; i++)
            {
                if(_Available[i])
                {
                    leftovers.Add(_Existing[i]);
                }
            }
            return leftovers;
        }
    }

    /// <summary>
    /// Repurposes the existing Observatory facilities to do this, but maintaining ordering for label printing.
    /// Ordering for label drawing is important, but ordering for the screen builder is not, and works to recycle actual
    /// literal objects by changing their positions.
    /// </summary>
    public class LabelRecycler : ScreenPlatform
    {
        /// <summary>Cached labels, bucketed by printing spec.</summary>
        private Dictionary<PrintingSpec, AvailabilityQueue<ScreenString>> _Items = new Dictionary<PrintingSpec, AvailabilityQueue<ScreenString>>();

        public LabelRecycler() { }
        
        
        /// <summary>Clears all labels, which are added back as new item requests are given to the recycler.</summary>
        public void Clear()
        {
            // Refresh comes first, so Leftovers returns every string in the bucket and all of them
            // are removed from the screen before the buckets are dropped.
            foreach (KeyValuePair<PrintingSpec, AvailabilityQueue<ScreenString>> item in _Items)
            {
                item.Value.Refresh();
                foreach (ScreenString remove in item.Value.Leftovers())
                {
                    RemoveScreenChild(remove);
                }
            }
            _Items.Clear();
        }

        public void RefreshLabels(List<PrintingDefinition> definitions)
        {
            //Mark strings each as available; we grab them as we use them, and hide them later if we didn't use them this time:
            foreach(AvailabilityQueue<ScreenString> q in _Items.Values)
            {
                q.Refresh();
            }

            //Iterate once to activate and position all items:
            foreach(PrintingDefinition def in definitions) //Bucket printing definitions by spec.
            {
                // Blank and whitespace-only labels never take a screen string.
                if (def.Label == null || def.Label.Trim().Length == 0) { continue; }
                // Strings are bucketed by spec, so a recycled string already has the right font
                // and color and only needs moving.
                if(!_Items.ContainsKey(def.Spec))
                {
                    _Items.Add(def.Spec, new AvailabilityQueue<ScreenString>());
                }

                ScreenString ss;
                if (!_Items[def.Spec].TryGet(out ss))
                {
                    ss = def.Spec.MakeString();
                    _Items[def.Spec].Add(ss);
                    // A new string is placed once at the origin with layer -2. Every later use
                    // only updates its position.
                    PlaceChildLiteral(ss, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low, -2);
                }

                ss.IsVisible = true;
                UpdatePlacement(ss, Placement.Literal(def.UpperLeft));
            }
            
            //Disable all labels that were not refreshed:
            foreach(KeyValuePair<PrintingSpec, AvailabilityQueue<ScreenString>> remain in _Items)
            {
                // Unused strings are hidden, not removed, so they can be reused on the next
                // refresh without being made again.
                foreach(ScreenString screenShade in remain.Value.Leftovers())
                {
                    screenShade.IsVisible = false;
                }
            }
        }
    }
}
