/*
 * Turns raw mouse move and mouse press events into events that carry both the window pixel and the
 * matching 2D data coordinate. MouseAccess2d attaches its handlers to Actions when it is added to
 * a sync and detaches them before the base removal, both under the _Baton lock. Each event goes
 * through MakeArgs, which asks the camera to turn the window pixel into a screen pixel and then
 * asks the view for data coordinates, so the view must implement IViewer2d.
 */
using System;
using ObservatoryLib;

namespace ObservatoryLib
{
    public class Mouse2dEventArgs : MouseEventActivatedArgs
    {
        public readonly Vector2d Pixel;
        public readonly Vector2d World;

        public Mouse2dEventArgs(MouseEventActivatedArgs args, Vector2d world) : base(args)
        {
            this.Pixel = new Vector2d(args.X, args.Y);
            this.World = world;
        }

        public override string ToString()
        {
            // The pixel prints as stored, and the world coordinates print with three decimals, so
            // 1.23456 shows as 1.235.
            return $"P:({Pixel.X},{Pixel.Y}) | W:({World.X.ToString("f3")},{World.Y.ToString("f3")})";
        }
    }

    public class MouseAccess2d : ScreenPlatform
    {
        public MouseAccess2d()
        {

        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);

                Actions.MouseMoveOccurred += Actions_MouseMoveOccurred;
                Actions.MouseDownOccurred += Actions_MouseDownOccurred;
            }
        }
        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                Actions.MouseMoveOccurred -= Actions_MouseMoveOccurred;
                Actions.MouseDownOccurred -= Actions_MouseDownOccurred;

                base.RemoveFromSync();
            }
        }

        private Mouse2dEventArgs MakeArgs(MouseEventActivatedArgs obj)
        {
            var world = (_Sync.View as IViewer2d).PixelToDataCoords(_Sync.View.Camera.WindowPixelToScreenPixel(new Vector2d(obj.X, obj.Y)));
            return new Mouse2dEventArgs(obj, world);
        }

        public event Action<Mouse2dEventArgs> Moved;
        public event Action<Mouse2dEventArgs> Clicked;

        private void Actions_MouseDownOccurred(MouseEventActivatedArgs obj)
        {
            Clicked?.Invoke(MakeArgs(obj));
        }

        private void Actions_MouseMoveOccurred(MouseEventActivatedArgs obj)
        {
            Moved?.Invoke(MakeArgs(obj));
        }
    }
}
