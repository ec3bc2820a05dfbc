using System;
using System.Collections.Generic;
using System.Text;

namespace BytePackage
{
    /// <summary>
    /// A sequential container of packages: each Add* call appends one package, and the matching
    /// Read* calls take them back in the same order. Pack() writes the packages as a count
    /// followed by each package's length and bytes (little-endian 32-bit integers); Read(bytes)
    /// parses that layout. Numbers are stored little-endian, strings as UTF-8, dates with
    /// DateTime.ToBinary.
    /// </summary>
    public class BytePack
    {
        readonly List<byte[]> _Packages = new List<byte[]>();
        int _ReadIndex;

        public BytePack()
        {
        }

        /// <summary>
        /// Parses bytes written by Pack(). Throws ArgumentException when the data is truncated or
        /// a length does not fit.
        /// </summary>
        public static BytePack Read(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 4)
                throw new ArgumentException("Packed data is too short to hold its package count.");
            var pack = new BytePack();
            int offset = 0;
            int count = ReadInt32(bytes, ref offset);
            if (count < 0 || count > (bytes.Length - 4) / 4)
                throw new ArgumentException("Package count does not match the length of the data.");
            for (int i = 0; i < count; i++)
            {
                int length = ReadInt32(bytes, ref offset);
                if (length < 0 || length > bytes.Length - offset)
                    throw new ArgumentException("Package " + i + " runs past the end of the data.");
                var package = new byte[length];
                Array.Copy(bytes, offset, package, 0, length);
                offset += length;
                pack._Packages.Add(package);
            }
            return pack;
        }

        static int ReadInt32(byte[] bytes, ref int offset)
        {
            if (offset + 4 > bytes.Length)
                throw new ArgumentException("Packed data ends inside a length field.");
            int v = bytes[offset] | bytes[offset + 1] << 8 | bytes[offset + 2] << 16 | bytes[offset + 3] << 24;
            offset += 4;
            return v;
        }

        public byte[] Pack()
        {
            int total = 4;
            foreach (var p in _Packages)
                total += 4 + p.Length;
            var bytes = new byte[total];
            int offset = 0;
            WriteInt32(bytes, ref offset, _Packages.Count);
            foreach (var p in _Packages)
            {
                WriteInt32(bytes, ref offset, p.Length);
                Array.Copy(p, 0, bytes, offset, p.Length);
                offset += p.Length;
            }
            return bytes;
        }

        static void WriteInt32(byte[] bytes, ref int offset, int v)
        {
            bytes[offset++] = (byte)v;
            bytes[offset++] = (byte)(v >> 8);
            bytes[offset++] = (byte)(v >> 16);
            bytes[offset++] = (byte)(v >> 24);
        }

        /// <summary>
        /// The number of packages held, read or not.
        /// </summary>
        public int NumPackages { get { return _Packages.Count; } }

        public void Add(byte[] package)
        {
            _Packages.Add((byte[])package.Clone());
        }

        public void AddBool(bool v) { _Packages.Add(new[] { v ? (byte)1 : (byte)0 }); }
        public void AddInt(int v) { _Packages.Add(Ordered(BitConverter.GetBytes(v))); }
        public void AddDouble(double v) { _Packages.Add(Ordered(BitConverter.GetBytes(v))); }
        public void AddString(string v) { _Packages.Add(Encoding.UTF8.GetBytes(v ?? "")); }
        public void AddDateTime(DateTime v) { _Packages.Add(Ordered(BitConverter.GetBytes(v.ToBinary()))); }

        public void AddDoubles(double[] v)
        {
            var bytes = new byte[v.Length * 8];
            for (int i = 0; i < v.Length; i++)
                Array.Copy(Ordered(BitConverter.GetBytes(v[i])), 0, bytes, i * 8, 8);
            _Packages.Add(bytes);
        }

        public void AddInts(int[] v)
        {
            var bytes = new byte[v.Length * 4];
            for (int i = 0; i < v.Length; i++)
                Array.Copy(Ordered(BitConverter.GetBytes(v[i])), 0, bytes, i * 4, 4);
            _Packages.Add(bytes);
        }

        /// <summary>
        /// The next package's bytes. Throws InvalidOperationException when every package has been read.
        /// </summary>
        public byte[] Read()
        {
            if (_ReadIndex >= _Packages.Count)
                throw new InvalidOperationException("All " + _Packages.Count + " packages have been read.");
            return (byte[])_Packages[_ReadIndex++].Clone();
        }

        public bool ReadBool() { return Next(1)[0] != 0; }
        public int ReadInt() { return BitConverter.ToInt32(Ordered(Next(4)), 0); }
        public double ReadDouble() { return BitConverter.ToDouble(Ordered(Next(8)), 0); }
        public string ReadString() { return Encoding.UTF8.GetString(Read()); }
        public DateTime ReadDateTime() { return DateTime.FromBinary(BitConverter.ToInt64(Ordered(Next(8)), 0)); }

        /// <summary>
        /// The next package as doubles. With an expected count other than -1, a package holding
        /// another number of doubles throws ArgumentException.
        /// </summary>
        public double[] ReadDoubles(int expectedCount = -1)
        {
            var bytes = Read();
            if (bytes.Length % 8 != 0)
                throw new ArgumentException("Package of " + bytes.Length + " bytes does not hold doubles.");
            var values = new double[bytes.Length / 8];
            if (expectedCount != -1 && values.Length != expectedCount)
                throw new ArgumentException("Expected " + expectedCount + " doubles but the package holds " + values.Length + ".");
            var one = new byte[8];
            for (int i = 0; i < values.Length; i++)
            {
                Array.Copy(bytes, i * 8, one, 0, 8);
                values[i] = BitConverter.ToDouble(Ordered(one), 0);
            }
            return values;
        }

        public int[] ReadInts()
        {
            var bytes = Read();
            if (bytes.Length % 4 != 0)
                throw new ArgumentException("Package of " + bytes.Length + " bytes does not hold integers.");
            var values = new int[bytes.Length / 4];
            var one = new byte[4];
            for (int i = 0; i < values.Length; i++)
            {
                Array.Copy(bytes, i * 4, one, 0, 4);
                values[i] = BitConverter.ToInt32(Ordered(one), 0);
            }
            return values;
        }

        /// <summary>
        /// The next package, which must have the given size for its type.
        /// </summary>
        byte[] Next(int size)
        {
            var bytes = Read();
            if (bytes.Length != size)
                throw new ArgumentException("Expected a package of " + size + " bytes but found " + bytes.Length + ".");
            return bytes;
        }

        /// <summary>
        /// Puts BitConverter's bytes in little-endian order (a no-op on little-endian machines).
        /// </summary>
        static byte[] Ordered(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
