namespace ObservatoryLib
{
    /// <summary>
    /// A screen element pinned to a point of a 3-D plot (TextAccessor3d's data-anchored labels);
    /// it follows the point as the camera orbits.
    /// </summary>
    public class ScreenInData3<TX, TY, TZ> : ScreenInData<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public ScreenInData3(ScreenBase content, V3<TX, TY, TZ> location, AlignmentType x, AlignmentType y, Vector2d? pixelOffset = null)
            : base(content, location, x, y, pixelOffset)
        {
        }
    }
}
