namespace ObservatoryLib
{
    /// <summary>
    /// A column of fixed width whose children sit at given heights, aligned to its left edge
    /// (Low), middle (Center), right edge (High) or spanning it (Stretch).
    /// </summary>
    public class ScreenColumn : ScreenStage
    {
        private readonly AlignmentType _Alignment;

        public ScreenColumn(double width, AlignmentType alignment) : base("column")
        {
            _Alignment = alignment;
            SetMinWidth(width);
        }

        /// <summary>
        /// Places the child with its top y pixels below the column's top.
        /// </summary>
        public void PlaceChildInColumn(ScreenBase child, double y)
        {
            double fraction = 0;
            double expand = 0;
            var alignment = _Alignment;
            switch (_Alignment)
            {
                case AlignmentType.Center: fraction = 0.5; break;
                case AlignmentType.High: fraction = 1; break;
                case AlignmentType.Stretch: expand = 1; alignment = AlignmentType.Low; break;
            }
            PlaceChild(child, new Placement(new Vector2d(fraction, 0), new Vector2d(expand, 0), new Vector2d(0, y), alignment, AlignmentType.Low));
        }
    }
}
