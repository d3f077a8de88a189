/*
 * Maps an integer id to a string. The id is XORed with a fixed constant to choose one of 52 stored
 * entries. Each character of that entry is then XORed with a key built from the executing
 * assembly's public key token, and the result is cached under the entry's index. The static
 * constructor builds the key and the cache before DecodeString first runs, and later calls for the
 * same id return the cached string.
 */
using System.Reflection;

namespace StringLookup
{
    internal sealed class StringDecoder
    {
        private static readonly char[] keyChars;
        private static readonly string[] cache;

        static StringDecoder()
        {
            byte[] token = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
            int length = token.Length;
            var chars = new char[length];
            for (int i = 0; i < length; i++)
                chars[i] = (char)((token[i] & 0xFF) ^ ((token[i] & 0xFF) << 4));
            keyChars = chars;
            // The cache length must match the 52 cases in DecodeString's switch.
            cache = new string[52];
        }

        internal static string DecodeString(int id)
        {
            string value;
            // XOR with the constant is one-to-one, so each id reaches exactly one index. Only ids
            // whose result falls in 0 to 51 are valid, and any other id throws
            // IndexOutOfRangeException on the cache read below.
            int index = id ^ 1420355950;
            // A non-null slot means this index was already decoded, so the switch and XOR are
            // skipped.
            if ((value = StringLookup.StringDecoder.cache[index]) != null) return value;
            switch (index)
            {
                case 0: value = "\u0AF6എ"; break;
                case 1: value = "ഊ࣭\u0D99ژ୕"; break;
                case 2: value = "ஆIૃ"; break;
                case 3: value = "2"; break;
                case 4: value = "ڝ"; break;
                case 5: value = ""; break;
                case 6: value = "࣫"; break;
                case 7: value = ""; break;
                case 8: value = "લൖࢰ"; break;
                case 9: value = "ഔ࣯ෘڜ"; break;
                case 10: value = "ஹ\u0010ૣഖ"; break;
                case 11: value = "\t\u0AF2ട࣮"; break;
                case 12: value = ""; break;
                case 13: value = ""; break;
                case 14: value = "ࣹ"; break;
                case 15: value = "ාځ"; break;
                case 16: value = ""; break;
                case 17: value = "ഩࣴාڕଢ଼"; break;
                case 18: value = ""; break;
                case 19: value = "\u000B"; break;
                case 20: value = "ژ୕௹\u0016૯"; break;
                case 21: value = "\u0B79௹6"; break;
                case 22: value = ""; break;
                case 23: value = ""; break;
                case 24: value = ""; break;
                case 25: value = "ഘࣧ\u0D84"; break;
                case 26: value = ""; break;
                case 27: value = "\u0008"; break;
                case 28: value = "گ"; break;
                case 29: value = ""; break;
                case 30: value = ""; break;
                case 31: value = ""; break;
                case 32: value = ""; break;
                case 33: value = ""; break;
                case 34: value = "\u0BFEGફ"; break;
                case 35: value = "\\"; break;
                case 36: value = "ڗ୍\u0BBA\n"; break;
                case 37: value = "ଐ\u0BFBO"; break;
                case 38: value = ""; break;
                case 39: value = ""; break;
                case 40: value = "૱ഓ࣮"; break;
                case 41: value = "എ࣡ෘ"; break;
                case 42: value = "\u0BA1\u000F૦എࣨ"; break;
                case 43: value = ""; break;
                case 44: value = "ڊୌய\n૧ൗࣴෙډ"; break;
                case 45: value = ""; break;
                case 46: value = ""; break;
                case 47: value = "ඖ"; break;
                case 48: value = "મ"; break;
                case 49: value = "ഹ࣍"; break;
                case 50: value = "ஆ2"; break;
                case 51: value = "2ૻഊࣥ"; break;
            }
            var encoded = value;
            int length;
            var decoded = new char[length = encoded.Length];
            char[] key = StringLookup.StringDecoder.keyChars;
            int keyLength = key.Length;
            for(var i = 0; i < length; i++)
                decoded[i] = (char)(encoded[i] ^ key[(i + id) % keyLength]);
            value = new string(decoded);
            StringLookup.StringDecoder.cache[index] = value;
            return value;
        }
    }
}
