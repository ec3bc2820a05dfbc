/*
 * Holds one diagnostic record: install id, type, UTC timestamp and a raw byte payload, with
 * helpers that turn a text message into that payload and back at two bytes per char. The string
 * constructor encodes through StringToBytes and Message decodes through BytesToString, so a
 * message survives the round trip. InstallBytes converts the id through UrlSerializer.
 */
using BytePackage;
using ObservatoryLib;
using System;
using System.Text;

namespace Observatory.Setup
{
    public class DiagnosticEvent
    {
        public string InstallId;
        public DiagnosticType Type;
        public DateTime TimestampUtc;
        public byte[] Payload;

        public byte[] InstallBytes
        {
            get
            {
                return UrlSerializer.FromHumanString(this.InstallId);
            }
        }

        public string Message
        {
            get
            {
                return BytesToString(this.Payload);
            }
        }

        public DiagnosticEvent(DateTime utc, string installId, DiagnosticType type, string message)
            : this(utc, installId, type, StringToBytes(message)) { }

        public DiagnosticEvent(DateTime utc, string installId, DiagnosticType type, byte[] payload)
        {
            this.TimestampUtc = utc;
            this.InstallId = installId;
            this.Type = type;
            this.Payload = payload;
        }

        static public byte[] StringToBytes(string value)
        {
            if (value == null) return null;

            int bytesPerChar = 2;

            // Each char becomes its two BitConverter bytes in machine byte order, so "Hi" gives 4
            // bytes.
            byte[] bytes = new byte[value.Length * bytesPerChar];
            int offset = 0;
            for (int i = 0; i < value.Length; ++i)
            {
                Array.Copy(BitConverter.GetBytes(value[i]), // source
                    0,                         // start offset
                    bytes,                     // destination
                    offset,                    // start offset
                    bytesPerChar);             // bytecount
                offset += bytesPerChar;
            }

            return bytes;
        }

        static public string BytesToString(byte[] bits)
        {
            // A null payload gives a null Message rather than an empty string.
            if (bits == null) return null;

            string retval = "";
            int bytesPerChar = 2;
            int offset = 0;

            // Integer division drops a trailing odd byte, so 5 bytes yield 2 chars.
            for (int i = 0; i < bits.Length / bytesPerChar; ++i)
            {
                retval += BitConverter.ToChar(bits, offset);
                offset += bytesPerChar;
            }
            return retval;
        }

        public override string ToString()
        {
            // The timestamp uses the current culture's DateTime format; Message is left out here
            // and added only by FullString.
            return this.Type.ToString() + "|" + this.TimestampUtc.ToString() + "|" + this.InstallId;
        }

        public string FullString() { return ToString() + "|" + Message; }
    }
}
