/*
 * A close button with hover text "Close". It draws an X from two diagonals at full thickness, then
 * a square outline at half thickness, and the drawing is always oriented Down.
 */
namespace ObservatoryLib
{
    public class CloseButton : AutoHideButton
    {
        public CloseButton(ControlDirection hoverDir, double size = 15)
            : base(hoverDir, ControlDirection.Down, "Close", Colors.Black, size, 0.15)
        {

            PlaceLine(0.2, 0.2, 0.8, 0.8);
            PlaceLine(0.8, 0.2, 0.2, 0.8);

            // The diagonals are placed before the halving, so only the outline uses the thinner
            // stroke.
            _Thickness *= .5;
            PlaceLine(0, 0, 0, 1);
            PlaceLine(0, 1, 1, 1);
            PlaceLine(1, 1, 1, 0);
            PlaceLine(1, 0, 0, 0);

            Init(_Stage, Border());
        }
    }
}
