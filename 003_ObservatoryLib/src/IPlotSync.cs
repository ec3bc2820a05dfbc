using ObservatoryLib.Drawing;
using System;
using System.Threading.Tasks;

namespace ObservatoryLib
{
    /// <summary>
    /// Baton is the lock shared with the other members of the sync group.
    /// </summary>
    public interface IPlotSyncBase
    {
        Name SyncName { get; }
        NamedLock Baton { get; }

        void SynchronizeAndSerialize();
        void Render(IRenderer r, bool isClickPick = false);
        void ReadClickPick();

        IViewer View { get; }
        IColorViewManager ColorConversion { get; }
        SyncDisplayQueue DisplayQueue { get; }
        IScreenShotSaver ScreenShot { get; set; }
        IObsLogger Logger { get; }
        /// <summary>
        /// FirstSettledTask completes at the same point that FirstSettled fires.
        /// </summary>
        Task FirstSettledTask { get; }
        event Action FirstSettled;
        bool SettledOnce { get; }

        event Action FirstRenderComplete;
        int CompletedFrames { get; }
        event Action FrameComplete;
        event Action SynchronizationComplete;

        void SetRenderFactory(RendererFactory factory);

        CompleteBufferSet BufferSet { get; }

        event Action ColorDataRangeHasUpdated;
        Bounds<Real> GetColorDataRange();


        event Action PresentItemsUpdated;
        System.Collections.Generic.List<T> ContentOfType<T>() where T : class;

        event Action<Size, RectangularArea> WindowSizeUpdated;
        /// <summary>
        /// Total = viz + axis areas.
        /// Viz area = viz
        /// </summary>
        RectangularArea GetWindowArea(WindowAreaType type = WindowAreaType.VizOnly);

        /// <summary>
        /// A null screenArea is passed when no explicit area is given.
        /// </summary>
        void Resize(Size size, RectangularArea screenArea = null);
        // Redraw has explicit override support so that inheriting classes
        // can prevent unnecessary rendering requests from happening
        event Action Redraw;
        void ForceRedraw();

        event Action<MouseEventActivatedArgs> NamedItemClicked;
        event Action<Name> NamedItemMouseOver;

        /// <summary>
        /// isOriginalComposition marks items added as part of the initial figure.
        /// </summary>
        void Add(ISyncable[] item, bool isOriginalComposition = false);
        bool Remove(ISyncable item);
        void RemoveAll();

        void FinalizeComposition();
        void RegisterSyncable(ISyncable item);
        void UnregisterSyncable(ISyncable item);

        void Dispose();
        Color? ClearColor { get; set; }
        /// <summary>
        /// Set by the window's layout: true when other plots of the window are drawn before this
        /// one, under it.
        /// </summary>
        bool HasPlotsUnder { get; set; }
    }

    /// <summary>
    /// Adds conversions from data to scaled space and to pixels for the concrete point type.
    /// </summary>
    public interface IPlotSync<TP, TV> : IPlotSyncBase where TP: IPoint<TP, TV> where TV : IV<TV>
    {
        Vector3 ToScaled(TV data);

        Vector2d ToPixels(TV data);
    }
}
