namespace ObservatoryLib
{
    /// <summary>
    /// Fixed points of GL space.
    /// </summary>
    public static class CoordinateConverter
    {
        /// <summary>
        /// The centre of GL space, the origin: the camera's default subject, around which the
        /// visible volume is laid out.
        /// </summary>
        public static readonly Vector3d ConversionCenterGl = new Vector3d(0, 0, 0);
    }
}
