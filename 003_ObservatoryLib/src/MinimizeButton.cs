/*
 * A minimize button with hover text "Hide " plus the name; a null name leaves "Hide ", which the
 * base trims to "Hide". It draws a bar with an arrow pointing at it inside a half-thickness
 * outline, and the same direction sets both the hover placement and the orientation.
 */
namespace ObservatoryLib
{
    public class MinimizeButton : AutoHideButton
    {
        public MinimizeButton(ControlDirection direction, string name = null, double size = 40)
            :base(direction, direction, "Hide " + name, Colors.Black, size, 0.1)
        {
            // The bar lies at unit y 0.1 and the arrow tip at y 0.2, so Pos puts both on the side
            // it maps y = 0 to for the given direction.
            PlaceLine(0.1, 0.1, 0.9, 0.1);
            PlaceLine(0.5, 0.2, 0.5, 0.9);

            PlaceLine(0.5, 0.2, 0.3, 0.4);
            PlaceLine(0.5, 0.2, 0.7, 0.4);
            PlaceLine(0.45, 0.225, 0.55, 0.225);
            

            _Thickness *= .5;
            PlaceLine(0, 0, 0, 1);
            PlaceLine(0, 1, 1, 1);
            PlaceLine(1, 1, 1, 0);
            PlaceLine(1, 0, 0, 0);

            Init(_Stage, Border());
        }
    }
}
