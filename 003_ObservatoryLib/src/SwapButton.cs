/*
 * A swap button with hover text "Swap " plus the name. It draws two opposite arrows inside a
 * half-thickness outline, and the hover direction passes through Perp to set the drawing
 * orientation.
 */
namespace ObservatoryLib
{
    public class SwapButton : AutoHideButton
    {
        public SwapButton(ControlDirection hoverDir, string name = null, double size = 20)
            :base(hoverDir, Perp(hoverDir), "Swap " + name, Colors.Black, size, 0.1)
        {

            // The left arrow runs up to its tip at y 0.15 and the right arrow down to its tip at y
            // 0.85, in unit coordinates.
            PlaceLine(0.3, 0.15, 0.3, 0.85);

            PlaceLine(0.15, 0.3, 0.3, 0.15);
            PlaceLine(0.45, 0.3, 0.3, 0.15);
            
            PlaceLine(0.7, 0.85, 0.7, 0.15);

            PlaceLine(0.85, 0.7, 0.7, 0.85);
            PlaceLine(0.55, 0.7, 0.7, 0.85);


            _Thickness *= .5;
            PlaceLine(0, 0, 0, 1);
            PlaceLine(0, 1, 1, 1);
            PlaceLine(1, 1, 1, 0);
            PlaceLine(1, 0, 0, 0);

            Init(_Stage, Border());
        }
        /// <summary>
        /// Maps Up and Right to Up and every other direction to Right, so the drawing is only ever
        /// oriented Up or Right, and Right swaps the axes.
        /// </summary>
        static ControlDirection Perp(ControlDirection c)
        {
            switch (c)
            {
                case ControlDirection.Up:
                case ControlDirection.Right:
                    return ControlDirection.Up;
                default:
                    return ControlDirection.Right;
            }
        }
    }
}
