using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Forms;
using ObservatoryLib.Drawing;
using static ObservatoryLib.PlatformInjectionFactory;
namespace ObservatoryLib
{
/// <summary>
/// Base for plots: wires one sync to a stage of placed children and forwards its events; it can be
/// shown in one window or attached to controls, not both.
/// </summary>
public abstract class Viz: IDisplayable
{
    #region Public Members

    /// <summary>
    /// Color ranges mapped to colors for scatterplot nodes.
    /// </summary>
    public ColorController ColorRange {get; private set;}
    
    /// <summary>
    /// Text and position data.
    /// </summary>
    public ScreenAccessor Screen {get; private set;}
    
    /// <summary>
    /// Scaling, positioning, and organization of plot elements.
    /// </summary>
    public ScreenPlatform Stage {get; private set;}
    
    /// <summary>
    /// Sync exposed for control event handling and the like.
    /// </summary>
    public IPlotSyncBase Sync => _Sync;
    /// <summary>
    /// Reads through _Sync on each call, so it needs a non-null sync.
    /// </summary>
    public IObsLogger Logger => _Sync.Logger;
    #endregion
    
    public string VizName = "";
    
    // Buttons, paths, etc.
    public ColorHelper ColorHelper = new ColorHelper();
    
    // Saving Screenshots and animations: can be static or interactive, depending on how
    // the Viz is constructed.
    private IPlotSyncBase _Sync;
    private IScreenShotSaver _Saver;
    public void ForceRedraw() { Sync.ForceRedraw(); }
    public IScreenShotSaver Saver => _Saver;
    #region Sync Wiring
    
    /// <summary>
    /// Unpacks the source so both constructors share one wiring path.
    /// </summary>
    public Viz(IVizSource source)
    : this(source.Sync, source.ColorRange, source.Saver){}
    
    public void SetClearColor(Color? color = null)
    {
      // SetClearColor does nothing while no sync is set.
      if(_Sync != null)
      {
        _Sync.ClearColor = color;
      }
    }
    
    /// <summary>
    /// Order matters: the stage is added as the root item before FinalizeComposition; only then are
    /// the event handlers hooked.
    /// </summary>
    public Viz(IPlotSyncBase sync, ColorController colorRange, IScreenShotSaver saver)
    {
        _Sync = sync;
        ColorRange = colorRange;
        _Saver = saver;
        
        // Create the holding class for plot object data, and a data accessor.
        Stage = new ScreenPlatform();
        // The accessor wraps this same stage, so text and positions it reports follow later
        // placements.
        Screen = new ScreenAccessor(Stage);
        
        // Add the platform as the root syncable.
        sync.AddItem(Stage);
        
        // Only root syncables should be finalized.
        sync.FinalizeComposition();
        
        // Hook event listeners to redistribute syncher events.
        sync.NamedItemClicked += OnNamedItemClicked;
        sync.NamedItemMouseOver += OnNamedItemMouseOver;
        sync.FrameComplete += this.OnFrameComplete;
        sync.Redraw += OnBeginFrame;
    }
    
    /// <summary>
    /// Used to test nearby text.
    /// </summary>
    public Dictionary<ScreenString, Placement> AllScreenText()
    {
        // Only ScreenString keys are kept. ToDictionary throws if the same string appears twice
        // among the placements.
        return Stage.GetAllPlacements()
            .Where(i=> (i.Key is ScreenString))
            .ToDictionary(i=>(i.Key as ScreenString), i=>i.Value);
    }
    // Mouse Clicked.
    public event Action<MouseEventActivatedArgs> NamedItemClicked;
    /// <summary>
    /// These forwarders let callers subscribe to the Viz while the sync events stay hooked once in
    /// the constructor.
    /// </summary>
    private void OnNamedItemClicked(MouseEventActivatedArgs name)
    {
      if(this.NamedItemClicked != null) {
        this.NamedItemClicked(name);
      }
    }
    // End of frame.
    public event Action FrameComplete;
    private void OnFrameComplete()
    {
      if(this.FrameComplete != null) {
        this.FrameComplete();
      }
    }
    // Mouse Position.
    public event Action<Name> NamedItemMouseOver;
    private void OnNamedItemMouseOver(Name name)
    {
      if(this.NamedItemMouseOver != null) {
        this.NamedItemMouseOver(name);
      }
    }
    // Begin frame.
    public event Action BeginFrame;
    private void OnBeginFrame()
    {
      if(this.BeginFrame != null) {
        this.BeginFrame();
      }
    }
    #endregion Sync Wiring

    #region Interactive Visualizer Construction

    private Figure _SingleFigure;
    private TileFigure _CtrlFigure;
    /// <summary>
    /// A Viz can be shown in a window only once; a second call throws, and so does attaching to a
    /// control afterwards.
    /// </summary>
    public FigureWindow Display(Rectangle window, string title = null)
    {
        if(_SingleFigure != null) { throw new Exception("Cannot display the same Viz more than once"); }
        // The window figure wraps just this Viz's sync.
        _SingleFigure = new SingleFigure(new IPlotSyncBase[]{Sync});
        return _SingleFigure.Display(window, title);
    }
    
    public void AttachToControl(IGLControl control)
    {
        if(_SingleFigure != null) { throw new Exception("Cannot add plot to control because it was already displayed in its own window."); }
        // The control figure is created on first attach and reused, so several controls can share
        // it.
        if(_CtrlFigure == null) { _CtrlFigure = new TileFigure(this); }
        _CtrlFigure.Attach(control);
    }
    
    public bool DetachFromControl(IGLControl control)
    {
        // Returns false when nothing was ever attached.
        if(_CtrlFigure == null) { return false; }
        return _CtrlFigure.Detach(control);
    }
    
    #endregion InteractiveVisualizerConstruction

    #region Data Management
    /// <summary>
    /// Clears both the sync's items and the stage's placed children.
    /// </summary>
    public void ClearAll()
    {
      _Sync.RemoveAll();
      Stage.ClearChildren();
    }
    
    public void Add(ISyncable item)
    {
        _Sync.AddItem(item);
    }
    
    public void Add(params ISyncable[] item)
    {
        _Sync.Add(item);
    }
    public bool Remove(ISyncable item)
    {
      return _Sync.Remove(item);
    }
    #endregion Data Management

    #region Screenshots
    
    // filename includes file extension.
    public void SaveScreenShot(string filename)
    {
      // The second argument is true here; the background menu passes false.
      _Saver.SaveScreenShot(filename, true);
    }
    
    /// <summary>
    /// Call back with the next bitmap.
    /// </summary>
    public void ObtainScreenShot(Action<Bitmap> onComplete)
    {
      _Saver.ObtainScreenShot(true, onComplete);
    }

    /// <summary>
    /// Produce an animation by taking screenshots at certain points, and calling back
    /// with the list of screenshots.
    /// </summary>
    public Action BeginRecording(Action<List<Bitmap>> onComplete, Action<int> doEachFrame = null, int maxFrames = -1, int minMsPerFrame = -1, int timeoutMs=-1)
    {
        // Each recording run has its own stop flag, lock and start time.
        bool stop = false;
        object baton = new object();
        var start = DateTime.UtcNow;
        // Assigned after DoEachFrame returns. A frame can only complete once ForceRedraw has been
        // requested, so complete never sees null.
        Action cancel = null;
        
        // List of bitmaps.
        List<Bitmap> ret = new List<Bitmap>();
        
        // Stop recording and call back with the list of bitmaps.
        Action complete = ()=>
        {
            // Setting stop first makes frames that are still in flight drop their bitmaps.
            stop = true;
            cancel();
            // The callback runs as a task, so it does not hold the frame lock or block the render
            // thread.
            TaskRun(()=>{ if(onComplete != null) {onComplete(ret);} });
        };
        
        // Handler for when a frame is obtained.
        var last = DateTime.UtcNow;
        Action<Bitmap> getFrame = (bmp)=>
        {
            lock(baton)
            {
                // Bitmaps arriving after completion are ignored.
                if(stop) { return; }
                
                // Check delay against last frame.
                var curr = DateTime.UtcNow;
                
                // Frames closer than minMsPerFrame to the last kept frame are dropped. The default
                // -1 keeps every frame.
                if((curr - last).TotalMilliseconds > minMsPerFrame)
                {
                  ret.Add(bmp);
                  last = curr;
                }
                
                // Completes on timeout, or when maxFrames bitmaps are kept. The default -1 turns
                // off the frame limit.
                if(TimedOut(start, timeoutMs) || (maxFrames >= 0 && ret.Count >= maxFrames))
                {
                    complete();
                }
            }
        };
        
        // Handler for requesting screenshot when a frame is complete.
        Action<int> each = (i)=>
        {
            if(doEachFrame != null) {doEachFrame(i); }
            // The frame is collected asynchronously through getFrame, not here.
            _Saver.ObtainScreenShot(true, getFrame);
        };
        
        // maxFrames also limits how many frames are requested; no delay or timeout is passed,
        // because getFrame handles the timeout.
        cancel = DoEachFrame(each, maxFrames, -1, -1);
        // The returned canceller takes the same lock, so it cannot run in the middle of a frame.
        return ()=> {lock(baton) { if(!stop) { complete(); } }
        };
    }
    
    private static bool TimedOut(DateTime start, int timeout)
    {
      // A negative timeout never expires.
      if(timeout < 0) { return false; }
      var curr = DateTime.UtcNow;
      return (curr - start).TotalMilliseconds > timeout;
    }

    // Each time a new frame is complete, call the given action.
    // Calls with increasing i, starting with 0.
    public Action DoEachFrame(Action<int> a, int maxFrames = -1, int msDelayPerFrame = -1, int timeoutMs=-1)
    {
        // The frame counter, busy flag and lock are captured per call, so separate DoEachFrame
        // loops do not interfere.
        int i = 0;
        bool updating = false;
        object baton = new object();
        var start = DateTime.UtcNow;
        
        bool stop = false;
        
        // Handler for when a frame is complete.
        Action handler = ()=>{ };
        
        // Defunct the frame handler early, remove it from notifications.
        Action cancel = ()=>
        { lock(baton) { stop = true; FrameComplete -= handler; }
        };
        
        // Handler for when a frame is complete.
        handler = ()=>
        {
            // Both the stop check and setting the busy flag happen under the lock, so only one
            // frame is handled at a time.
            lock(baton)
            {
                // See if the handler thread has been stopped
                if(stop || (maxFrames >= 0 && i >= maxFrames || TimedOut(start, timeoutMs)))
                {
                    stop = true;
                    // The handler unsubscribes itself, so a stopped loop costs nothing on later
                    // frames.
                    FrameComplete -= handler;
                    return;
                }
                
                // If we're still handling the prior frame, early return.
                if(updating) {return;}
                
                // Should guarantee that many threads don't share the lock.
                updating = true;
            }
            
            // Begin handling frame.  Should be fast, thanks to the above guarantee.
            a(i);
            
            // Finish handling frame, prepare for next frame.
            lock(baton)
            {
                // Requests the next frame, because the loop runs only as long as frames keep
                // completing.
                Sync.ForceRedraw();
                updating = false;
                // Any positive delay throws after the first frame has been handled.
                if(msDelayPerFrame > 0)
                {
                    // Fixed per-frame delays are not supported.
                    throw new NotSupportedException();
                }
            }
            // Incremented outside the lock. Only one handler passes the busy flag, so the
            // increments stay in order.
            i++;
        };
        FrameComplete += handler;
        // Starts the loop by forcing a first frame.
        Sync.ForceRedraw();
        
        // Support stopping the handler early.
        return cancel;
    }
    #endregion Screenshots
    
    #region Stage Configuration
    /// <summary>
    /// Convienience method for creating and placing a color bar.  If placement is null,
    /// the colorbar is placed at either TopCenter(0) or RightMiddle(0).
    /// </summary>
    public ContinuousColorBar AddColorBar(string label = null,
      double fontSize = 16, double length = 320,
      double? thickness = null, bool horizontal = false,
      Placement placement = null)
    {
      // Resolve default placement, tune scrollbar thickness to font size.
      if(placement == null)
      {
        placement = horizontal ? Placement.TopCenter(0) : Placement.RightMiddle(0);
      }
      // With no thickness given, thickness = fontSize × golden ratio; for example 16 gives about
      // 25.9.
      double thick = thickness == null ? fontSize * SpiralColorSequence.GoldenRatio : (double)thickness;
      
      // Initialize and add the item.
      var sb = new ContinuousColorBar(length, thick, fontSize, label, horizontal);
      // Placed at layer 0.
      Stage.PlaceChild(sb, placement, 0);
      
      return sb;
    }
    
    public ScreenLegend AddLegend(List<Tuple<string, IColor>> items = null,
      bool horizontal = false,
      Placement placement = null,
      double fontSize = 16)
    {
      // Resolve default placement.
      if(placement == null)
      {
        // Horizontal legends go at the top centre and vertical ones at the upper right, inset by
        // the given fractions.
        placement = horizontal ? Placement.TopCenter(0.05) : Placement.UpperRight(0.05, 0.03);
      }
      
      // Item size is (fontSize × golden ratio, fontSize).
      var legend = new ScreenLegend(new Vector2d(fontSize * SpiralColorSequence.GoldenRatio, fontSize), fontSize, items);
      legend.SetLayoutHorizontal(horizontal);
      Stage.PlaceChild(legend, placement, 0);
      return legend;
    }
    
    #endregion Stage Configuration

    #region Widgets
    public void AddInputVisualizer(Placement placement = null)
    {
      var iv = new InputVisualizer();
      
      if(placement == null)
      {
        // With no placement, the visualizer's upper right corner is placed at fractional position
        // (1, 0), the upper right of the window.
        this.Stage.PlaceChildFractional(iv, new Vector2d(1, 0), null, AlignmentType.High, AlignmentType.Low);
      }
      else
      {
        Stage.PlaceChild(iv, placement);
      }
    }
    #endregion Widgets
    
    #region Misc.
    protected static Size DefaultSize = new Size(600,500);
    /// <summary>
    /// Static initializers run in textual order, so DefaultSize is set before these read it.
    /// </summary>
    protected static int DefaultWidth = Viz.DefaultSize.Width;
    protected static int DefaultHeight = Viz.DefaultSize.Height;
    
    // Interactions

    #region Background Interactions
    // Setup screenshot capabilities.
    protected static ScreenShotSaver SetupScreenShotSaver(PlotSyncBase sync, BackgroundInteractions background, string name = null)
    {
      // Save screenshots.
      ScreenShotSaver saver = new ScreenShotSaver();
      saver.Name = name;
      // The saver gets its renderer only when the sync creates one.
      sync.RendererCreated += saver.SetRenderer;
      // Null filename: the menu item and Ctrl+S pass false, where the public API passes true.
      background.AddMenuItem("Save Screenshot", ()=>saver.SaveScreenShot(null, false));
      // Fires on KeyDown while LControlKey and S are held.
      background.RegisterAction(new UserAction(
        new ActivationPrecondition(true, new HoldingState(false, false, new List<ObservatoryLib.Forms.Keys>(){ObservatoryLib.Forms.Keys.LControlKey, ObservatoryLib.Forms.Keys.S}, false), null, null),
        "Save a screenshot", ()=>saver.SaveScreenShot(null, false), InputEventType.KeyDown, MenuItemInfo.SaveScreenShot(), null));
      
      // Support screenshot requests through IPlotSyncBase interface.
      sync.ScreenShot = saver;
      
      return saver;
    }
    #endregion Background Interactions
  
    #endregion Misc.
  }
}
