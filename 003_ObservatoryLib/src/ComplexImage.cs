/*
 * Stores a complex-valued image as two same-sized DataImages, one for real parts and one for
 * imaginary parts, and uses it to measure how far one image is shifted against another by phase
 * correlation. Both images pass through a 2D FFT, which runs a recursive radix-2 1D transform over
 * every row and then every column and falls back to a direct DFT for any odd sub-length. The
 * correlation map from the inverse FFT is then searched by FindPeak for a sub-pixel maximum. Each
 * operation builds new arrays instead of writing into its inputs.
 */
using System;
using System.Numerics;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace ObservatoryLib {
	public class ComplexImage {
		public DataImage Real;
		public DataImage Imag;
		public readonly int Width, Height, Length;

		/// <summary>
		/// The arrays are wrapped, not copied, so the caller's arrays become this image's pixels;
		/// each must hold width * height values or DataImage throws.
		/// </summary>
		public ComplexImage(double[] real, double[] imag, int width, int height) {
			Real = new DataImage(real, width, height);
			Imag = new DataImage(imag, width, height);
			Width = width;
			Height = height;
			Length = width * height;
		}

		/// <summary>
		/// The result's real part shares the input's Values array, while the imaginary part starts
		/// as all zeros.
		/// </summary>
		public static ComplexImage FromReals(DataImage real) {
			return new ComplexImage(real.Values, new double[real.Width * real.Height], real.Width, real.Height);
		}

		/// <summary>
		/// Complex product per pixel, (a + bi)(c + di) = (ac - bd) + (bc + ad)i; other must have at
		/// least Length pixels in both parts.
		/// </summary>
		public ComplexImage PixelWiseMultiply(ComplexImage other) {
			var new_real = new double[Length];
			var new_imag = new double[Length];
			for (int i = 0; i < Length; i++) {
				var a_real = Real.Values[i];
				var a_imag = Imag.Values[i];
				var b_real = other.Real.Values[i];
				var b_imag = other.Imag.Values[i];
				new_real[i] = a_real * b_real - a_imag * b_imag;
				new_imag[i] = a_imag * b_real + a_real * b_imag;
			}
			return new ComplexImage(new_real, new_imag, Width, Height);
		}

		/// <summary>
		/// Divides each pixel by its magnitude, keeping only its phase: 3 + 4i becomes 0.6 + 0.8i.
		/// Pixels of magnitude zero stay 0 + 0i rather than dividing by zero.
		/// </summary>
		public ComplexImage PixelwiseNormalize() {
			var new_real = new double[Length];
			var new_imag = new double[Length];
			for (int i = 0; i < Length; i++) {
				var a_real = Real.Values[i];
				var a_imag = Imag.Values[i];
				var mag = Math.Sqrt(a_real * a_real + a_imag * a_imag);
				if (mag != 0) {
					new_real[i] = a_real / mag;
					new_imag[i] = a_imag / mag;
				}
			}
			return new ComplexImage(new_real, new_imag, Width, Height);
		}


		/// <summary>
		/// The map is first shifted by half its size, so the zero-shift pixel lands at (Width / 2,
		/// Height / 2). The returned vector is that center minus the centroid, the negative of the
		/// wrapped peak position: with Width 8, a peak at x = 2 moves to 6 and gives 4 - 6 = -2,
		/// while a peak at x = 6 moves to 2 and gives +2.
		/// </summary>
		public static Vector2d FindPeak( DataImage im) {
			var px = im.Width / 2;
			var py = im.Height / 2;
			var rotated = CircularRotate(im.Values, im.Width, im.Height, px, py);
			var max = double.MinValue;
			int maxind = -1;
			for(int i = 0; i < rotated.Length; i++) {
				var val = rotated[i];
				if(val > max) {
					max = val;
					maxind = i;
				}
			}
			var iry = maxind / im.Width;
			var irx = maxind % im.Width;

			var p = 0.0;
			var px0 = 0.0;
			var py0 = 0.0;
			// The 3x3 centroid around the peak gives a sub-pixel position; neighbours past the outer
			// row or column wrap around, as the map is circular.
			for (int j = iry - 1; j <= iry + 1; j++) {
				for (int i = irx - 1; i <= irx + 1; i++) {
					// The unwrapped i and j still weight the centroid sums, so the centroid stays
					// beside the peak instead of jumping across the map when a neighbour wraps.
					var ind = ((i % im.Width + im.Width) % im.Width) + ((j % im.Height + im.Height) % im.Height) * im.Width;
					var val = rotated[ind];
					p += val;
					px0 += val * i;
					py0 += val * j;
				}
			}
			return new Vector2d(
				px - px0 / p,
				py - py0 / p);
		}

		/// <summary>
		/// Both images must have the same size; only the real part of the correlation map is
		/// searched.
		/// </summary>
		public static Vector2d FindOffset(ComplexImage im0, ComplexImage im1) {
			var pc = PhaseCorrelate(im0, im1);
			var peak = FindPeak( pc.Real);
			return peak;
		}

		public static ComplexImage PhaseCorrelate(ComplexImage im0, ComplexImage im1) {
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			var fft0 = im0.FFT();
			// Conjugating the second spectrum and scaling each product to unit magnitude keeps
			// only the phase difference, so the inverse transform concentrates at the displacement
			// between the images.
			var fft1 = im1.FFT().Conjugate();
			var prod = fft0.PixelWiseMultiply(fft1).PixelwiseNormalize();
			var cc = prod.IFFT();

			return cc;
		}

		public ComplexImage Conjugate() {
			var real = new double[Length];
			var imag = new double[Length];
			for (int i = 0; i < Length; i++) {
				real[i] = Real.Values[i];
				imag[i] = -Imag.Values[i];
			}
			return new ComplexImage(real, imag, Width, Height);
		}

		public ComplexImage IFFT() {
			return FFT(true);
		}

		public ComplexImage FFT() {
			return FFT(false);
		}



		/// <summary>
		/// Rows are transformed first into intermediate arrays; each column of that result is then
		/// read with stride Width, transformed and scattered back into the same row-major layout.
		/// </summary>
		private ComplexImage FFT(bool isInverse) {
			var real = Real.Values;
			var imag = Imag.Values;
			var by_row_r = new double[Length];
			var by_row_i = new double[Length];
			OConsole.WriteLine("By rows...");
			//perform FFT on all rows
			for (int row = 0; row < Height; row++) {
				double[] fftr, ffti;
				ComplexImage.FFT1D(isInverse, real, imag, row * Width, Width, 1,out fftr,out ffti);
				Array.Copy(fftr, 0, by_row_r, row * Width, Width);
				Array.Copy(ffti, 0, by_row_i, row * Width, Width);
			}

			var _fftr = new double[Length];
			var _ffti = new double[Length];
			OConsole.WriteLine("By cols...");
			//perform FFT on all columns
			for (int col = 0; col < Width; col++) {
				double[] fftr, ffti;
				ComplexImage.FFT1D(isInverse, by_row_r, by_row_i, col, Height, Width,out fftr,out ffti);
				for (int row = 0; row < Height; row++) {
					_fftr[col + row * Width] = fftr[row];
					_ffti[col + row * Width] = ffti[row];
				}
			}
			// The 1D passes do not normalize, so only the inverse divides by Width * Height, once,
			// after both passes; a forward then inverse transform returns the input up to
			// rounding.
			if (isInverse) {
				var numPix = 1.0 / (Width * Height);
				for (int i = 0; i < Length; i++) {
					_fftr[i] *= numPix;
					_ffti[i] *= numPix;
				}
			}
			return new ComplexImage(_fftr, _ffti, Width, Height);
		}



		#region Discrete transforms
		/// <summary>
		/// Runs the unnormalized inverse DFT, then divides by length; the output arrays are
		/// compact, indexed 0 to length - 1 whatever the stride.
		/// </summary>
		public static void IDFT1D(double[] real, double[] imag, int start, int length, int stride, out double[] ifftr, out double[] iffti) {
			var normalization = 1.0 / length;
			DFT1D(true, real, imag, start, length, stride, out ifftr, out iffti);
			for (int i = 0; i < length; i++) {
				ifftr[i] *= normalization;
				iffti[i] *= normalization;
			}
		}

		public static void DFT1D(double[] real, double[] imag, int start, int length, int stride, out double[] fftr, out double[] ffti) {
			DFT1D(false, real, imag, start, length, stride, out fftr, out ffti);
		}

		/// <summary>
		/// Direct O(length²) transform: output m sums input n, read at start + n * stride, times
		/// e^(∓2πi·nm/length), with the minus sign for forward. The angle is reduced modulo 2π
		/// before Cos and Sin.
		/// </summary>
		static void DFT1D(bool inverse, double[] real, double[] imag, int start, int length, int stride, out double[] fftr, out double[] ffti) {
			var two_pi_over_l = 2 * Math.PI / length;
			fftr = new double[length];
			ffti = new double[length];
			for (int m = 0; m < length; m++) {
				for (int n = 0; n < length; n++) {
					double Xr = real[start + n * stride];
					double Xi = imag[start + n * stride];
					var expi = (two_pi_over_l * n * m) % (2 * Math.PI);
					var real_component = Math.Cos(expi);
					var imag_component = Math.Sin(expi);
					if (!inverse) {
						imag_component *= -1;
					}
					fftr[m] += Xr * real_component - Xi * imag_component;
					ffti[m] += Xi * real_component + Xr * imag_component;
				}
			}
		}


		#endregion

		#region FFT methods
		public static void IFFT1D(double[] real, double[] imag, int start, int length, int stride, out double[] fftr, out double[] ffti) {
			FFT1D(true, real, imag, start, length, stride, out fftr, out ffti);
			var normalization = 1.0 / length;
			for (int i = 0; i < length; i++) {
				fftr[i] *= normalization;
				ffti[i] *= normalization;
			}
		}

		public static void FFT1D(double[] real, double[] imag, int start, int length, int stride, out double[] fftr, out double[] ffti) {
			FFT1D(false, real, imag, start, length, stride, out fftr, out ffti);
		}



		static TrigTable _Trig = new TrigTable();
		/// <summary>
		/// Radix-2 decimation in time: even-indexed samples (start, doubled stride) and odd-indexed
		/// ones (start + stride, doubled stride) are transformed recursively at half length, then
		/// combined. Length 12 splits to 6 and then to 3, where the odd length falls back to the
		/// direct DFT; length 1 is its own transform.
		/// </summary>
		static void FFT1D(bool inverse, double[] real, double[] imag, int start, int length, int stride, out double[] fftr, out double[] ffti) {
			var mult = inverse ? 1 : -1;
			fftr = new double[length];
			ffti = new double[length];

			if (length == 1) {
				fftr[0] = real[start];
				ffti[0] = imag[start];
				return;
			}

			var half = length / 2;
			var doubledStride = stride * 2;
			
			if (half * 2 != length) { //current length is not divisible by 2, skip divide and conquer
				DFT1D(inverse, real, imag, start, length, stride, out fftr, out ffti);
				return;
			}

			//even and odd halves of last FFT
			//as if the last overall signal was chopped in Half
			double[] even_r, even_i;
			FFT1D(inverse, real, imag, start, half, doubledStride,out even_r,out even_i);
			double[] odd_r, odd_i;
			FFT1D(inverse, real, imag, start + stride, half, doubledStride, out odd_r, out odd_i);

			// For i < half, X[i] = E[i] + w^i·O[i] with w = e^(±2πi/length).
			for (int i = 0; i < half; i++) {
				double expl = mult * Math.PI * 2 * i / length;
				double exp_r = Math.Cos(expl);
				double exp_i = Math.Sin(expl);
				var ind = i + 0;
				double Er = even_r[ind];
				double Ei = even_i[ind];
				double Gr = odd_r[ind];
				double Gi = odd_i[ind];
				fftr[i] = Er + Gr * exp_r - Gi * exp_i;
				ffti[i] = Ei + Gi * exp_r + Gr * exp_i;
			}

			// In the upper half the even and odd results repeat at index i - half, and the twiddle
			// w^i, equal to -w^(i - half), supplies the butterfly's sign.
			for (int i = half; i < length; i++) {
				double expl = mult * Math.PI * 2 * i / length;
				double exp_r = Math.Cos(expl);
				double exp_i = Math.Sin(expl);
				var ind = i - length / 2;
				double Er = even_r[ind];
				double Ei = even_i[ind];
				double Gr = odd_r[ind];
				double Gi = odd_i[ind];
				fftr[i] = Er + Gr * exp_r - Gi * exp_i;
				ffti[i] = Ei + Gi * exp_r + Gr * exp_i;
			}

		}





		#endregion

		public static ComplexImage CircularRotate(ComplexImage im, int x, int y) {
			var rr = CircularRotate(im.Real.Values, im.Width, im.Height, x, y);
			var ri = CircularRotate(im.Imag.Values, im.Width, im.Height, x, y);
			return new ComplexImage(rr, ri, im.Width, im.Height);
		}

		/// <summary>
		/// Shifts by (x, y) with wraparound.
		/// </summary>
		public static double[] CircularRotate(double[] im, int width, int height, int x, int y) {
			var newim = new double[width * height];

			// Negative indices are corrected before the too-large check, so -width becomes width
			// and then 0; with width 8, -3 maps to 5 and 10 maps to 2.
			Func<int, int, int> getInd = (ti, tj) => {
				if (ti < 0) {
					ti = ti % width + width;
				}
				if (tj < 0){
					tj = tj % height + height;
				}
				if (ti >= width){
					ti %= width;
				}
				if (tj >= height){
					tj %= height;
				}
				return ti + tj * width;
			};

			for (int i = 0; i < width; i++) {
				for (int j = 0; j < height; j++) {
					int i_ind = getInd(i, j);
					// Input pixel (i, j) lands at (i + x, j + y), so positive x moves content
					// toward higher column indices, and content past the last column reappears at
					// the first.
					int iout_ind = getInd(i + x, j + y);
					newim[iout_ind] = im[i_ind];
				}
			}
			return newim;
		}





		/// <summary>
		/// Lays out one text line per image row, with each pixel as real + imag i, four decimals
		/// padded to eight characters, and two spaces between pixels.
		/// </summary>
		public string Print() {
			var reduced = "";
			var ind = 0;
			for (int j = 0; j < Height; j++) {
				for (int i = 0; i < Width; i++) {
					reduced += PrintInd(ind);
					if (i < Width - 1) {
						reduced += "  ";
					}
					ind++;
				}
				reduced += "\n";
			}
			return reduced;
		}

		string PrintInd(int k) {
			return Real.Values[k].ToString("f4").PadLeft(8) + " + " + Imag.Values[k].ToString("f4").PadLeft(8) + "i";
		}
	}
}
