/*
 * An options button with no hover text, drawn as two chevrons that meet at (0.5, 0.2) and (0.5,
 * 0.8) in unit coordinates. It uses a light gray selectable transparent border.
 */
using ObservatoryLib.Drawing;
namespace ObservatoryLib
{
    public class ColumnOptionsButton : AutoHideButton
    {
        public ColumnOptionsButton(double size = 15)
            : base(ControlDirection.Down, ControlDirection.Up, "", Colors.Black, size, 0.1)
        {
            PlaceLine(0.3, 0.4, 0.5, 0.2);
            PlaceLine(0.7, 0.4, 0.5, 0.2);

            PlaceLine(0.3, 0.6, 0.5, 0.8);
            PlaceLine(0.7, 0.6, 0.5, 0.8);

            ScreenBorder border = new ScreenBorder("", new TargetStateSet<Color>(Colors.LightGray, Colors.FaintBlue, Colors.LightBlue), ScreenBorder.SelectableBorderTransparent(), 0);
            Init(_Stage, border);

            // Ties the button's mouse-alive state to its own OnMouseAliveFunc, with distance type
            // Both and the values 50 and 200.
            SetIsMouseAliveProxy(this, m => OnMouseAliveFunc(m, XYDistType.Both, 50, 200));
        }
    }
}
