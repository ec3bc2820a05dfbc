using System;

namespace ObservatoryLib
{
	/// <summary>
	/// A static class to store methods for serializing.
	/// </summary>
	public static class UrlSerializer
	{

		/// <summary>
		/// Convert a byte array to a human readable string.
		/// </summary>
		public static string HumanReadableByteString(byte[] bytes)
		{
			var sb = new System.Text.StringBuilder();

			for (int i = 0; i < bytes.Length; i++)
			{
				sb.Append(bytes[i].ToString("X2"));

				// A dash follows byte indices 6, 12, 18 and so on, so the first group holds seven
				// bytes and later groups six; no dash ends the string.
				if (i % 6 == 0 && i > 0 && i < bytes.Length - 1) sb.Append("-");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Given a human readable string (assumed to represent hex), convert to bytes.
		/// </summary>
		public static byte[] FromHumanString(string s)
		{
			if (s == null) return null;

			// Dashes are dropped first, so any grouping is accepted; an odd trailing character is
			// ignored.
			s = s.Replace("-", "");

			int n = s.Length / 2;
			byte[] bytes = new byte[n];

			// Throws FormatException on non-hex characters.
			for (int i = 0; i < n; i++) bytes[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);

			return bytes;
		}

	}
}
