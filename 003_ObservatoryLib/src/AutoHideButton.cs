/*
 * Base for small square icon buttons drawn from line segments on a stage, with a text label that
 * shows when the mouse enters and hides when it leaves. The constructor sets up the stage, the
 * hover label and the mouse handlers. Subclasses then call PlaceLine with coordinates in a unit
 * square, which Pos scales by the button size and turns to suit the position direction. They
 * finish by calling Init with the stage and a border. The label starts hidden, and the first mouse
 * move after construction hides it again before that handler unsubscribes itself.
 */
using ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib
{
    public abstract class AutoHideButton : ScreenCanvas
    {
        protected ScreenLabel _HoverText;

        ControlDirection _PosDirection;
        double _Size;
        protected double _Thickness;
        Color _Color;
        public AutoHideButton(ControlDirection hoverDirection, ControlDirection posDirection, string hoverText, Color color, double size = 40, double thickFrac = 0.15)
            :base(null)
        {
            _PosDirection = posDirection;
            _Color = color;
            _Size = size;
            // Stroke width is a fraction of the size, for example size 40 and thickFrac 0.15 give
            // 6. Subclasses may change _Thickness between PlaceLine calls, and only the lines
            // placed after the change use the new width.
            _Thickness = thickFrac * _Size;

            // Trimming makes a text of spaces alone count as empty, which the mouse-enter handler
            // treats as having no label to show.
            _HoverText = new ScreenLabel(hoverText.Trim(), 16, false);

            // The stage is kept at least size by size, so the unit-square drawing always fits
            // inside it.
            _Stage.SetMinSize(size, size);

            _Stage.PlaceChild(_HoverText, HoverPlacement(hoverDirection, size));
            
            this.Actions.MouseEnterAny += Actions_MouseEnterAny;
            this.Actions.MouseLeaveAny += Actions_MouseLeaveAny;
            this.Actions.MouseMoveOccurred += Actions_MouseMoveOccurred;

            this.DoAtSync(() =>
                {
                    _HoverText.IsVisible = false;
                });

            SetMargin(0);
        }

        void Actions_MouseMoveOccurred(MouseEventArgs obj)
        {
            DoAtSync(() =>
            {
                _HoverText.IsVisible = false;
            });
            // The handler removes itself, so only the first mouse move hides the label and later
            // moves leave it alone.
            this.Actions.MouseMoveOccurred -= Actions_MouseMoveOccurred;
        }

        void Actions_MouseLeaveAny(MouseEventArgs obj)
        {
            DoAtSync(() =>
            {
                _HoverText.IsVisible = false;
            });
        }

        void Actions_MouseEnterAny(MouseEventArgs obj)
        {
            DoAtSync(() =>
            {
                // An empty label is never shown; ColumnOptionsButton relies on this by passing "".
                if(_HoverText.Text.Length == 0)
                    return;

                _HoverText.IsVisible = true;
            });
        }

        public static ScreenBorder Border()
        {
            return new ScreenBorder("", new TargetStateSet<Color>(Colors.White, Colors.FaintBlue, Colors.LightBlue), ScreenBorder.SelectableBorderWhite(), 0);

        }

        protected ScreenStage _Stage = new ScreenStage(null);
        /// <summary>
        /// Anchors the label at the midpoint of the edge named by dir, with the cross-axis
        /// alignment chosen per edge. For example, Up with size 40 gives the anchor (20, 0),
        /// centered in X and High in Y. Any other direction value throws.
        /// </summary>
        public static Placement HoverPlacement(ControlDirection dir, double size)
        {
            switch (dir)
            {
                case ControlDirection.Up:
                    return Placement.Literal(new Vector2d(size * 0.5, 0), AlignmentType.Center, AlignmentType.High);
                case ControlDirection.Down:
                    return Placement.Literal(new Vector2d(size * 0.5, size), AlignmentType.Center, AlignmentType.Low);
                case ControlDirection.Left:
                    return Placement.Literal(new Vector2d( 0, size * 0.5), AlignmentType.High, AlignmentType.Center);
                case ControlDirection.Right:
                    return Placement.Literal(new Vector2d(size, size * 0.5), AlignmentType.Low, AlignmentType.Center);
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Scales unit coordinates by _Size. Up keeps them as they are, Left swaps x and y, Down
        /// flips y, and Right swaps and flips. For example, with size 20, (0.5, 0.2) becomes (10,
        /// 16) under Down and (16, 10) under Right.
        /// </summary>
        protected Vector2d Pos(double x, double y)
        {
            x *= _Size;
            y *= _Size;
            switch (_PosDirection)
            {
                case ControlDirection.Up: return new Vector2d(x, y);    
                case ControlDirection.Left: return new Vector2d(y, x);
                case ControlDirection.Down: return new Vector2d(x, _Size - y);
                case ControlDirection.Right: return new Vector2d(_Size - y, x);
                default: throw new Exception();
            }
        }
        protected void PlaceLine(double x1, double y1, double x2, double y2)
        {
            var p1 = Pos(x1, y1);
            var p2 = Pos(x2, y2);


            // Each line is placed at the origin with Low alignment, because its endpoints are
            // already in stage coordinates and ScreenLine reports a content size of zero.
            _Stage.PlaceChildLiteral(new ScreenLine(p1, p2, _Thickness, _Color), new Vector2d(0,0), AlignmentType.Low, AlignmentType.Low);
        }

    }
}
