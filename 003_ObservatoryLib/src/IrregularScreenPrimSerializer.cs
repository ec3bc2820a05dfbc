/*
 * Turns per-vertex data into seven parallel float arrays and appends them under a name to seven
 * buffers. In order, the buffers hold position (2 floats), colour (4), pick colour (3), pixel size
 * (1), visibility (1), stencil rectangle (4) and other point (2). AddVertices builds all seven
 * through CalculateSingleSourceArrays. UpdatePositions and UpdatePointSizes rewrite only buffers 0
 * and 3 for an existing name. The other-point buffer is therefore only set when vertices are
 * added.
 */
using System.Linq;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    /// <summary>
    /// Receive a series of un-laid-out points and lay them out.
    /// </summary>
    public class IrregularScreenPrimSerializer : IrregularItemSerializer
    {
        // visibility is buffer index 4
        protected override int _VisibilityIndex => 4;

        /// <summary>
        /// The 7 is the number of arrays CalculateSingleSourceArrays returns, one per buffer.
        /// </summary>
        public IrregularScreenPrimSerializer(Name id, PrimType prim, VaoType vao)
            : base(id, prim, vao, 7, prim.GetNumberVertsPerElement(), 2)
        { }

        /// <summary>
        /// Screen prims all lie at one depth, so they are drawn without the depth test, as the
        /// other screen serializers are: a higher layer then covers a lower one.
        /// </summary>
        public override GlConditions GetConditions(IRenderer renderer) => new GlConditions(false, true, renderer.ColorMapTextureId);

        public void AddVertices(PickId pickId, Vertex2[] points, double[] pointSize, Stencil[] stencils, bool[] isVisible,
                                Vector2d[] otherPts = null)
        {
            lock (_Baton)
            {
                // With no other points given, each vertex uses its own location, as points and
                // triangles do.
                if (otherPts == null) otherPts = points.Select(i => i.Location).ToArray();

                var addTo = CalculateSingleSourceArrays(pickId, points, pointSize, stencils, isVisible, otherPts);

                // Buffer i receives array i, so the order of the returned arrays fixes each
                // buffer's meaning.
                for (var i = 0; i < NumArrays; i++)
                {
                    _Buffers[i].AddItem(pickId.Name, addTo[i]);
                }
            }
        }

        /// <summary>
        /// Update sizes for existing items with a given name
        /// </summary>
        public void UpdatePointSizes(Name name, double[] pointSizes)
        {
            var numToAdd = pointSizes.Length;
            var ptSizeF = new float[numToAdd];
            for (var j = 0; j < numToAdd; j++)
            {
                ptSizeF[j] = (float) pointSizes[j];
            }

            // Buffer 3 holds one size per vertex.
            _Buffers[3].UpdateItem(name, ptSizeF);
        }

        public void UpdatePositions(Name name, Vector2d[] verts)
        {
            var numToAdd = verts.Length;
            var pts = new float[numToAdd * 2];
            var idx = 0;
            for (var j = 0; j < numToAdd; j++)
            {
                var pt = verts[j];
                pts[idx++] = (float)pt.X;
                pts[idx++] = (float)pt.Y;
            }

            // Buffer 0 holds X then Y for each vertex.
            _Buffers[0].UpdateItem(name, pts);
        }

        private float[][] CalculateSingleSourceArrays(PickId clickId, Vertex2[] points, double[] pointSizes, Stencil[] stencils,
                                                      bool[] isVisible, Vector2d[] otherPts)
        {
            lock (_Baton)
            {
                var numToAdd = points.Length;
                var pt = new float[numToAdd * 2];
                var color = new float[numToAdd * 4];
                var clickColor = new float[numToAdd * 3];
                var ptSize = new float[numToAdd];
                var visibility = new float[numToAdd];
                var stencil = new float[numToAdd * 4];
                var otherPtAr = new float[numToAdd * 2];

                var ptIdx = 0;
                var colorIdx = 0;
                var clickIdx = 0;
                var stencilIdx = 0;
                var pIdx = 0;

                // One pick colour is computed from the id and repeated for every vertex of the
                // call.
                var pickColor = clickId.Color.ToVector3d().ToVector3();

                for (var j = 0; j < numToAdd; j++)
                {
                    var p = points[j];
                    pt[ptIdx++] = (float) p.Location.X;
                    pt[ptIdx++] = (float) p.Location.Y;
                    color[colorIdx++] = p.Color.R;
                    color[colorIdx++] = p.Color.G;
                    color[colorIdx++] = p.Color.B;
                    color[colorIdx++] = p.Color.A;
                    clickColor[clickIdx++] = (float) pickColor.X;
                    clickColor[clickIdx++] = (float) pickColor.Y;
                    clickColor[clickIdx++] = (float) pickColor.Z;
                    ptSize[j] = (float) pointSizes[j];

                    // The visibility array starts at zero, so hidden vertices stay 0 and visible
                    // ones get 1.
                    if (isVisible[j])
                    {
                        visibility[j] = 1;
                    }
                    
                    var s = stencils[j];
                    // Stored in the order MinX, MaxX, MinY, MaxY.
                    stencil[stencilIdx++] = s.MinX;
                    stencil[stencilIdx++] = s.MaxX;
                    stencil[stencilIdx++] = s.MinY;
                    stencil[stencilIdx++] = s.MaxY;

                    var orth = otherPts[j];
                    otherPtAr[pIdx++] = (float)orth.X;
                    otherPtAr[pIdx++] = (float)orth.Y;
                }

                return new[] {pt, color, clickColor, ptSize, visibility, stencil, otherPtAr};
            }
        }
    }
}
