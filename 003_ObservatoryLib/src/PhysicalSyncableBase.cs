/*
 * Provides the shared base for plottables that live in a physical coordinate space, and guards all
 * shared state with _Baton. Joining a sync checks that the sync is an IPlotSync with matching
 * point and vector types, then subscribes to the view's ConversionUpdated event; leaving the sync
 * unsubscribes. A conversion change sets _PhysicalConversionUpdated and reports the source as
 * updated. While auto stenciling is on, the effective Stencil merges a camera-derived sync stencil
 * with a manual one.
 */
using System;

namespace ObservatoryLib
{
    public abstract class PhysicalSyncableBase<TP, TV> : SyncableTreeBase<ISyncableChild>, IPhysicalSyncable<TV>, IColorSyncable where TP: IPoint<TP, TV> where TV: IV<TV>
    {
        public abstract Bounds<TV> DataMinMax();
        protected bool _PhysicalConversionUpdated = true;
        public PhysicalSyncableBase(string name = "plottablebase") : base(name)
        {
            ApplyAutoStencil = true;
            ManualStencil = Stencil.None;
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock(_Baton)
            {
                // The type check runs before base registration, so a mismatched sync is left
                // untouched and nothing gets subscribed.
                if(!(sync is IPlotSync<TP, TV>))
                {
                    throw new Exception("Physical syncable of type <" + typeof(TV).FullName + "> cannot be added to PlotSync of type " + sync.GetType().FullName);
                }
                base.WasAddedToSync(sync);
                sync.View.ConversionUpdated += OnPhysicalConversionUpdated;
            }
        }

        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                if (_Sync != null)
                {
                    // Unsubscribes before base removal runs, while _Sync still refers to the sync
                    // the handler was attached to.
                    _Sync.View.ConversionUpdated -= OnPhysicalConversionUpdated;
                }
                base.RemoveFromSync();
            }
        }
        private void OnPhysicalConversionUpdated()
        {
            lock (_Baton)
            {   
                _PhysicalConversionUpdated = true;
                OnSourceUpdatedInternally();
            }
        }

        public event Action<bool> PhysicalDataRangeHasUpdated;
        public void OnDataRangeHasUpdated(bool goImmediately = true)
        {
            // Handlers run on a task started through the platform factory, so this call returns
            // without waiting for them.
            PlatformInjectionFactory.TaskRun(() =>
            {
                PhysicalDataRangeHasUpdated?.Invoke(goImmediately);
            });
        }

        protected IPlotSync<TP,TV> _PlotSync => _Sync as IPlotSync<TP, TV>;
        public Stencil ManualStencil { get; protected set; }
        public bool ApplyAutoStencil { get; private set; }


        public void ToggleAutoStencil(bool apply)
        {
            DoAtSync(() =>
            {
                ApplyAutoStencil = apply;
            });
        }

        public void UpdateStencil(Stencil stencil)
        {
            DoAtSync(() =>
            {
                ManualStencil = stencil;
            });
        }

        protected Stencil Stencil
        {
            get
            {
                if(ApplyAutoStencil)
                {
                    return Stencil.Combine(_SyncStencil, ManualStencil);
                }
                return ManualStencil;
            }
        }

        protected Stencil _SyncStencil = Stencil.None;
        protected bool _StencilUpdated = true;

        /// <summary>
        /// Rebuilds the sync stencil from the display-volume window area as seen by the current
        /// camera, and sets _StencilUpdated.
        /// </summary>
        protected void SetAutoStencil()
        {
            var area = _Sync.GetWindowArea(WindowAreaType.DisplayVolume);
            _SyncStencil = _Sync.View.Camera.MakeStencil(area);
            _StencilUpdated = true;
        }
    }
}
