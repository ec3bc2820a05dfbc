/*
 * Pairs a flat float array with its row stride.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
	public struct FloatImageSpec
	{
		public float[] Values;
		public int Stride;

		public FloatImageSpec(float[] values, int stride)
		{
			Values = values;
			Stride = stride;
		}
	}
}
