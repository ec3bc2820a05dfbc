/*
 * Represents a grid of doubles stored row-major, where pixel (x, y) sits at x + y * Width.
 * Filters, arithmetic and resizing return new images, while the indexer and ApplyHamming change
 * pixels in place. Serialize writes a 4-byte width, a 4-byte height and 8 bytes per pixel in
 * BitConverter byte order, and FromBytes reads that layout back. Package and LoadFromObsImFile
 * carry an image count followed by such blocks through BytePack, so the two must keep the same
 * order.
 */
using System;
using System.Linq;
using BytePackage;

namespace ObservatoryLib {
	public class DataImage {
		public double[] Values { get; private set; }
		public readonly int NumPix;
		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>
		/// Keeps the given array itself, not a copy, so later writes through either reference are
		/// seen by both; NumPix is fixed here.
		/// </summary>
		public DataImage(double[] values, int width, int height) {
			if (width * height != values.Length) {
				throw new ArgumentException("Length of values must be the size of the image in pixels.");
			}
			Values = values;
			Width = width;
			Height = height;
			NumPix = Width * Height;
		}

		public static DataImage Zeros(int width, int height) {
			return new DataImage(new double[width * height], width, height);
		}

		public DataImage Copy() {
			return new DataImage(Values.ToArray(), Width, Height);
		}

		/// <summary>
		/// Neither coordinate is range-checked on its own, so callers must keep 0 &lt;= x &lt;
		/// Width and 0 &lt;= y &lt; Height.
		/// </summary>
		public double this[int x, int y] {
			get {
						return Values[this.Index(x,y)];
			}
			set {
				Values[this.Index(x, y)] = value;
			}
		}

		int Index(int x, int y) {
			return GetIndex(x, y, Width);
		}

		static int GetIndex(int x, int y, int width) {
			return x + y * width;
		}

		public DataImage Scale(double factor) {
			var copy = Zeros(Width, Height);
			for (int i = 0; i < Values.Length; i++) {
				copy.Values[i] = Values[i] * factor;
			}
			return copy;
		}

		/// <summary>
		/// Tapers the borders in place with a linear ramp: rows within size of the top and bottom,
		/// and columns within size of the left and right, are multiplied by an edge distance
		/// divided by size, so the outermost row and column become zero. Near a corner both passes
		/// apply; with size 4, (2, 2) in a large image is scaled by 0.5 twice, ending at 0.25.
		/// </summary>
		public void ApplyHamming(int size) {
			for(int i = 0; i < Width; i++) {
				for(int j = 0; j < size; j++) {
					var xdist = (double)i;
					if (xdist > Width - i) { xdist = Width - i; }
					var ydist = (double)j;
					if (xdist < ydist) { ydist = xdist; }
					var factor = ydist / size;
					var indt = Index(i, j);
					var indb = Index(i, Height - j - 1);
					Values[indt] *= factor;
					Values[indb] *= factor;
				}
			}
			for (int j = 0; j < Height; j++) {
				for (int i = 0; i < size; i++) {
					var ydist = (double)j;
					if (ydist > Height - j) { ydist = Height - j; }
					var xdist = (double)i;
					if (ydist < xdist) { xdist = ydist; }
					var factor = xdist / size;
					var indl = Index(i, j);
					var indr = Index(Width - i - 1, j);
					Values[indl] *= factor;
					Values[indr] *= factor;
				}
			}
		}


		/// <summary>
		/// Sums the central differences in y and x, (value at y + 1 minus y - 1) + (value at x + 1
		/// minus x - 1); the one-pixel border stays zero.
		/// </summary>
		public DataImage DiffXY() {
			var diff_x = new double[Width * Height];
			for (int i = 1; i < Width - 1; i++) {
				for (int j = 1; j < Height - 1; j++) {
					var ind = Index(i, j);
					var indd = ind - Width;
					var indu = ind + Width;
					var indl = ind - 1;
					var indr = ind + 1;
					diff_x[ind] = Values[indu] - Values[indd] + (Values[indr] - Values[indl]);
				}
			}
			return new DataImage(diff_x, Width, Height);
		}

		/// <summary>
		/// Per pixel, the absolute product of the forward differences to the right and below; the
		/// last row and column stay zero.
		/// </summary>
		public DataImage SimpleCorner() {
			var diff_x = new double[Width * Height];
			for (int i = 0; i < Width - 1; i++) {
				for (int j = 0; j < Height - 1; j++) {
					var ind = Index(i, j);
					var d0x = Values[ind + 1] - Values[ind];
					var d0y = Values[ind + Width] - Values[ind];
					diff_x[ind] = Math.Abs(d0x * d0y);
				}
			}
			return new DataImage(diff_x, Width, Height);
		}

		/// <summary>
		/// A box kernel of 1/(size*size). An even size is offset by one pixel toward lower indices,
		/// since the loop spans -half to size - half - 1.
		/// </summary>
		public DataImage Smooth(int size) {
			var totsize = size * size;
			var val = 1.0 / totsize;
			var kernel = new DataImage(Enumerable.Range(0, totsize).Select(i => val).ToArray(), size, size);
			return Convolve(kernel);
		}

		/// <summary>
		/// Multiplies without flipping the kernel, so it matches true convolution only for
		/// symmetric kernels. Kernel pixel (Width / 2, Height / 2) sits over the output pixel, and
		/// samples beyond the edge repeat the nearest edge pixel.
		/// </summary>
		public DataImage Convolve(DataImage other) {
			var halfx = other.Width / 2;
			var halfy = other.Height / 2;
			var newvals  = new double[Width * Height];
			for (int i = 0; i < Width; i++) {
				for (int j = 0; j < Height; j++) {
					var ind = Index(i, j);
					for (int i2 = -halfx; i2 < other.Width - halfx; i2++) {
						for (int j2 = -halfy; j2 < other.Height - halfy; j2++) {
							var i2a = i + i2;
							var j2a = j + j2;
							if(i2a < 0) { i2a = 0; }
							if(i2a > Width - 1) { i2a = Width - 1; }
							if (j2a < 0) { j2a = 0; }
							if (j2a > Height - 1) { j2a = Height - 1; }
							newvals[ind] += Values[Index(i2a, j2a)] * other.Values[other.Index(i2 + halfx, j2 + halfy)];
						}
					}
				}
			}
			return new DataImage(newvals, Width, Height);
		}

		public DataImage Subtract(double value) {
			var numvals = Width * Height;
			var newvals = new double[numvals];
			for (int i = 0; i < numvals; i++) {
				newvals[i] = Values[i] - value;
			}
			return new DataImage(newvals, Width, Height);
		}

		/// <summary>
		/// Pixel-wise difference; other must hold at least as many values.
		/// </summary>
		public DataImage Subtract(DataImage other) {
			var numvals = Width * Height;
			var newvals = new double[numvals];
			for (int i = 0; i < numvals; i++) {
				newvals[i] = Values[i] - other.Values[i];
			}
			return new DataImage(newvals, Width, Height);
		}

		/// <summary>
		/// Copies whole rows, so the region must lie inside the image; only the flat array bounds
		/// are checked.
		/// </summary>
		public DataImage Crop(int xmin, int ymin, int width, int height) {
			var newvals = new double[width * height];
			for (int j = 0; j < height; j++) {
				Array.Copy(Values, xmin + (ymin + j) * Width, newvals, j * width, width);
			}
			return new DataImage(newvals, width, height);
		}

		/// <summary>
		/// Averages each 2x2 block; an odd width or height drops its last column or row, so 5x3
		/// becomes 2x1.
		/// </summary>
		public DataImage HalfSize() {
			var reduced = Zeros(Width / 2, Height / 2);
			for (int i = 0; i < reduced.Width; i++) {
				for (int j = 0; j < reduced.Height; j++) {
					reduced[i, j] = 0.25 * (this[2 * i, 2 * j] + this[2 * i + 1, 2 * j] + this[2 * i + 1, 2 * j + 1] + this[2 * i, 2 * j + 1]);
				}
			}
			return reduced;
		}

		public byte[] ClampedBytes() {
			var count = Width * Height;
			var bytes = new byte[count];
			for(int i = 0; i < count; i++) {
				bytes[i] = (byte)Values[i].Clamp(0, 255);
			}
			return bytes;
		}
		/// <summary>
		/// Stretches min to 0 and max to 255 linearly, truncating: with min 10 and max 20, 15
		/// becomes 127. A constant image maps to all zeros, because a zero range is replaced by 1.
		/// </summary>
		public byte[] ScaledBytes() {
			var max = Values.Max();
			var min = Values.Min();
			var diff = max - min;
			if(diff == 0) { diff = 1; }
			var count = Width * Height;
			var bytes = new byte[count];
			for (int i = 0; i < count; i++) {
				bytes[i] = (byte)(255.0 * (Values[i] - min) / diff);
			}
			return bytes;
		}

		public static byte[] Package(DataImage[] images) {
			var bytepack = new BytePack();
			bytepack.AddInt(images.Length);
			foreach (var im in images) {
				bytepack.Add(im.Serialize());
			}
			return bytepack.Pack();
		}

		/// <summary>
		/// Rejects a count above bytes.Length / 8, since each image needs at least its 8-byte
		/// header.
		/// </summary>
		public static DataImage[] LoadFromObsImFile(byte[] bytes) {
			var bytepack = BytePack.Read(bytes);
			var numImages = bytepack.ReadInt();
			if (numImages < 0 || numImages > bytes.Length / 8) {
				throw new ArgumentException("Number of images does not match the length of the data.");
			}
			var images = new DataImage[numImages];
			for (int i = 0; i < numImages; i++) {
				images[i] = FromBytes(bytepack.Read());
			}
			return images;
		}

		public static DataImage FromBytes(byte[] bytes) {
			if (bytes == null || bytes.Length < 8) {
				throw new ArgumentException("Image data is too short to hold its dimensions.");
			}
			var w = BitConverter.ToInt32(bytes, 0);
			var h = BitConverter.ToInt32(bytes, 4);
			// The product is taken in long so large dimensions cannot overflow. A 2x2 image needs
			// 8 + 32 = 40 bytes, and any extra bytes are ignored.
			if (w < 0 || h < 0 || (long)w * h > (bytes.Length - 8) / 8) {
				throw new ArgumentException("Image dimensions do not match the length of the data.");
			}
			var count = w * h;
			var ind = 8;
			var vals = new double[count];
			for (int i = 0; i < count; i++) {
				vals[i] = BitConverter.ToDouble(bytes, ind);
				ind += 8;
			}
			return new DataImage(vals, w, h);
		}

		public byte[] Serialize() {
			var bytes = new byte[8 + 8 * Width * Height];
			var ind = 0;
			var wbytes = BitConverter.GetBytes(Width);
			Array.Copy(wbytes, 0, bytes, ind, 4);
			ind += 4;
			var hbytes = BitConverter.GetBytes(Height);
			Array.Copy(hbytes, 0, bytes, ind, 4);
			ind += 4;
			for (int i = 0; i < NumPix; i++) {
				var val = BitConverter.GetBytes(Values[i]);
				Array.Copy(val, 0, bytes, ind, 8);
				ind += 8;
			}
			return bytes;
		}

		public string StatsString() {
			return "W|H|Min|Max|Mean|Std|Sum = " + Width + "|" + Height + "|" + Values.Min().ToString("f3") + "|" + Values.Max().ToString("f3") + "|" + Values.Average().ToString("f3") + "|" + ObsMath.StandardDeviation(Values).ToString("f3") + "|" + Values.Sum().ToString("f3");
		}
	}
}
