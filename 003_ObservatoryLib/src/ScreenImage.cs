/*
 * Draws a bitmap texture through a ScreenImageSerializer created in the constructor. Its size
 * comes from one of three modes: filling the allocated space, a fixed size, or the image's own
 * pixel size. StretchToFit and UpdateFillAllocatedSpace switch between these modes through
 * DoAtSync and each requests a content-size update. Layout pushes the upper-left corner, display
 * size and stencil to the serializer and registers it with the screen buffer.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Image plot declaration that we get lets us know the fixed size of the image so we can
    /// work on it at a higher level.
    /// </summary>
    public class ScreenImage : ScreenBase
    {
        private ImageSource Image;
        private Vector2d? _FixedSize;

        private ScreenImageSerializer _Serializer;

        public bool FillAllocatedSpace { get; private set; }

        /// <summary>
        /// Prefer use of Next(PickId) so we don't have to declare types twice.
        /// </summary>
        public readonly PickId ClickId;

        public Vector2d ImageSourceSize { get { return new Vector2d(Image.Width, Image.Height); } }

        public ScreenImage(ImageSource source, Name name = null, string humanName = "an image", Vector2d? fixedSize = null)
            : base(humanName)
        {
            Image = source;
            // An explicit name is registered manually as the pick name; otherwise an automatic one
            // is taken.
            if (name != null) { ClickId = new PickId(name); Actions.PickNames.AddManual(ClickId.Name); }
            else { ClickId = Actions.PickNames.Auto(); }
            // The serializer starts with zero position and size; real values arrive in
            // LayoutAndSerialize.
            _Serializer = new ScreenImageSerializer(SerializerIds[0], Image.BmpTexture, new Vector2d(0, 0),
            new Vector2d(0, 0), ClickId, Stencil);
            // Called with a null fixedSize, this keeps the image's own pixel size as the content
            // size.
            StretchToFit(fixedSize);
        }

        public static ScreenImage FromFile(string filename, Name name = null, string humanName = "an image", Vector2d? fixedSize = null)
        {
            return new ScreenImage(BitmapImage.FromFile(filename), name, humanName, fixedSize);
        }

        private SyncActionToken _ImageSourceToken = new SyncActionToken();
        private SyncActionToken _FixedSizeToken = new SyncActionToken();
        private SyncActionToken _FillSpaceToken = new SyncActionToken();
        private SyncActionToken _VisibilityToken = new SyncActionToken();

        public void UpdateImageSource(ImageSource image)
        {
            DoAtSync(() => { Image = image; _Serializer.UpdateImageSource(image.BmpTexture); OnContentSizeUpdated(); }, _ImageSourceToken);
        }

        public void StretchToFit(Vector2d? size)
        {
            DoAtSync(() => 
            {
                _FixedSize = size;
                // A fixed size turns filling off; passing null leaves the fill setting unchanged
                // and falls back to the image size unless filling is on.
                if (size != null) { FillAllocatedSpace = false; }
                OnContentSizeUpdated();
            }, _FixedSizeToken);
        }

        public void UpdateFillAllocatedSpace(bool fill)
        {
            DoAtSync(() =>
            {
                // An unchanged value returns early, so no content-size update is raised.
                if (fill == FillAllocatedSpace) { return; }
                FillAllocatedSpace = fill;
                // Turning fill on clears any fixed size, so the two modes never stay active
                // together.
                if (fill) { _FixedSize = null; }
                OnContentSizeUpdated();
            }, _FillSpaceToken);
        }

        public void UpdateVisibility(bool value)
        {
            DoAtSync(() => { IsVisible = value; _Serializer.UpdateVisibility(value); }, _VisibilityToken);
        }

        #region Plot Declaration

        public override Vector2d CalculateContentSize()
        {
            // A zero size in fill mode leaves the choice of size to layout, which then passes in
            // the allocated size.
            if (FillAllocatedSpace) { return new Vector2d(0, 0); }
            if (_FixedSize != null) { return _FixedSize.Value; }
            return new Vector2d(Image.Width, Image.Height);
        }

        //No other updates that need to be done at sync
        public override void Synchronize()
        {
            lock (_Baton)
            {
                // Visibility is pushed to the serializer again on every Synchronize, before the
                // base synchronization.
                _Serializer.UpdateVisibility(IsVisible);
				base.Synchronize();
            }
        }

        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            if (ShortCircuit(baseLayer, location, size)) { DoneSerializing(baseLayer, location, size); return; }
            // Fill mode draws at the allocated size; otherwise the image is drawn at its content
            // size even if more space was allocated.
            var contentSize = FillAllocatedSpace ? size : ContentSize();
            _Serializer.UpdateUpperLeft(location);
            _Serializer.UpdateDisplaySize(contentSize);
            _Serializer.UpdateStencil(Stencil);
            _Sync.BufferSet.Screen.AddOrUpdate(SyncableOwnerId, baseLayer, _Serializer);
            DoneSerializing(baseLayer, location, size);
        }

        #endregion Plot Declaration
    }
}
