namespace ObservatoryLib
{
    using ObservatoryLib.Drawing;

    /// <summary>
    /// Stores potential uniforms to be sent when a program is next used.
    /// </summary>
    public class PendingUniforms
    {
        public bool? ClickPick;
        public ColorMap Colors;
        public Interval? ColorMinMax;
        public RectangularArea ScreenFrac;
        public Size? Viewport;
        public ConversionParameters? Conversion;
        public Matrix4? ModelView;
        public Matrix4? Projection;
        public float? MaxPointSize;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PendingUniforms() { }

        /// <summary>
        /// Empty this pending uniform cache.
        /// </summary>
        public void Flush()
        {
            ClickPick = null;
            Colors = null;
            ColorMinMax = null;
            ScreenFrac = null;
            Viewport = null;
            Conversion = null;
            ModelView = null;
            Projection = null;
            MaxPointSize = null;
        }
    }
}
