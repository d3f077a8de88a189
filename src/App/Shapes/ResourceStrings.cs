/*
 * Two lookup classes turn an integer id into a string. The id is XORed with a fixed constant to
 * pick a slot in that class's table. The slot's stored text is XORed character by character with a
 * key built once from the executing assembly's public key token, and the result is kept in a
 * static array so later calls skip decoding. A dispatcher extension runs a delegate on a WPF
 * Dispatcher and, when asked, catches any exception on the dispatcher thread. It then hands that
 * exception, with a message from StringTable, to ImGearException.ႰႷ on the calling thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Windows;
using ImageGear.Core;

#pragma warning disable 1591

namespace App.Shapes {
    internal sealed class ResourceStrings {
        /// <summary>
        /// Each key char comes from one token byte b as b ^ (b &lt;&lt; 4); for b = 0x12 that is
        /// 0x12 ^ 0x120 = 0x132. The key is as long as the token, so an assembly without a public
        /// key token gives an empty key, and decoding any non-empty entry then divides by zero in
        /// the modulo below.
        /// </summary>
        private static readonly char[] key = ((Func<char[]>)(() => { byte[] token; char[] chars; int length = (token = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken()).Length; chars = new char[length]; for (int i = 0; i < length; i++) { chars[i] = (char)(token[i] & 255 ^ (token[i] & 255) << 4); }  return chars; }))();
        /// <summary>
        /// One slot per switch case, 0 to 73; a slot stays null until that entry is first decoded,
        /// and after that the stored string is returned directly.
        /// </summary>
        private static readonly string[] cache = new string[74];
        internal static string GetString(int id) {
            // The id must XOR with the constant to a value in 0–73, for example 1420355951 gives
            // 1. Any other result, negative included, throws IndexOutOfRangeException at the cache
            // read before the switch is reached.
            var index = id ^ 1420355950;
            string text;
            if ((text = cache[index]) != null) {
                return text;
            }
            switch (index) {
                default: text = null; break;
                case 0: text = ""; break;
                case 1: text = "ാࣁ\u0DE2ڼ"; break;
                case 2: text = "ஂ/\u0ACFി"; break;
                case 3: text = ""; break;
                case 4: text = ""; break;
                case 5: text = ""; break;
                case 6: text = ""; break;
                case 7: text = ""; break;
                case 8: text = "\u0AF6എ"; break;
                case 9: text = "഻ࢯ෦"; break;
                case 10: text = "\u0BBB"; break;
                case 11: text = ""; break;
                case 12: text = ""; break;
                case 13: text = "ଡ଼ி\u0007૯ക࣮ි"; break;
                case 14: text = "ࢬඖ"; break;
                case 15: text = "\u0DCE"; break;
                case 16: text = "ૺഃ"; break;
                case 17: text = ""; break;
                case 18: text = "அ\u0012ૻഖࣥ"; break;
                case 19: text = "\0૭ഈ࣭\u0DD7ڍ"; break;
                case 20: text = "ڒ"; break;
                case 21: text = "ୈ\u0BBBIૣഗ"; break;
                case 22: text = "࣐\u0D99ڸ"; break;
                case 23: text = "ි"; break;
                case 24: text = "૦\u0D11ࢱ"; break;
                case 25: text = ""; break;
                case 26: text = "\u0BBA\u0012ળ"; break;
                case 27: text = "\n૫ഝࣨෂۈ"; break;
                case 28: text = "ڝ\u0B53\u0BE4"; break;
                case 29: text = "ଡ଼ஷ\u0014૩ൈ"; break;
                case 30: text = "࣬ෂۋ"; break;
                case 31: text = ""; break;
                case 32: text = "ૣങࣣීڗୌ௧"; break;
                case 33: text = ""; break;
                case 34: text = ""; break;
                case 35: text = ""; break;
                case 36: text = "ڍୀ\u0BA2W"; break;
                case 37: text = "ୌ\u0BE4"; break;
                case 38: text = "ࣔාډଢ଼"; break;
                case 39: text = ""; break;
                case 40: text = "ૌ"; break;
                case 41: text = "ഷ"; break;
                case 42: text = "க+"; break;
                case 43: text = "\""; break;
                case 44: text = "ں\u0B7C"; break;
                case 45: text = "\u0B7B"; break;
                case 46: text = "ࣘ\u0DF5"; break;
                case 47: text = "\u0DFA"; break;
                case 48: text = "\u0ADAശ"; break;
                case 49: text = "ഢ"; break;
                case 50: text = "ட"; break;
                case 51: text = "I"; break;
                case 52: text = "ۉଔ௦"; break;
                case 53: text = ""; break;
                case 54: text = ""; break;
                case 55: text = ""; break;
                case 56: text = "બ"; break;
                case 57: text = ""; break;
                case 58: text = ""; break;
                case 59: text = ""; break;
                case 60: text = ""; break;
                case 61: text = "ୈி\u001E૧ഖࣗෟڝୌா"; break;
                case 62: text = ""; break;
                case 63: text = ""; break;
                case 64: text = ""; break;
                case 65: text = ""; break;
                case 66: text = ""; break;
                case 67: text = "\u0007૦ഐ"; break;
                case 68: text = "ڴ୵"; break;
                case 69: text = "\u0B7D\u0B9B"; break;
                case 70: text = "ࣆ"; break;
                case 71: text = "ඕ"; break;
                case 72: text = "ધ"; break;
                case 73: text = ""; break;
            }
            var encoded = text;
            int length; char[] chars = new char[length = encoded.Length];
            var keyChars = key;
            int keyLength = keyChars.Length;
            // The key position is offset by the raw id rather than the index, so the same stored
            // text would decode differently under another id. With the usual 8-char key, id
            // 1420355951 uses key char 7 for i = 0 and wraps to key char 0 for i = 1.
            for (int i = 0; i < length; i++) { chars[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]); }
            // The slot is filled only after decoding, so two threads asking for the same id at
            // once may both decode, and both store the same string.
            text = new string(chars); cache[index] = text; return text;
        }
    }
    internal static class DispatcherExtensions {
        /// <summary>
        /// Runs the delegate synchronously at the given priority and returns its result. With
        /// catchExceptions false it returns whatever Dispatcher.Invoke returns for it.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "It is by design, any thrown exception is propagated to calling thread.")]
        public static object InvokeSafe(this System.Windows.Threading.Dispatcher dispatcher, bool catchExceptions, System.Windows.Threading.DispatcherPriority priority, Delegate method) {
            var holder = new DispatcherExtensions.DelegateHolder() { method = method };
            // Here the delegate goes straight to Dispatcher.Invoke, which raises its exceptions in
            // its own way.
            if (!catchExceptions) { return dispatcher.Invoke(priority, holder.method); }
            // The state object carries the delegate to the dispatcher thread and carries any
            // caught exception back to this thread.
            var state = new DispatcherExtensions.InvokeState() { Holder = holder };
            state.exception = null;
            // TryInvoke calls DynamicInvoke with no arguments, so a delegate that needs parameters
            // fails inside it, and that failure is caught and stored like any other.
            var callback = new Func<object>(state.TryInvoke);
            var result = dispatcher.Invoke(priority, callback);
            // 1420355912 ^ 1420355950 = 38, so the message is StringTable entry 38. The check runs
            // only after Invoke has returned, when the dispatcher thread has finished writing the
            // field.
            if (state.exception != null) { ImGearException.ႰႷ(ImGearErrorCodes.CustomLicenseInternalException, StringTable.GetMessage(1420355912), state.exception); }
            return result;
        }
        private sealed class DelegateHolder { public Delegate method;
        }
        /// <summary>
        /// On failure TryInvoke stores the exception through Interlocked.Exchange and returns null,
        /// so Invoke's result is null whenever an exception was captured.
        /// </summary>
        private sealed class InvokeState { public DispatcherExtensions.DelegateHolder Holder; public Exception exception; public object TryInvoke() { try { return Holder.method.DynamicInvoke(null); } catch (Exception ex) { Interlocked.Exchange(ref exception, ex); } return null; }
        }
    }
    /// <summary>
    /// Uses the same key derivation, constant and XOR scheme as ResourceStrings, but over its own
    /// 39-entry table, so each id is meant for one of the two classes.
    /// </summary>
    internal sealed class StringTable {
        private static readonly char[] key = ((Func<char[]>)(() => { byte[] token; char[] chars; int length = (token = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken()).Length; chars = new char[length]; for (int i = 0; i < length; i++) { chars[i] = (char)(token[i] & 255 ^ (token[i] & 255) << 4); }  return chars; }))();
        private static readonly string[] cache = new string[39];
        internal static string GetMessage(int id) {
            // Valid ids here XOR to 0–38; any other value, including ids meant for ResourceStrings
            // entries above 38, throws IndexOutOfRangeException at the cache read.
            var index = id ^ 1420355950;
            string text;
            if ((text = cache[index]) != null) {
                return text;
            }
            switch (index) {
                default: text = null; break;
                case 0: text = "\u0AF6എ"; break;
                case 1: text = "ഛࢯෆ"; break;
                case 2: text = ""; break;
                case 3: text = ""; break;
                case 4: text = ""; break;
                case 5: text = ""; break;
                case 6: text = ""; break;
                case 7: text = ""; break;
                case 8: text = ""; break;
                case 9: text = ""; break;
                case 10: text = "ஂ"; break;
                case 11: text = ""; break;
                case 12: text = "ڟୗ\u0BBA.૮ഓ࣮ෝ"; break;
                case 13: text = "ୌ௧"; break;
                case 14: text = ""; break;
                case 15: text = "\u0DFFگ"; break;
                case 16: text = "ભ"; break;
                case 17: text = ""; break;
                case 18: text = ""; break;
                case 19: text = ""; break;
                case 20: text = ""; break;
                case 21: text = "ଛ"; break;
                case 22: text = "࣡සڍୗ"; break;
                case 23: text = ""; break;
                case 24: text = ""; break;
                case 25: text = ""; break;
                case 26: text = ""; break;
                case 27: text = ""; break;
                case 28: text = ""; break;
                case 29: text = "\u0B5Bஹ\u0015"; break;
                case 30: text = ""; break;
                case 31: text = ""; break;
                case 32: text = ""; break;
                case 33: text = ""; break;
                case 34: text = ""; break;
                case 35: text = ""; break;
                case 36: text = "ڭ୪ஃ#"; break;
                case 37: text = "ଝ"; break;
                case 38: text = ""; break;
            }
            var encoded = text;
            int length; char[] chars = new char[length = encoded.Length];
            var keyChars = key;
            int keyLength = keyChars.Length;
            // As in ResourceStrings, the key offset uses the raw id, so entry text is tied to the
            // exact id that selects it.
            for (int i = 0; i < length; i++) { chars[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]); }
            text = new string(chars); cache[index] = text; return text;
        }
    }
}
