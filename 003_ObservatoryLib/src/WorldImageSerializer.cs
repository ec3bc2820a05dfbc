/*
 * Describes one textured rectangle placed in world space as five per-vertex float arrays for
 * SharedWorldImageSerializer: positions, texture coordinates, pick colour, alpha with visibility,
 * and stencil. Every array lists the corners as upper-left, lower-left, lower-right, upper-right.
 * The element pattern 0,1,2,0,2,3 splits these into triangles UL-LL-LR and UL-LR-UR. GetArray
 * builds each array from the current frame and texture coordinates on every call.
 */
using System;
using System.Linq;

namespace ObservatoryLib
{
    public class WorldImageSerializer : RegularVaoSerializerBase
    {
        /// <summary>
        /// The VAO type is chosen by the caller, unlike ScreenImageSerializer's fixed one.
        /// </summary>
        private VaoType _Vao;
        public IRenderTexture Source;
        public RectangleFrame<V3<Real, Real, Real>> FrameScaled { get; set; }
        public PickId Click { get; private set; }
        public bool IsVisible { get; private set; }
        public FourCorners TexCoords { get; private set; }
        private Stencil _Stencil;
        private float[] _Alpha;
        
        public override PrimType Prim => PrimType.Tris;
        public override VaoType Vao => _Vao;

        private float[] _Invisible = new float[4]; //array filled with zeros, for invisibility.

        public WorldImageSerializer(Name id, IRenderTexture source, RectangleFrame<V3<Real, Real, Real>> frameScaled, PickId clickId, Stencil stencil, FourCorners texCoords, VaoType vao, float[] alpha, bool isVisible = true ):
            base(id, 5, new uint[] { 0, 1, 2, 0, 2, 3 })
        {
            Click = clickId;
            Source = source;
            FrameScaled = frameScaled;
            TexCoords = texCoords;
            IsVisible = isVisible;
            _Stencil = stencil;
            _Alpha = alpha;
            _Vao = vao;
        }

        public override uint[] Elements()
        {
            lock (_Baton)
            {
                return _ElementPattern;
            }
        }

        public void UpdateFrame(RectangleFrame<V3<Real, Real, Real>> frameScaled)
        {
            lock (_Baton)
            {
                FrameScaled = frameScaled;
            }
        }

        public override bool[] RefreshedArrays()
        {
            // As in ScreenImageSerializer, the base's _AllArrayIndices is returned without
            // per-array change tracking.
            return _AllArrayIndices;
        }

        public override float[] GetArray(int index)
        {
            var frame = FrameScaled;
            var tCoords = TexCoords;
            // The NPOT adjustment runs before the switch, so it happens for every index, using the
            // source's width and height.
            if (!Source.RenderingSupportsNPOT)
            {
                tCoords = tCoords.AdjustForNPOT(Source.Width, Source.Height);
            }
            switch (index)
            {
                case 0: //positions
                    // Three floats per corner, converted from double to float, 12 in all.
                    return new double[]
                        {
                            frame.upperLeft.X.Value, frame.upperLeft.Y.Value, frame.upperLeft.Z.Value,
                            frame.lowerLeft.X.Value, frame.lowerLeft.Y.Value, frame.lowerLeft.Z.Value,

                            frame.lowerRight.X.Value, frame.lowerRight.Y.Value, frame.lowerRight.Z.Value,
                            frame.upperRight.X.Value, frame.upperRight.Y.Value, frame.upperRight.Z.Value
                        }.Select ( i => (float)i ).ToArray();

                case 1: //texture coordinates
                    return new double[]
                        {
                            tCoords.UpperLeft.X, tCoords.UpperLeft.Y,
                            tCoords.LowerLeft.X, tCoords.LowerLeft.Y,

                            tCoords.LowerRight.X, tCoords.LowerRight.Y,
                            tCoords.UpperRight.X, tCoords.UpperRight.Y
                        }.Select ( i => (float)i ).ToArray();
                case 2: //pick colors
                    // Only the first three pick-colour components are used, once per corner.
                    var c = Click.Color.ToVector4();

                    return new float[]
                    {
                        c.X, c.Y, c.Z,
                        c.X, c.Y, c.Z,

                        c.X, c.Y, c.Z,
                        c.X, c.Y, c.Z,
                    };
                case 3: //alpha and visibility
                    // A hidden image returns the zero array in place of the alpha values. A
                    // visible one returns the alpha array given to the constructor as it is.
                    if (!IsVisible)
                    {
                        return _Invisible;
                    }
                    return _Alpha;
                case 4: //stencil
                    // One copy of the stencil components per corner.
                    return Enumerable.Range(0, 4)
                        .SelectMany(_ => _Stencil.Components())
                        .ToArray();
                default: throw new ArgumentOutOfRangeException("Array Index");
            }
        }
    }
}
