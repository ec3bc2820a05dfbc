using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;

namespace ObservatoryLib {
    /// <summary>
    /// Renders several plot syncs onto one GL control, each in its own viewport, within one frame.
    /// </summary>
    public class MultiSyncHost {

        Func<Size, Figure.SyncRectangles> _GetRectangles;
        public IGLControl Control { get; private set; }
        IRenderer _Renderer;
        RendererFactory _Factory;


        IObsLogger _Logger = new ObsLogger();
        public HashSet<IPlotSyncBase> Syncs = new HashSet<IPlotSyncBase>();

        NamedLock _BackupBaton = new NamedLock();
        /// <summary>
        /// Uses the first sync's lock so host and plots serialise on the same object; the backup
        /// lock only applies while there are no syncs.
        /// </summary>
        private NamedLock _Baton {
            get {
                if (Syncs.Any())
                    return Syncs.First().Baton;
                return _BackupBaton;
            }
        }

        public MultiSyncHost(Func<Size, Figure.SyncRectangles> getRectangles, List<IPlotSyncBase> syncs) {
            _GetRectangles = getRectangles;
            Syncs = syncs.ToHashSet();
            _Logger.Subscribe(ObsLogger.VizLogger);
            _Factory = new RendererFactory();
            foreach (var sync in Syncs) {
                sync.SetRenderFactory(_Factory);
            }
        }

        public void TryAttachToControl(IGLControl control) {
            if (Control != null)
                throw new Exception("Cannot attach to control. Already attached!");
            _Renderer = _Factory.CreateRenderer(control);
            Control = _Renderer.Control;
            AttachEvents();
            // Runs the layout once right away, as no Resize event comes for the size the control
            // already has.
            control_Resize();
            Control.Invalidate();
        }
        //if control is same, will remove and return true, otherwise don't remove and return false
        public bool TryDetachFromControl(IGLControl control) {
            if (control != Control)
                return false;
            DetachEvents();
            // Frees GPU resources but keeps the syncs, so the host can attach to another control
            // later.
            _Renderer.FreeGpuResources(false);
            Control = null;
            
            return true;
        }
        public void OnSizeUpdated(Point p, Size s) {
            try {
                // Takes the plot lock before the renderer lock, the same order as paint, so the
                // two cannot deadlock.
                lock(_Baton)
                lock(_Renderer.GlobalLock)
                    Control.SetLocationAndSize(p, s);
            } catch (Exception e) {
                _Logger.Error(e.ToString());
            }
        }
        public void Dispose() {
            if (Control == null)
                return;
            Control.Resize -= control_Resize;
            Control.Paint -= control_Paint;
            Control.Dispose();
            Control = null;
            
            foreach (var sync in Syncs) {
                sync.Dispose();
            }
        }
        private void AttachEvents() {
            Control.Resize += control_Resize;
            Control.Paint += control_Paint;
            foreach (IPlotSyncBase sync in Syncs) {
                sync.Redraw += OnNeedsRefresh;
            }
        }
        private void DetachEvents() {
            Control.Resize -= control_Resize;
            Control.Paint -= control_Paint;
            foreach (var sync in Syncs) {
                sync.Redraw -= OnNeedsRefresh;
            }
        }
        public void Dispatch(Action a) {
            // Queues the action on the control's thread, then asks for a repaint so its effect
            // shows.
            Control.BeginInvoke(a);
            OnNeedsRefresh();
        }

        void control_Resize() {

            UpdateLayouts();
        }
        public event Action LayoutUpdateHandled;
        public void UpdateLayouts() {
            try {
                var rects = _GetRectangles(Control.ClientSize);
                _Rects = rects;
                // Syncs that first appear in the layout are adopted here and given this host's
                // render factory.
                foreach (var sync in rects.Rects.Keys) {
                    if (!Syncs.Contains(sync)) {
                        Syncs.Add(sync);
                        sync.SetRenderFactory(_Factory);
                    }
                    var rect = rects.Rects[sync];
                    sync.View.Camera.ViewPortLeft = rect.Left;
                    // The layout rectangles are in window pixels, top down; the camera keeps the
                    // viewport's offset from the bottom, as GL counts it, and the full window
                    // height so it can turn that back into a top-down offset.
                    sync.View.Camera.ViewPortTop = Control.ClientSize.Height - rect.Bottom;
                    sync.View.Camera.WindowHeight = Control.ClientSize.Height;
                    sync.HasPlotsUnder = Array.IndexOf(rects.Order, sync) > 0;
                    sync.Resize(new Size(rect.Width, rect.Height));
                }
            } catch(Exception e) {
                _Logger.Error(e.ToString());
            }
        }

        Figure.SyncRectangles _Rects;
        bool _FirstFrame = true;

        void control_Paint() {
            Shorthand.Start("control_Paint");
            try {
                bool layout, refresh;
                // Requests made during this paint set the flag again and lead to one more paint
                // below.
                lock (_InvalidationLock) {
                    _OutstandingRequests = false;
                }
                lock (_Baton) {
                    // The first frame skips the pass before the visible render and the click-pick
                    // reads.
                    if (!_FirstFrame) {
                        _Renderer.ResetForNewFrame(true);
                        // Picks are drawn as the frame is, so what is drawn on top is picked, and a
                        // plot out of the layout (removed or hidden) leaves no picks behind.
                        foreach (var sync in _Rects.Order) {
                            _Renderer.SetActiveSubPlot(sync.SyncName);
                            sync.Render(_Renderer, true);
                        }
                        foreach (var sync in Syncs) {
                            sync.ReadClickPick();
                        }
                    }
                    _FirstFrame = false;
                    _Renderer.ResetForNewFrame(false);
                    foreach (var sync in _Rects.Order) {
                        _Renderer.SetActiveSubPlot(sync.SyncName, sync.ClearColor);
                        sync.SynchronizeAndSerialize();
                        sync.Render(_Renderer);
                    }
                    _Renderer.SwapBuffers();
                    // Marks the frame readable only after SwapBuffers has finished it. Each
                    // sync's saver reads the whole window, so a pane's screenshot holds the whole
                    // composed frame too.
                    foreach (var sync in _Rects.Order)
                        sync.ScreenShot.FrameIsNowReadable();
                    _Renderer.FreeGpuResources(false);
                }
                // Layout and refresh work is read and reset under the lock, then done outside it,
                // so new requests are not blocked.
                lock (_InvalidationLock) {
                    layout = _NeedsLayoutUpdate;
                    _NeedsLayoutUpdate = false;
                    _Invalidated = false;
                    refresh = _OutstandingRequests;
                    _OutstandingRequests = false;
                }
                if (layout)
                    UpdateLayouts();
                if (refresh) {
                    OnNeedsRefresh();
                }
            } catch (Exception panic) {
                // Paint errors are logged and not rethrown, so one bad frame does not end the UI
                // loop; as after a good frame, requests made meanwhile ask for the next paint.
                // A plot's redraw latch is reopened here too, as a frame that failed before its
                // SynchronizeAndSerialize (e.g. in a key handler) left it shut.
                foreach (var sync in Syncs.OfType<PlotSyncBase>())
                    sync.ReopenRedraw();
                lock (_InvalidationLock) {
                    _Invalidated = false;
                    if (_OutstandingRequests)
                        OnNeedsRefresh();
                }
                var config = Config.Get();
                bool dump = config.DumpOnCrash();
                _Logger.Fatal("---------------------------------", dump);
                _Logger.Fatal("Error during paint method: ", dump);
                _Logger.Fatal(panic.Message, dump);
                _Logger.Fatal(panic.StackTrace, dump);
              
            }
        }

        object _InvalidationLock = new object();
        bool _Invalidated;
        bool _OutstandingRequests;
        bool _NeedsLayoutUpdate;

        public void OnNeedsLayoutUpdate() {
            lock (_InvalidationLock) {
                _NeedsLayoutUpdate = true;
                OnNeedsRefresh();
            }
        }
        /// <summary>
        /// Joins requests: while an invalidate is pending, more calls only set
        /// _OutstandingRequests, which paint turns into one more repaint.
        /// </summary>
        public void OnNeedsRefresh() {
            lock (_InvalidationLock) {
                if (Control != null) {
                    _OutstandingRequests = true;
                    if (_Invalidated)
                        return;
                    _Invalidated = true;
                    Control.Invalidate();
                }
            }
        }
    }
}
