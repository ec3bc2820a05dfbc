/*
 * Pairs default display options for a surface with a reference to one surface; the manager only
 * stores both and applies no setting to the surface.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class SurfaceSettings
    {
        public bool ShowFill = true;
        public Color? FillColor;
        public bool ShowGridLines = true;
        public Color? GridColor;
        /// <summary>
        /// Defaults to 5, unlike the line width of 2 a new Surface starts with.
        /// </summary>
        public double GridLineThickness = 5;
        public bool ShowVertices = true;
        public Color? VertexColor;
        public double PointSize = 8;
    }

    public class SurfaceManager<TX, TY, TZ>
        where TX : IReal<TX>
        where TY : IReal<TY>
        where TZ : IReal<TZ>

    {
        public SurfaceSettings _Settings = new SurfaceSettings();
        Surface<TX, TY, TZ> _Surface;

        /// <summary>
        /// The given surface is stored as is, and null is not rejected.
        /// </summary>
        public SurfaceManager(Surface<TX, TY, TZ> surface)
        {
            this._Surface = surface;
        }


    }
}
