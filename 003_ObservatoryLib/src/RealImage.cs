/*
 * Exposes a DataImage as an image source whose texture is built by passing every pixel through a
 * color converter; Texture stays null until SetColorConversion builds it.
 */
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
	public class RealImage : DataImage, IImageSource {
		FloatTexture _TextureGl;
		ColorBounds _ColorBounds;

		public RealImage(double[] values, int width, int height) : base(values, width, height) {
		}

		public static RealImage FromData(DataImage d) {
			return new RealImage(d.Values, d.Width, d.Height);
		}

		/// <summary>
		/// Computed from the pixel range on first read and then cached, so later pixel changes do
		/// not move it.
		/// </summary>
		public ColorBounds ColorBounds {
			get {
				if (_ColorBounds == null) {
					_ColorBounds = new ColorBounds(Values.Min(), Values.Max());
				}
				return _ColorBounds;
			}
		}

		public IRenderTexture Texture {
			get { return _TextureGl; }
		}

		public bool RespondsToColorScale {
			get { return true; }
		}

		public FloatTexture ConvertToGl(IColorConverter converter) {
			return new FloatTexture(Values.Select(i => converter.ToGl(i)).ToArray(), base.Width);
		}

		public void SetColorConversion(IColorConverter converter) {
			_TextureGl = ConvertToGl(converter);
		}

		public double Width {
			get { return base.Width; }
		}

		public double Height {
			get { return base.Height; }
		}
	}
}
