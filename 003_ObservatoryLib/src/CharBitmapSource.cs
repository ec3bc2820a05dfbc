using System;
using System.Globalization;
using System.Linq;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
	/// <summary>
	/// Bitmap of Characters that can easily be turned into a texture for rendering.
	/// </summary>
	public class CharBitmapSource
	{
		/// <summary>
		/// One lock guards the shared glyph table and bitmap, and every static accessor loads the
		/// files lazily under it.
		/// </summary>
		private static object _StaticBaton = new object();
		private static IntPair[] __Starts;
		private static Vector2[] __Sizes;
		private static Bitmap __Bitmap;

		private static IntPair[] _Starts { get { lock (_StaticBaton) {
						// Loading is keyed on the bitmap alone, so starts and sizes must be
						// assigned in the same call as the bitmap.
						if (__Bitmap == null) LoadFromFiles();
						return __Starts;
						} } }
		private static Vector2[] _Sizes { get {
				lock (_StaticBaton) {
					if (__Bitmap == null) LoadFromFiles();
					return __Sizes;
				}
			} }
		private static Bitmap _Bitmap { get {
				lock (_StaticBaton) {
					if (__Bitmap == null) LoadFromFiles();
					return __Bitmap;
				}
			} }

		private object _Baton = new object();

		private BitmapImage _Source;

		public CharBitmapSource()
		{
			lock (_StaticBaton)
			{
				// Every instance wraps the one shared bitmap, so all instances draw from the same
				// atlas image.
				_Source = new BitmapImage(_Bitmap, true);
			}
		}

		public Bitmap SourceBitmap { get { return _Bitmap; } }

		public ObsTextureId TextureId { get { return _Source.BmpTexture.TextureId; } }

		public bool IsInitialized { get { lock (_Baton) return _Source.BmpTexture.Initialized; } }

		/// <summary>
		/// The check and Init run under the instance lock, so concurrent callers initialize the
		/// texture only once.
		/// </summary>
		public void Init(IRenderer renderer) { lock (_Baton) { if (!_Source.BmpTexture.Initialized) _Source.BmpTexture.Init(renderer); } }

		private static void LoadFromFiles()
		{
			__Bitmap = ObsResources.LoadImage(ObsResourceType.All);
			ReadIndicesFromFile(ObsResources.LoadCharIndices(), out __Starts, out __Sizes);
		}

		private static void ReadIndicesFromFile(string[] lines, out IntPair[] starts, out Vector2[] widths)
		{
			// The table has one slot per character code 0 to 255; codes absent from the index file
			// keep zero starts and sizes.
			starts = new IntPair[256];
			widths = new Vector2[256];

			foreach (var line in lines)
			{
				if (line.Length == 0) continue;

				// Each line is "code,x,y,width,height"; a line with fewer than five fields throws,
				// and a code above 255 overflows the array.
				var pcs = line.Split(',').ToArray();

				var character = (char)int.Parse(pcs[0]);
				var pixelIndexX = int.Parse(pcs[1]);
				var pixelIndexY = int.Parse(pcs[2]);
				var pixelWidth = float.Parse(pcs[3], CultureInfo.InvariantCulture);
				var pixelHeight = float.Parse(pcs[4], CultureInfo.InvariantCulture);

				var index = (int)character;

				starts[index] = new IntPair(pixelIndexX, pixelIndexY);
				widths[index] = new Vector2(pixelWidth, pixelHeight);
			}
		}

		/// <summary>
		/// Given some character, get the upper left texcoord on the image (in texcoord units [0, 1]), as well as the lateral extent 
		/// </summary>
		public void TexCoords(char c, out Vector2d upperLeft, out Vector2d size)
		{
		
			lock (_StaticBaton)
			{
				int index = (int)c;

				// Characters above 255 fall back to the glyph stored at slot 0.
				if (index > 255) index = 0;

				// Atlas dimensions are fixed at 1024 pixels, so a glyph at x 512 with width 32
				// gives start 0.5 and size 0.03125.
				double width = 1024, height = 1024;

				var startX = _Starts[index].X / width;
				var startY = _Starts[index].Y / height;

				var incX = _Sizes[index].X / width;
				var incY = _Sizes[index].Y / height;

				upperLeft = new Vector2d(startX, startY);
				size = new Vector2d(incX, incY);
			}

		}

		/// <summary>
		/// Given some character, return the aspect ratio of the character.
		/// </summary>
		public static double MeasureAspectRatio(char c)
		{
			lock (_StaticBaton)
			{
				int index = (int)c;

				if (index > 255) index = 0;

				var s = _Sizes[index];
				// A character missing from the index file has height zero, so this divides by zero
				// and returns NaN.
				return s.X / s.Y;
			}
		}

		/// <summary>
		/// Given some character and the height of the character, measure the character's width.
		/// </summary>
		public static double MeasureWidth(char c, double height)
		{
			// Re-entering the same lock inside MeasureAspectRatio is allowed because C# monitors
			// are reentrant.
			lock (_StaticBaton) return MeasureAspectRatio(c) * height;
		}

	}
}
