/*
 * Converts a DiagnosticEvent to and from a BytePack in a fixed order: install id, type as an int,
 * timestamp, then payload. FromBytes reads the fields back in that same order, so the two methods
 * must change together.
 */
using BytePackage;
using System;
using System.Linq;

namespace Observatory.Setup
{
    static public class DiagnosticEventExtensions
    {
        static public byte[] Serialize(this DiagnosticEvent d, int maxBytes = -1)
        {
            byte[] payload = d.Payload;
            if(maxBytes > 0)
            {
                // Rounding down to an even count keeps whole two-byte chars: a limit of 751
                // becomes 750, so a message is never cut mid-char.
                maxBytes = 2 * (maxBytes / 2);
                if (payload.Length > maxBytes) payload = payload.Take(maxBytes).ToArray();
            }
            var pack = new BytePack();
            pack.AddString(d.InstallId);
            pack.AddInt((int)d.Type);
            pack.AddDateTime(d.TimestampUtc);
            pack.Add(payload);
            return pack.Pack();
        }

        static public DiagnosticEvent FromBytes(byte[] bytes)
        {
            var pack = BytePack.Read(bytes);
            string installId = pack.ReadString();
            var type = (DiagnosticType)pack.ReadInt();
            var time = pack.ReadDateTime();
            var payload = pack.Read();

            return new DiagnosticEvent(time, installId, type, payload);
        }
    }
}
