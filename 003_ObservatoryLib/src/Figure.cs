/*
 * Lets a set of plot syncs be shown in two ways: inside an existing control through Attach, or in
 * a platform window through Display. Both paths lazily create one MultiSyncHost from the sync list
 * and the subclass's GetSyncRectangles layout function. Subclasses add or remove child syncs
 * through RegisterChild and UnregisterChild, and call OnLayoutUpdated when placement changes; that
 * call only reaches the host once it exists. Raising Disposing runs the close action a
 * FigureWindow registers. SingleFigure gives every sync the whole surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public abstract class Figure : IDisplayable
    {
        /// <summary>
        /// Stays null until Attach or Display first runs; its presence is what _Displaying reports.
        /// </summary>
        public MultiSyncHost Host;
        private Action                _WindowCloseAction;
        private IWindowDisplayer      _Displayer;

        /// <summary>
        /// Layout result for one surface size: where each sync is drawn, the order to draw them in,
        /// and which sync is named for screenshots.
        /// </summary>
        public class SyncRectangles
        {
            public Dictionary<IPlotSyncBase, Rectangle> Rects;
            public IPlotSyncBase[] Order;
            public IPlotSyncBase Screenshot;
            public SyncRectangles(Dictionary<IPlotSyncBase, Rectangle> rects, IPlotSyncBase[] order, IPlotSyncBase screenshot)
            {
                Rects = rects;
                Order = order;
                Screenshot = screenshot;
            }
        }

        protected abstract SyncRectangles GetSyncRectangles(Size size);

        public event Action NowDisplaying;
        public event Action Disposing;
        public event Action FrameComplete;

        protected void OnFrameComplete()
        {
            if (FrameComplete != null)
                FrameComplete();
        }

        public void ForceRedraw()
        {
            foreach (var c in _Syncs)
                c.ForceRedraw();
        }

        /// <summary>
        /// Guards creation of Host and _Displayer so that concurrent Attach, Detach and Display
        /// calls end up sharing one host.
        /// </summary>
        private object _Baton = new object();

        /// <summary>
        /// Composite of all syncs from child Viz's, given at construction if for advanced freeform purposes (nested
        /// GridLayout and alike).
        /// </summary>
        protected List<IPlotSyncBase> _Syncs = new List<IPlotSyncBase>();
        public Figure(params IPlotSyncBase[] syncs)
        {
            foreach (var i in syncs)
                _Syncs.Add(i);
            
            // Because this handler is attached in every constructor call, Disposing is never null,
            // which lets Display invoke it without a check.
            Disposing += () =>
            {
                if (_WindowCloseAction != null)
                    _WindowCloseAction();
            };
        }

        public void SetFigureWindowCloseAction(Action window)
        {
            _WindowCloseAction = window;
        }

        protected bool _Displaying { get {return Host != null; } }

        /// <summary>
        /// For placing figures on a window.
        /// </summary>
        public MultiSyncHost Attach(IGLControl control)
        {
            lock (_Baton)
            {
                // Host is created on first use and then reused. Display creates it the same way,
                // so a figure that is attached to a control and also shown in a window shares one
                // host.
                if (Host == null)
                    Host = new MultiSyncHost(GetSyncRectangles, _Syncs);

                Host.TryAttachToControl(control);
                return Host;
            }
        }

        /// <summary>
        /// For placing figures on a window.
        /// </summary>
        public bool Detach(IGLControl control)
        {
            lock (_Baton)
            {
                if (Host == null)
                    return false;
                return Host.TryDetachFromControl(control);
            }
        }

        public FigureWindow Display(Rectangle window, string title = null)
        {
            lock (_Baton)
            {
                if (_Displayer == null)
                {
                    _Displayer = PlatformInjectionFactory.CreateWindowDisplayer();
                    // Adds the handlers subscribed to NowDisplaying at this moment; handlers
                    // subscribed to the figure later are not forwarded, because the delegate value
                    // is read here.
                    _Displayer.NowDisplaying += NowDisplaying;
                    // The displayer's argument is dropped; the figure's Disposing then runs the
                    // window close action set through SetFigureWindowCloseAction.
                    _Displayer.Disposing += _ => Disposing();
                }
                if (Host == null)
                {
                    Host = new MultiSyncHost(GetSyncRectangles, _Syncs);
                }
                return _Displayer.Display(this, window, title);
            }
        }

        protected void RegisterChild(Viz v)
        {
            _Syncs.Add(v.Sync);
            // Children registered before Host exists are not hooked to its refresh here.
            if (Host != null)
                v.Sync.Redraw += Host.OnNeedsRefresh;
        }

        protected void UnregisterChild(Viz v)
        {
            _Syncs.Remove(v.Sync);
            if ( Host != null )
                v.Sync.Redraw -= Host.OnNeedsRefresh;
            OnLayoutUpdated();
        }

        /// <summary>
        /// API method - whenever the configuration of sub-figures changes (inset locations, splitter locations, etc).
        /// Should also be called whenever the layout-logic of the Host changes (which syncs to display, for exampple).
        /// </summary>
        protected void OnLayoutUpdated()
        {
            if (!_Displaying)
                return;
            Host.OnNeedsLayoutUpdate();
        }
    }

    public class SingleFigure : Figure
    {
        public SingleFigure(params IPlotSyncBase[] syncs) : base(syncs) { }

        protected override SyncRectangles GetSyncRectangles(Size size)
        {
            // Every sync covers the full surface, e.g. size 800x600 gives each one the rectangle
            // (0,0,800,600). Draw order is registration order, and the last sync is the screenshot
            // one. An empty _Syncs makes Last throw InvalidOperationException, and a sync listed
            // twice makes ToDictionary throw ArgumentException.
            return new SyncRectangles(_Syncs.ToDictionary(i => i, i => new Rectangle(new Point(0, 0), size)), _Syncs.ToArray(), _Syncs.Last());
        }

        //hack while figures and libraries don't have proper dependencies
        public SyncRectangles PublicSyncRectangles(Size size)
        {
            return GetSyncRectangles(size);
        }
    }
}
