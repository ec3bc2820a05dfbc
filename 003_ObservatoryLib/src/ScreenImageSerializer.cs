/*
 * Describes one textured screen-space rectangle as five per-vertex float arrays: corner positions,
 * texture coordinates, pick colour, visibility and stencil. The Update methods change state under
 * the base class's _Baton lock. GetArray rebuilds the requested array from the current state on
 * every call. Corners always come in the order left-top, left-bottom, right-bottom, right-top, and
 * every array follows that order, so vertex i lines up across all five arrays.
 */
using System;
using System.Linq;

namespace ObservatoryLib
{
    public class ScreenImageSerializer : RegularVaoSerializerBase
    {
        private Stencil _Stencil;
        public BitmapTexture Texture { get; private set; }
        public Vector2d UpperLeft { get; private set; }
        public Vector2d DisplaySize { get; private set; }
        public PickId Click { get; private set; }
        public bool IsVisible { get; private set; }

        public override PrimType Prim => PrimType.Tris;
        public override VaoType Vao => VaoType.ScreenImage;

        /// <summary>
        /// Gives the base five arrays and a four-entry element pattern. SharedScreenImageSerializer
        /// indexes the four corners with its own two-triangle pattern. Items start visible.
        /// </summary>
        public ScreenImageSerializer(Name id, BitmapTexture texture, Vector2d upperLeft, Vector2d size, PickId click, Stencil stencil):
            base(id, 5, new uint[] { 0, 1, 2, 3 })
        {
            _Stencil = stencil;
            Click = click;
            IsVisible = true;
            Texture = texture;
            UpperLeft = upperLeft;
            DisplaySize = size;
        }

        public void UpdateStencil(Stencil stencil)
        {
            lock(_Baton)
            {
                _Stencil = stencil;
            }
        }

        public void UpdateImageSource(BitmapTexture texture)
        {
            lock(_Baton)
            {
                Texture = texture;
            }
        }

        public void UpdateUpperLeft(Vector2d value)
        {
            lock (_Baton)
            {
                UpperLeft = value;
            }
        }

        public void UpdateDisplaySize(Vector2d value)
        {
            lock (_Baton)
            {
                DisplaySize = value;
            }
        }

        public void UpdateVisibility(bool value)
        {
            lock (_Baton)
            {
                IsVisible = value;
            }
        }
        
        public override uint[] Elements()
        {
            lock (_Baton)
            {
                return _ElementPattern;
            }
        }

        /// <summary>
        /// No per-array change tracking is done here, unlike SingleWorldPointSerializer; the base's
        /// _AllArrayIndices is returned as it is.
        /// </summary>
        public override bool[] RefreshedArrays()
        {
            return _AllArrayIndices;
        }

        /// <summary>
        /// Each call builds a new array for the requested index. Indices outside 0 to 4 throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override float[] GetArray(int index)
        {
            switch (index)
            {
                case 0: //positions
                    // Taking min and max lets a negative DisplaySize still give a correctly
                    // ordered rectangle.
                    var x0 = (float)UpperLeft.X;
                    var x1 = (float)(UpperLeft.X + DisplaySize.X);
                    var y0 = (float)UpperLeft.Y;
                    var y1 = (float)(UpperLeft.Y + DisplaySize.Y);
                    var left = Math.Min(x0, x1);
                    var right = Math.Max(x0, x1);
                    var bottom = Math.Min(y0, y1);
                    var top = Math.Max(y0, y1);
                    

                    // Two floats per corner. Example: UpperLeft (10, 20) and DisplaySize (30, -5)
                    // give x from 10 to 40 and y from 15 to 20, so the array is 10,20, 10,15,
                    // 40,15, 40,20.
                    var pos = new float[]
                    {
                        //lower left
                        left, top,
                        left, bottom,

                        right, bottom,
                        right, top
                    };

                    return pos;

                case 1: //texture Cc
                    // Starts from the unit square. When the texture cannot be sampled at a
                    // non-power-of-two size, AdjustForNPOT rescales the corners using the image's
                    // width and height. The corners are then listed in the same order as the
                    // positions.
                    var t = FourCorners.Unit();
                    if (!Texture.RenderingSupportsNPOT)
                    {
                        t = t.AdjustForNPOT(Texture.Image.Width, Texture.Image.Height);
                    }
                    return new double[]
                        {
                            t.UpperLeft.X, t.UpperLeft.Y,
                            t.LowerLeft.X, t.LowerLeft.Y,

                            t.LowerRight.X, t.LowerRight.Y,
                            t.UpperRight.X, t.UpperRight.Y
                        }.Select(i => (float)i).ToArray()
                            ;

                case 2: //pick colors

                    // Only the first three components of the pick colour are written, repeated
                    // once per corner, giving 12 floats.
                    var c = Click.Color.ToVector4();

                    return new float[]
                    {
                        c.X, c.Y, c.Z,
                        c.X, c.Y, c.Z,

                        c.X, c.Y, c.Z,
                        c.X, c.Y, c.Z,
                    };

                case 3: //visibility
                    // One float per corner: 1 when visible, 0 when hidden.
                    var vis = IsVisible ? 1.0f : 0.0f;
                    return new float[4] { vis, vis, vis, vis };

                case 4: //stencil
                    // Repeats the stencil's components once per corner, so a four-component
                    // stencil gives 16 floats.
                    return Enumerable.Range(0, 4)
                        .SelectMany(_ => _Stencil.Components())
                        .ToArray();
                default: throw new ArgumentOutOfRangeException("Array Index");
            }
        }
    }
}
