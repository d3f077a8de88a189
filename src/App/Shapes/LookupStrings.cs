/*
 * Returns fixed strings from a table of encoded entries. Each entry is decoded by XOR with a key
 * derived from the executing assembly's public key token. The decoded result is cached by index,
 * so later calls return the stored string. The static constructor builds the key and an empty
 * cache of 53 slots, matching the table's entries 0 to 52.
 */
namespace App.Shapes
{
    /// <summary>
    /// This converts the strings
    /// </summary>
    internal sealed class LookupStrings
    {
        /// <summary>
        /// One key character per token byte; the key's length sets the cycle of the XOR in
        /// GetString.
        /// </summary>
        private static readonly char[] key;
        private static readonly string[] cache;

        static LookupStrings()
        {
            byte[] token = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
            key = new char[token.Length];

            for (int i = 0; i < token.Length; i++)
            {
                // Each byte is XORed with itself shifted left four bits: byte 0x12 gives 0x12 ^
                // 0x120 = 0x132, so key characters can exceed one byte.
                int value = token[i] & 255;
                key[i] = (char)(value ^ value << 4);
            }

            cache = new string[53];
        }

        internal static string GetString(int id)
        {
            // The id is XORed with a fixed constant to get the table index; ids whose index falls
            // outside 0 to 52 make the cache access throw.
            int index = id ^ 1420355950;

            string result = cache[index];
            if (result != null)
                return result;

            string encoded = GetEncoded(index);
            char[] chars = new char[encoded.Length];

            // Character i is XORed with key character (i + id) modulo the key length, so the id
            // shifts where the key cycle starts.
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(encoded[i] ^ key[(i + id) % key.Length]);

            result = new string(chars);
            // Stored so later calls for the same id skip decoding.
            cache[index] = result;
            return result;
        }

        /// <summary>
        /// Returns the encoded entry for an index, or null for indexes outside the table.
        /// </summary>
        private static string GetEncoded(int index)
        {
            switch (index)
            {
                case 0: return "\u0AE4കࣲෛژୌ";
                case 1: return "എࣴ";
                case 2: return "\u0B97+ભപ࣍";
                case 3: return "\u0016ભഛ";
                case 4: return "";
                case 5: return "ଈ௺V";
                case 6: return "";
                case 7: return "";
                case 8: return "";
                case 9: return "";
                case 10: return "";
                case 11: return "";
                case 12: return "";
                case 13: return "୬ட+ે";
                case 14: return "";
                case 15: return "ෞڕ\u0B51ஸ\r";
                case 16: return "ૠഝࢱ";
                case 17: return "";
                case 18: return "";
                case 19: return "\t";
                case 20: return "";
                case 21: return "ୱஎ";
                case 22: return "";
                case 23: return "";
                case 24: return "";
                case 25: return "ാ࣏\u0DF5ڡ";
                case 26: return "\u0BADV૿";
                case 27: return "";
                case 28: return "ڏ\u0B59\u0BBA";
                case 29: return "ୋண\u000B";
                case 30: return "ࣰහږଡ଼";
                case 31: return "";
                case 32: return "૯ഓࣤ";
                case 33: return "ഛ\u08E2ළ";
                case 34: return "\u0BBB\u000F૬";
                case 35: return "\u000Bૣം";
                case 36: return "ڐ\u0B5E";
                case 37: return "୕ஹ\u0002";
                case 38: return "࣡ෂژୖ\u0BE4";
                case 39: return "";
                case 40: return "";
                case 41: return "";
                case 42: return "ா\u0003૫ഝࣨෂ";
                case 43: return "";
                case 44: return "";
                case 45: return "";
                case 46: return "";
                case 47: return "";
                case 48: return "ૣഞ࣪";
                case 49: return "ള࣎";
                case 50: return "";
                case 51: return "4ૅസ";
                case 52: return "ۜ";
                default: return null;
            }
        }
    }
}
