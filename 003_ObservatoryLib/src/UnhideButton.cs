/*
 * An un-hide button with hover text "Un-Hide " plus the name. It draws a plus sign inside a square
 * outline, always oriented Up.
 */
namespace ObservatoryLib
{
    public class UnhideButton : AutoHideButton
    {
        public UnhideButton(ControlDirection hoverDirection, string name = null, double size = 40)
            :base(hoverDirection, ControlDirection.Up, "Un-Hide " + name, Colors.Black, size, 0.15)
        {
            PlaceLine(0.2, 0.5, 0.8, 0.5);
            PlaceLine(0.5, 0.2, 0.5, 0.8);

            // The outline uses a third of the plus sign's width, for example 6 becomes 2 at size
            // 40.
            _Thickness /= 3;

            PlaceLine(0, 0, 0, 1);
            PlaceLine(0, 1, 1, 1);
            PlaceLine(1, 1, 1, 0);
            PlaceLine(1, 0, 0, 0);

            Init(_Stage, Border());
            // Ties the mouse-alive state to OnMouseAliveFunc with distance type Both and the
            // values 50 and 300.
            SetIsMouseAliveProxy(this, m => OnMouseAliveFunc(m, XYDistType.Both, 50, 300));
        }


    }
}
