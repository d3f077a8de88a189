/*
 * Turns a docx simple field into WPF inlines. ConvertSimpleField first lets TryConvertInstruction
 * build the text itself for two recognised kinds of instruction: one shows the loader's document
 * size and the other shows the current date and time. The generated text is wrapped in a new Run
 * and passed to RunConverter. When the instruction is missing or of another kind, the field's own
 * child Runs and Hyperlinks are converted instead.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using App.Shapes;
using DocumentBorders;
using DocumentFormat.OpenXml.Wordprocessing;
using StringLookup;
using InlineCollection = System.Windows.Documents.InlineCollection;

namespace App.PictureConversion {
    internal static class SimpleFieldConverter {
        /// <summary>
        /// This is all-or-nothing: once the instruction is handled, the children are ignored
        /// entirely. Otherwise only Run and Hyperlink children produce output, and any other child
        /// element is skipped.
        /// </summary>
        public static void ConvertSimpleField(SimpleField field, InlineCollection inlines, ResolvedStyle style, DocxDocumentLoader loader) {
            if (TryConvertInstruction(field, inlines, style, loader)) {
                return;
            }
            foreach (var childElement in field.Elements()) {
                var childRun = childElement as Run;
                if (childRun != null) {
                    RunConverter.ConvertRun(childRun, inlines, style, loader, false);
                    continue;
                }
                var childHyperlink = childElement as Hyperlink;
                if (childHyperlink != null) {
                    HyperlinkConverter.ConvertHyperlink(childHyperlink, inlines, style, loader);
                    continue;
                }
            }
        }

        private static bool TryConvertInstruction(SimpleField field, InlineCollection inlines, ResolvedStyle style, DocxDocumentLoader loader) {
            if (field.Instruction == null || field.Instruction.Value == null) {
                return false;
            }
            // The first word is the field type and the rest is the switch text. With no space the
            // whole instruction is the type and the switch text is empty.
            string instruction = field.Instruction.Value.TrimStart();
            // Only a space ends the type. A tab right after the type word leaves it inside
            // instructionType, and then no comparison below matches.
            int spacePos = instruction.IndexOf(' ');
            string instructionType;
            if (spacePos == -1) {
                instructionType = instruction;
                instruction = string.Empty;
            } else {
                instructionType = instruction.Substring(0, spacePos).Trim();
                instruction = instruction.Substring(spacePos).Trim();
            }
            if (instructionType == StringDecoder.DecodeString(1420355964)) {
                // The size is read from the loader each time the field is converted, not taken
                // from the field's stored text.
                long value = loader.GetDocumentSize().Size;
                string format = string.Empty;
                // Without a regex match the size is written unscaled with an empty format, which
                // long.ToString treats as the general format: 1536 stays "1536".
                var match = FieldConverter.FieldResultRegex.Match(instruction);
                if (match.Success) {
                    format = match.Groups[ResourceStrings.GetString(1420355965)].Value.Trim('"');
                    string formatSwitch = match.Groups[LookupStrings.GetString(1420355946)].Value.TrimStart('\\');
                    if (formatSwitch == ResourceStrings.GetString(1420355962)) {
                        // Math.Round with a digit count rounds halves to even: 1536 / 1024 = 1.5
                        // gives 2, and 2560 / 1024 = 2.5 also gives 2. The other switch divides by
                        // 1024 twice.
                        value = (long)Math.Round(value / 1024.0, 0);
                    } else if (formatSwitch == StringDecoder.DecodeString(1420355965)) {
                        value = (long)Math.Round(value / (1024.0 * 1024.0), 0);
                    }
                }
                var sizeRun = new Run();
                sizeRun.AppendChild(new Text(value.ToString(format, CultureInfo.InvariantCulture)));
                RunConverter.ConvertRun(sizeRun, inlines, style, loader, false);
                return true;
            }
            if (instructionType == ResourceStrings.GetString(1420355951) || instructionType == LookupStrings.GetString(1420355939)) {
                // The whole switch text serves as the format when the regex does not match.
                string dateFormat = instruction;
                var match = FieldConverter.FieldCodeRegex.Match(dateFormat);
                if (match.Success) {
                    dateFormat = match.Groups[StringDecoder.DecodeString(1420355947)].Value.Trim('"');
                    // The replacements run in sequence, each on the result of the one before, so
                    // reordering them can change which tokens end up rewritten.
                    dateFormat = dateFormat.Replace(StringDecoder.DecodeString(1420355962), StringTable.GetMessage(1420355950));
                    dateFormat = dateFormat.Replace(LookupStrings.GetString(1420355948), StringDecoder.DecodeString(1420355950));
                    dateFormat = dateFormat.Replace(ResourceStrings.GetString(1420355963), LookupStrings.GetString(1420355951));
                    dateFormat = dateFormat.Replace(StringTable.GetMessage(1420355951), ResourceStrings.GetString(1420355942));
                    dateFormat = dateFormat.Replace(StringDecoder.DecodeString(1420355963), StringTable.GetMessage(1420355950));
                    dateFormat = dateFormat.Replace(LookupStrings.GetString(1420355949), StringDecoder.DecodeString(1420355950));
                    dateFormat = dateFormat.Replace(ResourceStrings.GetString(1420355960), LookupStrings.GetString(1420355951));
                }
                // An empty format picks a default that depends on instructionType.
                if (string.IsNullOrEmpty(dateFormat)) {
                    if (instructionType == StringTable.GetMessage(1420355943)) {
                        dateFormat = StringTable.GetMessage(1420355940);
                    } else {
                        dateFormat = ResourceStrings.GetString(1420355961);
                    }
                }
                var dateRun = new Run();
                // DateTime.Now gives the local time at conversion, so converting the same document
                // twice can give different text. A format that DateTime rejects throws
                // FormatException, which is not caught here.
                dateRun.AppendChild(new Text(DateTime.Now.ToString(dateFormat, CultureInfo.InvariantCulture)));
                RunConverter.ConvertRun(dateRun, inlines, style, loader, false);
                return true;
            }
            // Any other type leaves rendering to the child elements in ConvertSimpleField.
            return false;
        }
    }
}
