/*
 * A screen element that draws one straight segment as a single quad of given thickness, with a
 * color at each end blended along it. The endpoints are stored as colored points. The update
 * methods change color, thickness or position inside DoAtSync, each under its own token.
 * LayoutAndSerialize builds the quad offset by the layout location and adds or updates it in the
 * screen buffer. Because the line reports a content size of zero, its endpoints and its placement
 * decide where it appears.
 */
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class ScreenLine : ScreenBase
    {
        public Point2<Real, Real> P1 { get; private set; }
        public Point2<Real, Real> P2 { get; private set; }
        
        public  double Thickness { get; private set; }
        private Quad1Serializer _Quad;
        
        public ScreenLine(Vector2d p1, Vector2d p2, double thickness, Color color)
            : this(p1, p2, thickness, color, color) { }
        public ScreenLine(Vector2d p1, Vector2d p2, double thickness, Color color1, Color color2)
            : this(new Point2(p1, color1),new Point2(p2, color2), thickness) { }
        /// <summary>
        /// Rewraps each point's coordinates and color into a new Point2 before the main constructor
        /// stores them.
        /// </summary>
        public ScreenLine(Point2<Real, Real> p1, Point2<Real, Real> p2, double thickness)
            : this(
                new Point2(p1.X, p1.Y, p1.Color), 
                new Point2(p2.X, p2.Y, p2.Color), thickness) { }


        /// <summary>
        /// Color, thickness and position updates each pass their own token to DoAtSync.
        /// </summary>
        SyncActionToken _ColorUpdateToken = new SyncActionToken();
        SyncActionToken _ThicknessToken = new SyncActionToken();
        SyncActionToken _PositionUpdateToken = new SyncActionToken();
        public ScreenLine(Point2 p1, Point2 p2, double thickness)
            : base(null)
        {
            P1 = p1;
            P2 = p2;

            Thickness = thickness;
        }
        /// <summary>
        /// Sets the alpha of both end colors to the alive factor. While the mouse targets the line
        /// in any state, the factor is forced to 1, so a hovered line stays fully opaque.
        /// </summary>
        protected override void OnAliveFactorChanged(double factor)
        {
            DoAtSync(() =>
            {
                if (Actions.MouseTargetState.MouseState != MouseTarget.None)
                    factor = 1;

                P1 = Screen1Quad.WithAlpha(P1, factor);
                P2 = Screen1Quad.WithAlpha(P2, factor);
            });
        }
        public void UpdateColor(Color color)
        {
            DoAtSync(() =>
            {
                P1.Color = new RealColor(color);
                P2.Color = new RealColor(color);
            }, _ColorUpdateToken);
        }
        public void UpdateColor(IColor color)
        {
            DoAtSync(() =>
            {
                P1.Color = color;
                P2.Color = color;
            }, _ColorUpdateToken);
        }
        public void UpdateThickness(double thickness)
        {
            DoAtSync(() =>
            {
                Thickness = thickness;
            }, _ThicknessToken);
        }
        public void UpdatePositions(Vector2d p1, Vector2d p2)
        {
            DoAtSync(() =>
            {
                P1.Point = new V2<Real, Real>(p1.X, p1.Y);
                P2.Point = new V2<Real, Real>(p2.X, p2.Y);
            }, _PositionUpdateToken);
        }
        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            // When ShortCircuit says the layout can be skipped, no quad is built, but
            // DoneSerializing is still called on both paths.
            if(this.ShortCircuit(baseLayer, location, size)) {this.DoneSerializing(baseLayer, location, size);return;}
            MakeQuad(location);
            _Sync.BufferSet.Screen.AddOrUpdate(SyncableOwnerId, baseLayer, _Quad);
            this.DoneSerializing(baseLayer, location, size);
        }

        public override Vector2d CalculateContentSize()
        {
            return new Vector2d(0, 0);//the line is stretched!
        }
        public override Bounds<IColor> ColorMinMax()
        {
            // The color range covers only the two end colors.
            return Bounds<IColor>.FromValues(new List<IColor> { P1.Color, P2.Color });
        }

        void MakeQuad(Vector2d ul)
        {
            // Zero thickness, or the same Point2 object used for both ends, yields a quad whose
            // four vertices are all transparent at the origin. The check uses reference identity,
            // so two distinct points with equal coordinates still take the normal path.
            if (Thickness == 0 || ReferenceEquals(P2, P1))
            {
                var transparent = new Vertex2(new Vector2d(), Colors.Transparent);
                _Quad = new Quad1Serializer(SerializerIds[0], transparent, transparent, transparent,
                    transparent, PickId.UnNamed, Stencil, true);
                return;
            }
            var p1 = P1.Point.Point + ul;
            var p2 = P2.Point.Point + ul;

            Vector2d midLine = p2 - p1;
            // The offset is half the thickness along the unit perpendicular. For example, p1 (0,
            // 0), p2 (10, 0) and thickness 2 give corners at (0, ±1) and (10, ±1), with the sign
            // set by LeftPerpendicular.
            Vector2d normalDir = (Thickness / 2) * midLine.LeftPerpendicular().Unitize();

            // The corners go around the quad. The two at p1 take col1 and the two at p2 take col2,
            // so the color blends from one end to the other.
            var lowLeft = p1  + normalDir;
            var lowRight = p1 - normalDir;
            var upRight = p2 - normalDir;
            var upLeft = p2  + normalDir;
            var conv = _Sync.ColorConversion;

            var col1 = P1.Color.GetColor(conv);
            var col2 = P2.Color.GetColor(conv);

            // Unlike the empty case above, this quad carries an automatic pick name and the
            // element's current visibility.
            _Quad = new Quad1Serializer(SerializerIds[0], 
                    new Vertex2(lowLeft, col1), 
                    new Vertex2(lowRight, col1),
                    new Vertex2(upRight, col2),
                    new Vertex2(upLeft, col2),
                    Actions.PickNames.Auto(0),
                    Stencil, IsVisible);
        }
    }
}
