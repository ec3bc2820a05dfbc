/*
 * Shows two images on one plot and switches between them. Both images are added as 2D images, the
 * camera is flipped upside down on both axes, and the axes keep equal scale. Image A is shown
 * first, and every key press switches to the other image. ToggleImage always leaves exactly one
 * image visible and raises ImageToggled with whether A is the one shown.
 */
using ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib {
    public class ImageFlipper : Plot2d {
        PlotImage2<Real, Real> ImageA;
        PlotImage2<Real, Real> ImageB;
        public IImageSource ImSourceA;
        public IImageSource ImSourceB;
        public bool ShowingA { get; private set; }
        
        public ImageFlipper(string fileA, string fileB) : this(Bitmap.FromFile(fileA), Bitmap.FromFile(fileB)) {
        }
        public ImageFlipper(Bitmap imageA, Bitmap imageB) : this(new BitmapImage(imageA,true), new BitmapImage(imageB,true)) {
        }
        public ImageFlipper(IImageSource imageA, IImageSource imageB) : base(false) {
            ImSourceA = imageA;
            ImSourceB = imageB;
            ImageA = Images2.Add2d(imageA);
            ImageB = Images2.Add2d(imageB);

            Camera.FlipUpsideDown(true, true);
            Axes.SetScaleEquality(true, true);
            ToggleImage(true);
            Stage.Actions.KeyPressOccurred += Actions_KeyPressOccurred;
        }

        private void Actions_KeyPressOccurred(KeyPressEventArgs obj) {
            // The key arguments are not read, so any key toggles.
            ToggleImage(!ShowingA);
        }

        public void ToggleImage(bool showA) {
            ImageA.IsVisible = showA;
            ImageB.IsVisible = !showA;
            ShowingA = showA;
            ImageToggled?.Invoke(ShowingA);
        }
        /// <summary>
        /// Arg is whether image A is being show (else B)
        /// </summary>
        public event Action<bool> ImageToggled;
        
        
    }
}
