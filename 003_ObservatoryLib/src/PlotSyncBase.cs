/*
 * Coordinates one plot's items with its viewer, color mapping and renderer. Items are added under
 * the shared Baton lock. Any change from them, the view or the color manager funnels into
 * OnRedraw, which coalesces requests so a host gets at most one pending Redraw. The host then
 * calls SynchronizeAndSerialize to update out-of-sync items and serialize them into the buffer
 * set, and Render to draw view, color data and buffers in that order. Clicks map back to items
 * through the pick-id map, and input wiring is built from the first renderer only. Most
 * notifications are raised on background tasks, so subscribers run apart from the render loop.
 */
using Observatory.Setup;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObservatoryLib
{
    public class PlotSyncBase : IPlotSyncBase
    {
        /// <summary>
        /// Static, so one counter serves every instance; each constructor draws its MyId from it.
        /// </summary>
        static GlobalIncrementingId _NextId = new GlobalIncrementingId();
        public readonly int MyId;
        public Nullable<Color> ClearColor { get; set; } = Colors.White;
        public bool HasPlotsUnder { get; set; }

        public Name SyncName { get; private set; }

        public NamedLock Baton { get; private set; }

        public CompleteBufferSet BufferSet { get; private set; }

        public SyncDisplayQueue DisplayQueue { get; private set; }
        public IDiagnosticCache Diagnostics { get; private set; }
        public IObsLogger Logger { get; private set; }

        public int CompletedFrames { get; private set; }

        public IViewer View { get; private set; }

        public bool SettledOnce { get; private set; }

        public IScreenShotSaver ScreenShot { get; set; }

        /// <summary>
        /// Set by Resize, where a null screen area is stored as the unit square, so GetWindowArea
        /// always has one to scale.
        /// </summary>
        protected RectangularArea _ScreenArea;
        protected Size _Size;
        protected IColorViewManager _ColorConversion;
        protected Action<UserActionBase> _RegisterBackground;
        /// <summary>
        /// Created only by the first SetRenderer call, and its non-null value is what makes later
        /// calls return early. Synchronize skips it; Render syncs it only for click-pick passes.
        /// </summary>
        SyncableInputIdentifier _Inputter;
        private SyncableContent _Content = new SyncableContent();
        private ClickPickHost _ClickPicker = new ClickPickHost();
        /// <summary>
        /// Guards only the one-time input setup in SetRenderer, separately from Baton.
        /// </summary>
        private object _RenderFactoryBaton = new object();
        readonly PickIdTreeMapping<ISyncable> _PickIdMap = new PickIdTreeMapping<ISyncable>();
        /// <summary>
        /// Set by the first non-click-pick Render. OnRedraw clears it whenever Redraw has no
        /// subscriber, so the first-frame and first-render events can fire again after such a gap.
        /// </summary>
        bool _SyncedOnce = false;
        /// <summary>
        /// Completed once by OnFirstSettled and exposed as FirstSettledTask, so callers can await
        /// settling instead of subscribing.
        /// </summary>
        TaskCompletionSource<bool> _FirstSettleTcs = new TaskCompletionSource<bool>();

        /// <summary>
        /// Order matters: Baton and View must be assigned before the closing Resize, which locks
        /// Baton and resizes the view, and the display queue subscribes to this object's frame
        /// events as it is built. Every view and color-manager change is routed to OnRedraw.
        /// </summary>
        public PlotSyncBase(NamedLock baton, IViewer viewer, IColorViewManager colors, Action<UserActionBase> registerBackground, Size size)
        {
            MyId = _NextId.Next();
            SyncName = Name.NewName();
            BufferSet = new CompleteBufferSet();
            Baton = baton;

            DisplayQueue = new SyncDisplayQueue(this);
            Diagnostics = PlatformInjectionFactory.GetDiagnosticCache();

            Logger = new ObsLogger();
            Logger.Subscribe(ObsLogger.VizLogger);

            View = viewer;
            _RegisterBackground = registerBackground;
            View.CameraUpdated += OnRedraw;
            View.NearestBasisUpdated += OnRedraw;
            View.ConversionUpdated += OnRedraw;
            View.VisibleVolumeUpdated += OnRedraw;
            _ColorConversion = colors;
            _ColorConversion.ConversionDataGlChanged += OnRedraw;
            _ColorConversion.ConversionGlTexChanged += OnRedraw;
            _ColorConversion.ColorMapUpdated += OnRedraw;

            this.AddItem(View);
            this.AddItem(_ColorConversion);

            Resize(size);
        }
        public CameraState Camera { get { return View.Camera; } }

        public IConverter3d PhysicalConversion { get { return View.Converter; } }

        public IColorViewManager ColorConversion { get { return _ColorConversion; } }

        public Bounds<Real> GetColorDataRange()
        {
            return _ColorConversion.GetBounds();
        }

        public RectangularSolid GetVisibleVolume()
        {
            return View.VisibleVolumeData();
        }

        public List<T> ContentOfType<T>() where T : class
        {
            return _Content.ContentOfType<T>();
        }

        /// <summary>
        /// SetRenderer is called for each renderer the factory creates, but only the first one
        /// takes effect.
        /// </summary>
        public void SetRenderFactory(RendererFactory factory)
        {
            factory.SubscribeForCreation(SetRenderer);
        }

        /// <summary>
        /// Builds click picking and input identification from the first renderer only. A later call
        /// returns from inside the lock before OnRenderCreated, so RendererCreated is raised only
        /// for that first renderer.
        /// </summary>
        public void SetRenderer(IRenderer r)
        {
            lock(_RenderFactoryBaton)
            {
                if (_Inputter != null)
                    return;
                _ClickPicker.SetRenderer(r);
                _Inputter = new SyncableInputIdentifier(Baton, r.Control, _Content.GetInteractives, IdentifiedSyncableBranch, _ClickPicker.RequestClickPick);
                this.AddItem(_Inputter);
                _Inputter.NamedItemClicked += OnNamedItemClicked;
                _Inputter.NamedItemMouseOver += OnNamedItemMouseOver;
            }
            OnRenderCreated(r);
        }

        /// <summary>
        /// Maps a pick name to its item and returns that item's parent queue, or null when no item
        /// is registered under the name.
        /// </summary>
        Queue<ISyncable> IdentifiedSyncableBranch(Name pickName)
        {
            ISyncable id = ActivatedItem(pickName);
            if (id == null) return null;
            return id.ParentQueue();
        }
        /// <summary>
        /// Runs under Baton, so Remove and the serialize step of SynchronizeAndSerialize, which
        /// also take Baton, see either none or all of the batch. One redraw request covers the
        /// whole batch. isOriginalComposition marks items that RemoveAll keeps, and it only counts
        /// after FinalizeComposition.
        /// </summary>
        public void Add(ISyncable[] items, bool isOriginalComposition = false)
        {
            lock (Baton)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    var item = items[i];
                    _Content.Add(item, isOriginalComposition);
                    item.BecameOutOfSync += OnRedraw;
                    item.WasAddedToSync(this);
                }
                OnPresentItemsUpdated();
                OnRedraw();
            }
        }

        /// <summary>
        /// For an item that is not present this returns false and does nothing more; only a real
        /// removal detaches the item and raises the update and the redraw.
        /// </summary>
        public bool Remove(ISyncable item)
        {
            lock (Baton)
            {
                var ret = _Content.Remove(item);
                if (ret)
                {
                    item.RemoveFromSync();
                    OnPresentItemsUpdated();
                    OnRedraw();
                }
                return ret;
            }
        }

        /// <summary>
        /// Copies the non-composition members first, because Remove changes the content list;
        /// members captured by FinalizeComposition stay. Remove re-enters Baton, which a .NET
        /// monitor allows on the same thread.
        /// </summary>
        public void RemoveAll()
        {
            lock(Baton)
            {
                var members = _Content.NonCompositionMembers().ToArray();
                foreach(var member in members)
                {
                    Remove(member);
                }
            }
        }

        public void RegisterBackgroundItem(IBackgroundInputRecipient item)
        {
            foreach (var bg in item.BackgroundInteractions())
                _RegisterBackground(bg);
        }

        /// <summary>
        /// Each item passed here must implement IInteractive, since its pick names are read without
        /// a null check. The color-range event is raised once right away so listeners account for
        /// the new item.
        /// </summary>
        public virtual void RegisterSyncable(ISyncable item)
        {
            if (item is IBackgroundInputRecipient)
                RegisterBackgroundItem(item as IBackgroundInputRecipient);
            if (item is IColorSyncable)
            {
                (item as IColorSyncable).ColorDataRangeHasUpdated += OnColorDataRangeHasUpdated;
                OnColorDataRangeHasUpdated();
            }
            var interactive = item as IInteractive;
            _Content.RegisterInteractive(interactive);
            _PickIdMap.RegisterSequenceToItem(item, interactive.Actions.PickNames);
            item.BecameOutOfSync += ForceRedraw;
        }
        /// <summary>
        /// Undoes RegisterSyncable and also releases every buffer the item owns, found through its
        /// owner id, so nothing of it stays in the buffer set.
        /// </summary>
        public virtual void UnregisterSyncable(ISyncable item)
        {
            BufferSet.ReleaseItemsByOwner(item.SyncableOwnerId);
            item.BecameOutOfSync -= ForceRedraw;
            var interactive = item as IInteractive;
            _Content.UnregisterInteractive(interactive);
            _PickIdMap.SequenceUnUsed(interactive.Actions.PickNames);
            if (item is IColorSyncable)
            {
                (item as IColorSyncable).ColorDataRangeHasUpdated -= OnColorDataRangeHasUpdated;
            }
        }

        public void FinalizeComposition()
        {
            _Content.FinalizeComposition();
        }

        public void ReadClickPick()
        {
            if(_ClickPicker.ClickPickRequested)
                _ClickPicker.ReadClickPick();
        }

        /// <summary>
        /// View and color conversion are synchronized first and then skipped in the loop, and the
        /// inputter is left to Render's click-pick pass. Of the other items, only those flagged out
        /// of sync are visited.
        /// </summary>
        private void Synchronize()
        {
            View.Synchronize();
            _ColorConversion.Synchronize();
            TimerHelpers.Timers.Restart("syncall", true);
            foreach (var i in _Content.Items())
                if (i != View && i != _Inputter && i != _ColorConversion && i.IsOutOfSync)
                    i.Synchronize();
            Logger.Debug(Baton.Name + "|Sync in: " + TimerHelpers.Timers.ElapsedMs("syncall"));
        }

        /// <summary>
        /// Calls Finish after each of the three draws. Click-pick passes still count toward
        /// CompletedFrames but raise neither the first-render event nor the frame-complete event.
        /// Settling is checked on every pass but reported only once.
        /// </summary>
        public void Render(IRenderer r, bool isClickPick)
        {
            if (isClickPick && _Inputter != null)
                _Inputter.Synchronize();
            View.Render(r);
            r.Finish();
            _ColorConversion.RenderAll(r);
            r.Finish();
            BufferSet.RenderAll(r);
            r.Finish();
            if(!isClickPick)
            {
                if (!_SyncedOnce)
                    OnRenderedOnce();
                _SyncedOnce = true;
                OnFrameComplete();
            }
            if (View.IsComplete() && DisplayQueue.IsDisplayComplete())
                OnFirstSettled();
            CompletedFrames++;
        }

        /// <summary>
        /// Clearing _AlreadyFired before synchronizing lets any change that arrives during or after
        /// this pass request another frame. Items are serialized under Baton after
        /// SynchronizationComplete is launched, and the buffer set is finalized last.
        /// </summary>
        public void SynchronizeAndSerialize()
        {
            if(!_SyncedOnce)
                OnFirstFrameSync();
            _AlreadyFired = false;
            Synchronize();
            OnSynchronizationComplete();
            lock (Baton)
            {
                foreach (var i in _Content.Items())
                    if (i is SyncableBase)
                        (i as SyncableBase).Serialize();
            }
            BufferSet.FinalizeFrame();
        }

        /// <summary>
        /// While CompletedFrames is 0, every resize also resets the view, so each size given before
        /// the first frame takes that path. The call ends with WindowSizeUpdated and a redraw
        /// request.
        /// </summary>
        public void Resize(Size size, RectangularArea screenArea = null)
        {
            lock(Baton)
            {
                ObsLogger.VizLogger.Info("Resize with size: " + size);
                ObsLogger.VizLogger.Info("Resize with screen area: " + screenArea);
                View.Resize(size, screenArea);
                _Size = size;
                _ScreenArea = screenArea == null ? RectangularArea.UnitSquare() : screenArea;
                ObsLogger.VizLogger.Info("_ScreenArea is: " + _ScreenArea);
                if(CompletedFrames == 0)
                    View.Reset(null, true);
                OnWindowSizeUpdated();
            }
        }

        /// <summary>
        /// VizOnly gives the pixel rectangle from the origin to the current size; for example, 800
        /// by 600 gives (0,0) to (800,600). Any other type scales the stored screen area to that
        /// size.
        /// </summary>
        public virtual RectangularArea GetWindowArea(WindowAreaType type = WindowAreaType.VizOnly)
        {
            if(type == WindowAreaType.VizOnly)
            {
                return RectangularArea.FromMinMax(new Vector2d(0.0, 0.0), new Vector2d(_Size.Width, _Size.Height));
            }
            return _ScreenArea.ScaleTo(_Size);
        }

        public ISyncable ActivatedItem(Name name)
        {
            return _PickIdMap.ActivatedItem(name);
        }

        /// <summary>
        /// Releases every waiter held by the display queue so blocked callers return.
        /// </summary>
        public void Dispose()
        {
            DisplayQueue.Dispose();
        }

        #region EVENTS

        #region Action Events
        public event Action<MouseEventActivatedArgs> NamedItemClicked;

        /// <summary>
        /// Runs the handler on a task from the platform factory. The delegate is captured when
        /// Launch is called, and a null one (no subscribers) is skipped inside the task. Handlers
        /// may therefore run after the raising call has returned.
        /// </summary>
        void Launch(Action a)
        {
            PlatformInjectionFactory.TaskRun(() => {
                if (a != null)
                    a();
            });
        }

        void Launch<T>(Action<T> a, T data)
        {
            PlatformInjectionFactory.TaskRun(() => {
                if (a != null)
                    a(data);
            });
        }

        void OnNamedItemClicked(MouseEventActivatedArgs name)
        {
            Launch(NamedItemClicked, name);
        }

        public event Action<Name> NamedItemMouseOver;

        void OnNamedItemMouseOver(Name name)
        {
            Launch(NamedItemMouseOver, name);
        }

        public event System.Action FirstFrameSync;
        void OnFirstFrameSync()
        {
            Launch(FirstFrameSync);
        }

        public event System.Action FirstRenderComplete;
        void OnRenderedOnce()
        {
            Launch(FirstRenderComplete);
        }

        public event System.Action FrameComplete;
        void OnFrameComplete()
        {
            Launch(FrameComplete);
        }

        public event System.Action SynchronizationComplete;
        void OnSynchronizationComplete()
        {
            Launch(SynchronizationComplete);
        }
        #endregion

        public event Action<IRenderer> RendererCreated;
        /// <summary>
        /// Raised synchronously, unlike the launched events above.
        /// </summary>
        void OnRenderCreated(IRenderer renderer)
        {
            if (RendererCreated != null)
                RendererCreated(renderer);
        }

        public Task FirstSettledTask { get { return _FirstSettleTcs.Task; } }
        public event Action FirstSettled;
        /// <summary>
        /// Runs at most once; later settled frames stop at the SettledOnce check. The task result
        /// is set before the event is raised, so awaiting code and subscribers both see it.
        /// </summary>
        private void OnFirstSettled()
        {
            if (SettledOnce) return;
            _FirstSettleTcs.TrySetResult(true);
            SettledOnce = true;
            if (FirstSettled != null)
                FirstSettled();
        }

        bool _AlreadyFired = false;
        public event Action Redraw;
        /// <summary>
        /// Coalesces redraw requests. After the first fire, later calls are dropped until
        /// SynchronizeAndSerialize (or ReopenRedraw) clears _AlreadyFired, but only once a frame
        /// has rendered. With no subscriber the latch is reset, so the first subscriber still gets
        /// a request.
        /// </summary>
        protected void OnRedraw()
        {
            if (Redraw == null)
            {
                _SyncedOnce = false;
                _AlreadyFired = false;
            }
            // Passes when no request is pending or when no normal frame has rendered yet, so every
            // request made before the first frame reaches Redraw.
            if (!_AlreadyFired || !_SyncedOnce)
            {
                _AlreadyFired = true;
                if (Redraw != null)
                    Redraw();
            }
        }
        /// <summary>
        /// Same coalescing as OnRedraw; public so items and the display queue can ask for a frame.
        /// </summary>
        public void ForceRedraw()
        {
            OnRedraw();
        }
        /// <summary>
        /// After a failed frame, which may not have reached SynchronizeAndSerialize, lets the next
        /// change ask for a frame again.
        /// </summary>
        internal void ReopenRedraw()
        {
            _AlreadyFired = false;
        }

        public event Action<Size, RectangularArea> WindowSizeUpdated;
        /// <summary>
        /// Raised synchronously with the new size and screen area, then a redraw is requested.
        /// </summary>
        void OnWindowSizeUpdated()
        {
            if (WindowSizeUpdated != null)
                WindowSizeUpdated(_Size, _ScreenArea);
            OnRedraw();
        }

        public event Action PresentItemsUpdated;
        protected void OnPresentItemsUpdated()
        {
            if (PresentItemsUpdated != null)
                PresentItemsUpdated();
        }

        public event Action ColorDataRangeHasUpdated;
        void OnColorDataRangeHasUpdated()
        {
            if (ColorDataRangeHasUpdated != null)
                ColorDataRangeHasUpdated();
        }

        #endregion
    }
}
