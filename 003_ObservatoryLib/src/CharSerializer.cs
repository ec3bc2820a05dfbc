/*
 * Turns one character glyph into vertex arrays for a four-corner triangle fan. The arrays hold the
 * glyph's texture rectangle, its on-screen corner positions, the texture step per pixel, the fore
 * and back colors, a visibility flag, a pick color and a stencil box. Each array lives in a slot
 * of the base class's _AllArrays and GetArray builds it lazily. The setters and placement methods
 * set the matching slot back to null only when their input really changes. RefreshedArrays reports
 * the null slots, so a renderer that reads it before GetArray learns which arrays to upload again.
 * The texture slot is filled once in the constructor because the bitmap source and the character
 * never change.
 */
using System;
using System.Runtime.CompilerServices;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Per-corner data are laid out as upper-left, lower-left, lower-right, upper-right, which
    /// matches the element pattern 0, 1, 2, 3 passed to the base constructor.
    /// </summary>
    public class CharSerializer : RegularVaoSerializerBase
    {
        public readonly CharBitmapSource BitmapSource;
        public readonly char Char;

        // Configurable Props
        Color _ForeColor, _BackColor;
        bool _IsVisible;
        PickId _Click;
        Stencil _Stencil;

        #region V ~ P ~ P
        /// <summary>
        /// Each setter returns early on an equal value, so an unchanged assignment keeps the cached
        /// array. A real change nulls only the slot that depends on it: ForeColor clears slot 3 but
        /// leaves the back-color slot 4 alone.
        /// </summary>
        public Color ForeColor { get { return _ForeColor; } set { if (_ForeColor.Equals(value)) { return; } _ForeColor = value; _FColors = null; } }
        public Color BackColor { get { return _BackColor; } set { if (_BackColor.Equals(value)) { return; } _BackColor = value; _BColors = null; } }
        public bool IsVisible { get { return _IsVisible; } set { if (_IsVisible == value) { return; } _IsVisible = value; _Viz = null; } }
        public PickId Click { get { return _Click; } set { if (_Click == value) { return; } _Click = value; _ClickArray = null; } }
        public Stencil Stencil { get { return _Stencil; } set { if (_Stencil.Equals(value)) { return; } _Stencil = value; _Stn = null; } }
        #endregion

        #region Public Inits

        /// <param name="stencil">The minimum scissor bounding box for this object.</param>
        /// <param name="up">The perpendicular-space orientation for the 'up' slot in the character.  (Defaults to [0, -1]) </param>
        public CharSerializer(Name id, CharBitmapSource source, char c, Color foreColor, Color backColor, bool isVisible, PickId click, Stencil stencil, Vector2d? up = null)
            : base(id, (int)CharProgramArray.NumArrays, new uint[] { 0, 1, 2, 3 })
        {
            // The properties
            BitmapSource = source;
            // Going through the setters here does no harm because every slot starts null, so
            // clearing them changes nothing.
            Char = c;
            ForeColor = foreColor;
            BackColor = backColor;
            IsVisible = isVisible;
            this.Click = click;
            this.Stencil = stencil;

            // Up is fixed once here. Right and every corner are derived from it, so a different
            // orientation needs a new serializer.
            if (up.HasValue) { this.Up = up.Value; }
            else { this.Up = new Vector2d(0, -1); } // Pointing "up" basically means to point toward the top of the screen

            // The cached arrays
            _Tex = CalculateTexCoords();
        }
        #endregion

        /// <summary> Always the same! </summary>
        public readonly Vector2d Up;
        public Vector2d Right { get { return Up.LeftPerpendicular(); } }

        /// <summary>
        /// UpperLeft and DisplaySize are only changed through SetUpperLeft, SetSize or PlaceAt,
        /// which keep the position and per-pixel caches in step.
        /// </summary>
        Vector2d UpperLeft;
        public Vector2d DisplaySize { get; private set; }
        /// <summary>
        /// Corners step from UpperLeft against Up for height and along Right for width. With
        /// UpperLeft (10, 20), size (8, 12) and the default Up (0, -1), LowerLeft is (10, 20) -
        /// 12·(0, -1) = (10, 32).
        /// </summary>
        Vector2d LowerLeft { get { return UpperLeft - DisplaySize.Y * Up; } }
        Vector2d UpperRight { get { return UpperLeft + DisplaySize.X * Right; } }
        Vector2d LowerRight { get { return (UpperLeft + DisplaySize.X * Right) - DisplaySize.Y * Up; } }

        #region Cached Arrays
        /// <summary>
        /// GetArray writes corner positions into this one array on every rebuild. The Pos slot
        /// therefore always holds the same object, and a caller keeping an earlier reference sees
        /// its contents overwritten.
        /// </summary>
        float[] _PosBacker = new float[8]; // Re-usable for speed

        /// <summary>
        /// Width and height of the glyph's texture rectangle. CalculateTexCoords fills them as a
        /// side effect, and the texture-per-pixel array reads them.
        /// </summary>
        double _XtexRange;
        double _YtexRange;
        /// <summary>
        /// These slot indices must match the case numbers in GetArray; a null slot means the array
        /// is rebuilt on the next read.
        /// </summary>
        private float[] _Pos { get { return _AllArrays[0]; } set { _AllArrays[0] = value; } }
        private float[] _Tex { get { return _AllArrays[1]; } set { _AllArrays[1] = value; } }
        private float[] _TexPerPix { get { return _AllArrays[2]; } set { _AllArrays[2] = value; } } // could be at multiple resolutions on the UI... but has little value
        private float[] _FColors { get { return _AllArrays[3]; } set { _AllArrays[3] = value; } }
        private float[] _BColors { get { return _AllArrays[4]; } set { _AllArrays[4] = value; } }
        private float[] _Viz { get { return _AllArrays[5]; } set { _AllArrays[5] = value; } }
        private float[] _ClickArray { get { return _AllArrays[6]; } set { _AllArrays[6] = value; } }
        private float[] _Stn { get { return _AllArrays[7]; } set { _AllArrays[7] = value; } }
        #endregion

        #region IVaoSerializer Implementation
        /// <summary>
        /// Returns the fixed corner pattern from the constructor, whatever the placement.
        /// </summary>
        public override uint[] Elements()
        {
            lock (_Baton) { return _ElementPattern; }
        }
        /// <summary>
        /// Asks the bitmap source for the glyph's top-left texture point and size, then returns the
        /// four texture corners in the same order as the positions. For example, tl (0.25, 0.5) and
        /// wh (0.05, 0.1) give (0.25, 0.5), (0.25, 0.6), (0.3, 0.6), (0.3, 0.5).
        /// </summary>
        float[] CalculateTexCoords()
        {
            Vector2d tl, wh;
            this.BitmapSource.TexCoords(this.Char, out tl, out wh);
            Vector2d tr = tl + wh;
            _XtexRange = wh.X;
            _YtexRange = wh.Y;

            float x0 = (float)tl.X;
            float y0 = (float)tl.Y;
            float x1 = (float)tr.X;
            float y1 = (float)tr.Y;
            return new float[] { x0, y0, x0, y1, x1, y1, x1, y0 };
        }
        /// <summary>
        /// Clears only positions, because the texture step per pixel does not depend on where the
        /// glyph sits.
        /// </summary>
        public void SetUpperLeft(Vector2d upperLeft)
        {
            if (UpperLeft == upperLeft) { return; }
            UpperLeft = upperLeft;
            _Pos = null;
        }
        /// <summary>
        /// Size feeds both the corner positions and the texture-per-pixel ratio, so both slots are
        /// cleared.
        /// </summary>
        public void SetSize(Vector2d size)
        {
            if (DisplaySize == size) { return; }
            DisplaySize = size;
            _TexPerPix = null;
            _Pos = null;
        }
        /// <summary>
        /// Each half compares against its current value, so calling this with unchanged values
        /// keeps all caches.
        /// </summary>
        public void PlaceAt(Vector2d upperLeft, Vector2d size)
        {
            SetUpperLeft(upperLeft);
            SetSize(size);
        }

        /// <summary>
        /// Builds a new FourCorners from the derived corners on every read, passing them as
        /// lower-left, lower-right, upper-right, upper-left.
        /// </summary>
        public FourCorners PixelCoords { get { return new FourCorners(new Vector2d(LowerLeft.X, LowerLeft.Y), new Vector2d(LowerRight.X, LowerRight.Y), new Vector2d(UpperRight.X, UpperRight.Y), new Vector2d(UpperLeft.X, UpperLeft.Y)); } }
        /// <summary>
        /// A slot is marked true exactly when it is null, that is, never built or cleared by a
        /// change. The returned array is a shared field that is refilled on each call.
        /// </summary>
        public override bool[] RefreshedArrays()
        {
            for (int i = 0; i < _NumArrays; i++)
            {
                if (_AllArrays[i] == null) { _RefreshedArrays[i] = true; }
                else { _RefreshedArrays[i] = false; }
            }
            return _RefreshedArrays;
        }

        public override float[] GetArray(int index)
        {
            switch (index)
            {
                case 0: // Pos
                    // Rebuilt from PixelCoords as x,y pairs in upper-left, lower-left,
                    // lower-right, upper-right order.
                    if (_Pos == null)
                    {
                        FourCorners fc = this.PixelCoords;
                        _Pos = GetPosBacker((float)fc.UpperLeft.X, (float)fc.UpperLeft.Y, (float)fc.LowerLeft.X, (float)fc.LowerLeft.Y, (float)fc.LowerRight.X, (float)fc.LowerRight.Y, (float)fc.UpperRight.X, (float)fc.UpperRight.Y);
                    }
                    return _Pos;
                case 1: // Tex
                    // Never cleared after construction, so it is always present.
                    return _Tex; 
                case 2: // TexPerPix (could be at multiple resolutions on the UI... but has little value
                    if (_TexPerPix == null)
                    {
                        // Texture units per display pixel along each axis: a wh.X of 0.05 over a
                        // DisplaySize.X of 10 gives 0.005. The pair is repeated for all four
                        // corners. A zero size makes the double division yield infinity instead of
                        // throwing.
                        float w = (float)(_XtexRange / DisplaySize.X);
                        float h = (float)(_YtexRange / DisplaySize.Y);
                        _TexPerPix = new float[] { w, h, w, h, w, h, w, h };
                    }
                    return _TexPerPix;
                case 3: // FColors
                    // The color becomes an RGBA vector that is copied to each of the four corners,
                    // sixteen floats in all.
                    if (_FColors == null)
                    {
                        // Convert
                        var c = ForeColor.ToVector4();

                        // Set
                        _FColors = new float[]{
                                c.X, c.Y, c.Z, c.W,
                                c.X, c.Y, c.Z, c.W,
                                c.X, c.Y, c.Z, c.W, 
                                c.X, c.Y, c.Z, c.W
                        };
                    }
                    return _FColors;
                case 4: // BColors
                    if (_BColors == null)
                    {
                        // Convert
                        var c = BackColor.ToVector4();

                        // Set
                        _BColors = new float[]{
                                c.X, c.Y, c.Z, c.W,
                                c.X, c.Y, c.Z, c.W,
                                c.X, c.Y, c.Z, c.W, 
                                c.X, c.Y, c.Z, c.W
                        };
                    }
                    return _BColors;
                case 5: // IsVisible (Could just pick one)
                    if (_Viz == null)
                    {
                        // One float per corner: 1 for visible, 0 for hidden.
                        float viz = IsVisible ? 1f : 0f;
                        _Viz = new float[] { viz, viz, viz, viz };
                    }
                    return _Viz;
                case 6: // Click
                    // Only the first three components of the pick color are used, so each corner
                    // gets three floats and there are twelve in all.
                    if (_ClickArray == null)
                    {
                        // Convert
                        var t = this.Click.Color.ToVector4();
                        // Set
                        _ClickArray = new float[]{
                                t.X, t.Y, t.Z, // and 4 times
                                t.X, t.Y, t.Z,
                                t.X, t.Y, t.Z,
                                t.X, t.Y, t.Z
                        };
                    }
                    return _ClickArray;
                case 7: // Stencil
                    if (_Stn == null)
                    {
                        // Convert
                        float[] tmp = Stencil.Components();

                        // The first four stencil components are copied for each corner in order.
                        // The array's length is the component count times four.
                        _Stn = new float[tmp.Length * 4];
                        int indexAt = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            _Stn[indexAt++] = tmp[0];
                            _Stn[indexAt++] = tmp[1];
                            _Stn[indexAt++] = tmp[2];
                            _Stn[indexAt++] = tmp[3];
                        }
                    }
                    return _Stn;
                default:
                    // Only indices 0 to 7 are served; any other index throws.
                    throw new ArgumentOutOfRangeException("Array Index");
            } // switch
        }
        #endregion
        #region Helper Functions
        /// <summary>
        /// Overwrites the shared position buffer in place instead of allocating a new array.
        /// </summary>
        float[] GetPosBacker(float a0, float a1, float a2, float a3, float a4, float a5, float a6, float a7)
        {
            _PosBacker[0] = a0;
            _PosBacker[1] = a1;
            _PosBacker[2] = a2;
            _PosBacker[3] = a3;
            _PosBacker[4] = a4;
            _PosBacker[5] = a5;
            _PosBacker[6] = a6;
            _PosBacker[7] = a7;
            return _PosBacker;
        }
        #endregion

        #region Implement Abstracts
        /// <summary>
        /// The four corners are drawn as a triangle fan in element order.
        /// </summary>
        public override PrimType Prim { get { return PrimType.TriFan; } }
        public override VaoType Vao { get { return VaoType.Char; } }
        #endregion

        #region Debug
        public override string ToString()
        {
            return Char.ToString() + " | UL:" + UpperLeft.ToString() + "| DS:" + DisplaySize.ToString() + "| Vis: " + IsVisible.ToString();
        }
        #endregion
    }
}
