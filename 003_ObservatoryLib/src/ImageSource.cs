/*
 * Abstract image source backed by a BitmapTexture, which serves as both its render texture and its
 * bitmap. Derived classes supply the size and color bounds, and a null ColorBounds makes the
 * source ignore the color scale.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
	public abstract class ImageSource : IImageSource {
		public BitmapTexture BmpTexture;

		public ImageSource(BitmapTexture texture) {
			BmpTexture = texture;
		}

		public abstract double Width { get; }
		public abstract double Height { get; }

		public abstract ColorBounds ColorBounds { get; }
		public abstract void UpdateForColorChange(Bounds<Real> bounds, ColorMap map);

		public IRenderTexture Texture { get { return BmpTexture; } }

		public Bitmap Source { get { return BmpTexture.Image;} }

		public bool RespondsToColorScale { get { return ColorBounds != null; } }

		public void SetColorConversion(IColorConverter converter) {
		}
	}
}
