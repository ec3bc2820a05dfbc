using ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib
{
    /// <summary>
    /// A single glyph drawn at a fixed font height, optionally rotated so its top faces _Up.
    /// </summary>
    public class ScreenChar : ScreenBase
    {
        private CharSerializer _Serializer;

        public readonly char Char;

        /// <summary>
        /// Specified size. We use the size we're given to ensure a perfectly
        /// scaled character. Height is the same as font size. If this is an English
        /// letter, the Upper case letter will fit within the whole height.
        /// </summary>
        private readonly Vector2d _SpecSize;

        /// <summary>
        /// Specifies which direction is UP for the character.
        /// We do our translations from the upper left, but we want our fonts
        /// to display optimally in the window. This lets us rotate the glyphs
        /// after we get them from the image source so that they're up how you'd expect.
        /// </summary>
        private readonly Vector2d _Up;

        /// <summary>
        /// When rotating what we want is the pivot point to be
        /// the upper left corner. When rotated at 90 degress, the
        /// pivot point is the middle, when it's at 180, its the opposite
        /// corner.
        /// </summary>
        private readonly Vector2d _ShiftForRotation;

        public Color ForeColor { get; private set; }

        public Color BackColor { get; private set; }

        private SyncActionToken _ForeColorToken = new SyncActionToken();
        private SyncActionToken _BackColorToken = new SyncActionToken();
        private SyncActionToken _VisibilityToken = new SyncActionToken();
        private SyncActionToken _StencilToken = new SyncActionToken();

        public ScreenChar(char c, double height, Vector2d? up = null, Color? foreColor = null, Color? backColor = null)
            : base("char|" + c.ToString()) {

            Char = c;
            // Width follows the glyph's measured aspect ratio, so a 0.5 ratio at height 20 gives a
            // 10x20 box.
            var aspectRatio = CharBitmapSource.MeasureAspectRatio(c);
            _SpecSize = new Vector2d(aspectRatio * height, height);
            // The default up of (0, -1) means an unrotated glyph, since Y grows downward.
            if (up != null) { _Up = up.Value.Unitize(); } else { _Up = new Vector2d(0, -1 ); }
            ForeColor = foreColor ?? DefaultForeColor;
            BackColor = backColor ?? DefaultBackColor;
            // _Up is always unit length here, and only (0, -1) and (-1, 0) are supported; any
            // other direction throws.
            _ShiftForRotation = ShiftUpperLeftForRotation();
            // Fore and back colours are changed only through the update methods below.
            _OptOutFromColorUpdates = true;
        }

        public static Color DefaultForeColor = Color.FromArgb(255, 0, 0, 0);
        public static Color DefaultBackColor = Color.FromArgb(0, 0, 0, 0);

        public void UpdateForeColor(Color color)
        {
            // These updates write to _Serializer, which exists only after WasAddedToSync; calling
            // them earlier reaches a null serializer when the action runs.
            DoAtSync(() => { ForeColor = color; _Serializer.ForeColor = color; }, _ForeColorToken);
        }

        public void UpdateBackColor(Color color)
        {
            DoAtSync(() => { BackColor = color; _Serializer.BackColor = color; }, _BackColorToken);
        }

        public void UpdateVisibility(bool value)
        {
            DoAtSync(() => { IsVisible = value; _Serializer.IsVisible = value; }, _VisibilityToken);
        }

        public void UpdateStencil(Stencil stencil)
        {
            DoAtSync(() => { Stencil = stencil; _Serializer.Stencil = stencil; }, _StencilToken);
        }

        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            if (ShortCircuit(baseLayer, location, size)) { DoneSerializing(baseLayer, location, size); return; }
            if (!_Serializer.Stencil.Equals(Stencil))
            {
                _Serializer.Stencil = Stencil;
            }

            //The upper left position is not the glyph's upper left -- shift + rotate.
            _Serializer.PlaceAt(location + _ShiftForRotation, _SpecSize);
            _Serializer.IsVisible = IsVisible;
            _Sync.BufferSet.Screen.AddOrUpdate(SyncableOwnerId, baseLayer, _Serializer);
            DoneSerializing(baseLayer, location, size);
        }

        /// <summary>
        /// Moves the drawn glyph so its upper left sits at the given window pixel, outside the
        /// layout pass; CharPool parks recycled glyphs off-screen this way.
        /// </summary>
        public void SetUpperLeftAbsolute(Vector2d upperLeft)
        {
            DoAtSync(() =>
            {
                Location = upperLeft;
                _Serializer?.PlaceAt(upperLeft + _ShiftForRotation, _SpecSize);
            });
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                // The serializer needs the buffer set's character source, so it is built only once
                // the item joins a sync.
                _Serializer = new CharSerializer(SerializerIds[0], sync.BufferSet.Screen.CharSource, Char, ForeColor, BackColor,
                    IsVisible, Actions.PickNames.Auto(), Stencil, _Up);
            }
        }

        public override Vector2d CalculateContentSize()
        {
            //What we actually want is the bounding box. This isn't exactly correct because we're assuming the 'human' size
            //which looks best. The character itself might be smaller.
            var up = _Up.RightPerpendicular() * _SpecSize.X;
            var pRight = _Up * _SpecSize.Y;
            return new Vector2d(Math.Abs(pRight.X) + Math.Abs(up.X), Math.Abs(pRight.Y) + Math.Abs(up.Y));
        }

        private Vector2d ShiftUpperLeftForRotation()
        {
            if (_Up.X == 0 && _Up.Y == -1) { return new Vector2d(0, 0); }
            // Turned a quarter turn, the glyph's corner moves, so the origin shifts down by the
            // glyph width.
            if (_Up.X == -1 && _Up.Y == 0) { return new Vector2d(0, _SpecSize.X); }
            throw new NotImplementedException();
        }
    }
}
