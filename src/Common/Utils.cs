using System;

namespace RaltaLia.GarmeTec
{
    /// <summary>
    /// Helpers shared by the controllers and the module servers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Thomas Wang's 32-bit integer hash (hash32shiftmult). A device-id word and its companion
        /// word, and a functionality key and its serial-derived value, are checked with it.
        /// </summary>
        public static uint hash32shiftmult(uint key)
        {
            uint c2 = 0x27d4eb2d;

            unchecked
            {
                key = (key ^ 61) ^ (key >> 16);
                key = key + (key << 3);
                key = key ^ (key >> 4);
                key = key * c2;
                key = key ^ (key >> 15);
            }
            return key;
        }

        /// <summary>
        /// The serial number's decimal digits, in order, followed by the key index as two more
        /// decimal digits. Other characters are skipped. Example: "A12-34" with index 5 gives
        /// 123405. Digits beyond what fits in 32 bits wrap around.
        /// </summary>
        public static uint formatSerialToUInt32(string serial, int index)
        {
            uint value = 0;

            unchecked
            {
                foreach (char c in serial)
                {
                    if (c >= '0' && c <= '9')
                    {
                        value = value * 10 + (uint)(c - '0');
                    }
                }
                value = value * 100 + (uint)index;
            }
            return value;
        }

        /// <summary>
        /// Rounds the value to an integer and splits its low 16 bits, high byte first. The receiver
        /// decodes msb * 256 + lsb. Negative values give their 16-bit two's complement.
        /// </summary>
        public static void ConvertFloatInTwoBytes(float value, ref byte msb, ref byte lsb)
        {
            int x = (int)Math.Round((double)value);

            msb = (byte)((x >> 8) & 0xFF);
            lsb = (byte)(x & 0xFF);
        }
    }
}
