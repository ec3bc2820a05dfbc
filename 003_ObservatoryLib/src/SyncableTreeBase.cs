using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{

    /// <summary>
    /// a syncable tree with content of type ISyncable is the base of all synced graphics windows
    /// </summary>
    public class SyncableTreeBase<TChild> : SyncableBase, ISyncableChild where TChild : class, ISyncableChild
    {
        protected List<TChild> _Children = new List<TChild>();
        private bool _IsVisible = true;
        private bool _IsOutOfSync = false;

        public override bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                var hadChange = _IsVisible != value;
                _IsVisible = value;
                // Visibility is pushed down to every child, even when it did not change.
                foreach (var c in _Children) c.IsVisible = value;
                if (hadChange) OnSourceUpdatedInternally();
            }
        }
        public override bool IsOutOfSync
        {
            get
            {
                // The tree counts as out of sync when it or any child is out of sync, so a parent
                // sync is requested for child changes too.
                if (_IsOutOfSync) return true;
                lock (_Baton)
                {
                    for (var i = 0; i < _Children.Count; i++)
                    {
                        if (_Children[i].IsOutOfSync) return true;
                    }
                    return false;
                }
            }
            set => _IsOutOfSync = value;
        }

        public SyncableTreeBase(string name = null) : base(name) { }

        // override in derived types so that certain object -> child objects
        // will be initialized
        public override void Synchronize()
        {
            lock (_Baton)
            {
                try
                {
                    base.Synchronize();
                    foreach (TChild c in _Children)
                    {
                        // Children run after this node's own actions, so changes queued here are
                        // applied first.
                        if (c.IsOutOfSync)
                            c.Synchronize();
                    }
                }
                catch (Exception e)
                {
                    OConsole.WriteLine("Syncable exception: " + e);
                    throw e;
                }
            }
        }

        public override void Serialize()
        {
            lock (_Baton)
            {
                base.Serialize();
                foreach (TChild c in _Children)
                {
                    c.Serialize();
                }
            }
        }

        protected void AddChildToTree(TChild child, int index = -1)
        {

            lock (_Baton)
            {
                if (index >= 0)
                {
                    // When replacing at an index, the displaced child is detached from the sync.
                    var replacedItem = _Children.Replace(child, index);
                    if (replacedItem != null) { replacedItem.RemoveFromSync(); replacedItem.Parent = null; }
                }
                else
                {
                    _Children.Add(child);
                }

                if (child.Parent != null) { throw new Exception("Child: " + child?.ToString() + " already had a parent: " + child.Parent?.ToString()); }
                // The child inherits the current visibility of the tree before it joins the sync,
                // so what it sets up on joining (a legend hiding its menu) is not undone.
                child.Parent = this;
                child.IsVisible = IsVisible;
                if (_Sync != null) child.WasAddedToSync(_Sync);

            }
        }

        public void RemoveChild(TChild child)
        {
            // Removal is queued, so the child stays in the list until the next sync.
            DoAtSync(() =>
            {
                child.RemoveFromSync();
                child.Parent = null;
                _Children.Remove(child);

            });

        }

        public void ClearChildren()
        {
            DoAtSync(() =>
            {
                foreach (var child in _Children)
                {
                    child.RemoveFromSync();
                    child.Parent = null;
                }
                _Children.Clear();
            }
            );
        }
        public bool ContainsChild(TChild child)
        {
            lock (_Baton)
            {
                return _Children.Contains(child);
            }
        }


        /// <summary>
        /// The children that carry color data.
        /// 
        /// Override in derived types to include other items in the search.
        /// </summary>
        /// <returns></returns>
        protected List<IColorSyncable> _ColorableChildren => _Children.WhereIsAs<IColorSyncable>();
        /// <summary>
        /// The union of the color ranges of the colorable children, or null when hidden
        /// </summary>
        public virtual Bounds<IColor> ColorMinMax()
        {
            if (!IsVisible) return null;

            // Children that report no range are dropped before the union.
            var colorBounds = _ColorableChildren
            .Select(i => i.ColorMinMax())
            .ToList()
            .Where(i => i != null);

            return colorBounds.Union();
        }

        //
        // summary:
        // called when the renderer is added to a plot
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                if (_OptOutFromColorUpdates == false) sync.ColorConversion.ConversionDataGlChanged += OnColorConversionUpdated;
                foreach (var child in _Children)
                    child.WasAddedToSync(sync);
            }
        }

        //
        // summary:
        // called when the item is removed from a plot
        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                foreach (var child in _Children)
                    child.RemoveFromSync();
                // _Sync is captured first because base.RemoveFromSync sets it to null, and the
                // handler must come off the same sync.
                var sync = _Sync;
                base.RemoveFromSync();
                if (sync != null && _OptOutFromColorUpdates == false) sync.ColorConversion.ConversionDataGlChanged -= OnColorConversionUpdated;
            }
        }

        protected bool _ColorConversionUpdated = true;
        protected bool _OptOutFromColorUpdates = false;

        //
        // summary:
        // called when the color conversion is updated in response to the data
        // passed into a scalar buffer. (Thread 0 operation)
        protected virtual void OnColorConversionUpdated()
        {
            lock (_Baton)
            {
                _ColorConversionUpdated = true;
                // if the color data value has a value from _ColorableChildren
                if (ColorMinMax() != null)
                {
                    OnSourceUpdatedInternally();
                }

            }
        }
        protected void OnColorDataRangeHasUpdated()
        {
            if (ColorDataRangeHasUpdated != null) ColorDataRangeHasUpdated();
        }

        public event Action ColorDataRangeHasUpdated;
    }

}
