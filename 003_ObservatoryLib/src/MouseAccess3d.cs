/*
 * Turns raw mouse move and mouse press events into events that carry the window pixel and a ray in
 * data coordinates, for picking in a 3D view. Handlers are attached to Actions when the object is
 * added to a sync and detached before the base removal, both under _Baton. MakeArgs, also under
 * the lock, turns the window pixel into a screen pixel, unprojects it into a world ray, and maps
 * that ray into data space.
 */
using System;
using ObservatoryLib;

namespace ObservatoryLib
{
    public class Mouse3dEventArgs : MouseEventActivatedArgs
    {
        public readonly Vector2d Pixel;
        public readonly Ray3 World;
        public readonly double Depth;

        public Mouse3dEventArgs(MouseEventActivatedArgs args, Ray3 world, double depth) : base(args)
        {
            this.Pixel = new Vector2d(args.X, args.Y);
            this.World = world;
            this.Depth = depth;
        }

        public override string ToString()
        {
            return $"P:({Pixel.X},{Pixel.Y}) | W: {World.ToString()}";
        }
    }
    public class MouseAccess3d : ScreenPlatform
    {
        public MouseAccess3d()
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

        private Mouse3dEventArgs MakeArgs(MouseEventActivatedArgs obj)
        {
            lock (_Baton)
            {
                var screenCoords = _Sync.View.Camera.WindowPixelToScreenPixel(new Vector2d(obj.X, obj.Y));
                var screen = _Sync.View.Camera.UnprojectRay(screenCoords);
                var w1 = screen.Origin;
                // Two points are converted instead of the direction alone, so the direction
                // follows whatever mapping ToDataCoords applies, and it is then unitized. For
                // example, if origin (0,0,0) and (1,0,0) map to (0,0,0) and (2,0,0), the data
                // direction is (1,0,0).
                var w2 = w1 + screen.Direction;
                var dataW1 = _Sync.View.Converter.ToDataCoords(w1);
                var dataW2 = _Sync.View.Converter.ToDataCoords(w2);
                var world = new Ray3(dataW1, (dataW2 - dataW1).Unitize());
                // Depth is always passed as 0 here.
                return new Mouse3dEventArgs(obj, world, 0);
            }
        }

        public event Action<Mouse3dEventArgs> Moved;
        public event Action<Mouse3dEventArgs> Clicked;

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
