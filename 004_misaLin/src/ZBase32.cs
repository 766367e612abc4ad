/*
 * Encodes bytes by reading them as a bit stream in 5-bit groups, each mapped to one character of
 * ALPHABET, with no padding characters.
 */
namespace misaLin
{
    internal class ZBase32
    {
        private const byte SHIFT = 5;
        private const byte MASK = 31;
        private const string ALPHABET = "ybndrfg8ejkmcpqxot1uwisza345h769";

        internal static string Encode(byte[] data)
        {
            if (data.Length == 0) return string.Empty;

            var builder = new System.Text.StringBuilder(data.Length / 5 * 8 + 1);
            ushort buffer = data[0];
            var next = 1;
            var bitsLeft = 8;

            while (bitsLeft > 0 || next < data.Length)
            {
                // Refills when fewer than 5 bits remain; at the end the last group is zero-filled
                // on the right, so one byte (8 bits) gives a full group plus 3 bits padded to 5,
                // which makes two characters.
                if (bitsLeft < 5)
                {
                    if (next < data.Length)
                    {
                        buffer <<= 8;
                        buffer |= (ushort)(data[next++] & 0xFF);
                        bitsLeft += 8;
                    }
                    else
                    {
                        var pad = 5 - bitsLeft;
                        buffer <<= pad;
                        bitsLeft += pad;
                    }
                }
                var index = MASK & (buffer >> (bitsLeft - SHIFT));
                bitsLeft -= SHIFT;
                builder.Append(ALPHABET[index]);
            }
            return builder.ToString();
        }
    }
}
