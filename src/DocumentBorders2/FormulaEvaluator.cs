/*
 * Turns a list of VML shape formulas into numbers. Each formula is an operation token followed by
 * up to three operands. The constructor parses every Formula child of the source into operation
 * and operand strings, and takes adjustment values from the style. EvaluateCell then computes one
 * entry by its index. Operands are resolved recursively: a reference to an earlier formula is
 * evaluated again, and other operands come from the adjustment list, the style's coordinate size,
 * stroke weight, width or height, a literal number, or a value registered through SetNamedValue
 * before evaluation.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DocumentFormat.OpenXml.Vml;
using StringLookup;
using App.Shapes;

namespace DocumentBorders2
{
    internal sealed class FormulaEvaluator
    {
        /// <summary>
        /// Adjustment values that '#n' operands index into. The array is empty when no style is
        /// given, so any '#' operand then throws.
        /// </summary>
        private double[] adjustments;
        /// <summary>
        /// Parsed formulas in source order, each an operation token paired with exactly three
        /// operand slots. A slot is null when the equation supplied fewer operands.
        /// </summary>
        private List<KeyValuePair<string, string[]>> formulas;
        private StyleDeclaration style;
        /// <summary>
        /// Values looked up by lowercased name when an operand matches nothing else. Lookup unboxes
        /// them with a double cast, so each stored value must be a boxed double.
        /// </summary>
        private Dictionary<string, object> namedValues;

        public FormulaEvaluator(Formulas source, StyleDeclaration style)
        {
            this.formulas = new List<KeyValuePair<string, string[]>>();
            this.namedValues = new Dictionary<string, object>();
            this.style = style;
            this.adjustments = style == null ? new double[0] : style.GetNumericList();
            if (source != null)
                ParseFormulas(source);
        }

        public double EvaluateCell(int index)
        {
            return Evaluate(index);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "It is difficult to switch to upper case strnigs. As we use only English ASCII subset of the characters there are no differences between lower and upper case comparison.")]
        public void SetNamedValue(string name, object value)
        {
            // Lowercasing here and in ResolveOperand makes name matching case-insensitive, so
            // "Foo" set here matches "FOO" in an equation.
            name = name.ToLowerInvariant();
            namedValues[name] = value;
        }

        private static double RequireValue(double? value)
        {
            // A null value comes from an empty operand slot, so an operation that reads a slot its
            // equation never filled fails here.
            if (!value.HasValue)
                throw new FormatException(StringDecoder.DecodeString(1420355912));
            return value.Value;
        }

        private static double RequireNonZero(double? value, double zero)
        {
            if (!value.HasValue)
                throw new FormatException(ResourceStrings.GetString(1420355927));
            // The zero argument is 0 at every call site, and the tolerance is near the smallest
            // double, so in practice only zero or a vanishingly small divisor is rejected.
            if (Math.Abs(value.Value - zero) <= 5e-323)
                throw new FormatException(ResourceStrings.GetString(1420355927));
            return value.Value;
        }

        private static double RequireNonNegative(double value)
        {
            if (value < 0)
                throw new FormatException(StringTable.GetMessage(1420355957));
            return value;
        }

        private void ParseFormulas(Formulas source)
        {
            for (int index = 0; index < source.ChildElements.Count; index++)
            {
                Formula formula = source.ChildElements[index] as Formula;
                if (formula == null)
                    continue;
                ParseFormula(formula);
            }
        }

        private void ParseFormula(Formula formula)
        {
            // An empty equation adds no entry, so indices used by EvaluateCell and '@' references
            // count only formulas that have equations.
            string equation = formula.Equation;
            if (string.IsNullOrEmpty(equation))
                return;
            IEnumerator<string> tokens = Tokenize(equation).GetEnumerator();
            string operation = string.Empty;
            string[] operands = new string[3];
            // Tokenize skips empty pieces, so this fails only for an equation made of spaces and
            // tabs alone.
            if (!tokens.MoveNext())
                throw new FormatException(StringTable.GetMessage(1420355957));
            operation = tokens.Current;
            // Tokens after the third operand are ignored. If fewer operands are present, the
            // remaining slots stay null.
            for (int index = 0; index < operands.Length; index++)
            {
                if (!tokens.MoveNext())
                    break;
                operands[index] = tokens.Current;
            }
            formulas.Add(new KeyValuePair<string, string[]>(operation, operands));
        }

        private IEnumerable<string> Tokenize(string equation)
        {
            // Consecutive separators produce empty pieces, which are dropped. For example, "a
            // b\tc" yields a, b, c.
            foreach (string token in equation.Split(new char[] { ' ', '\t' }))
            {
                if (string.IsNullOrEmpty(token))
                    continue;
                yield return token;
            }
        }

        private double Evaluate(int index)
        {
            KeyValuePair<string, string[]> formula = formulas[index];
            string operation = formula.Key;
            // All three operands are resolved before the operation is known. Referenced formulas
            // are therefore evaluated even when the operation is unknown or ignores that slot, and
            // nothing is cached, so shared references are recomputed each time.
            double? first = ResolveOperand(formula.Value[0], index);
            double? second = ResolveOperand(formula.Value[1], index);
            double? third = ResolveOperand(formula.Value[2], index);
            if (operation == null)
                return 0;
            // The operation table is built on the first call and stored in Lookups.TertiaryIndex.
            // Later calls reuse it.
            if (Lookups.TertiaryIndex == null)
            {
                Dictionary<string, int> operations = new Dictionary<string, int>(19);
                operations.Add(LookupStrings.GetString(1420355954), 0);
                operations.Add(LookupStrings.GetString(1420355955), 1);
                operations.Add(LookupStrings.GetString(1420355952), 2);
                operations.Add(LookupStrings.GetString(1420355953), 3);
                operations.Add(LookupStrings.GetString(1420355918), 4);
                operations.Add(LookupStrings.GetString(1420355919), 5);
                operations.Add(LookupStrings.GetString(1420355916), 6);
                operations.Add(LookupStrings.GetString(1420355917), 7);
                operations.Add(LookupStrings.GetString(1420355914), 8);
                operations.Add(LookupStrings.GetString(1420355915), 9);
                operations.Add(StringDecoder.DecodeString(1420355913), 10);
                operations.Add(StringTable.GetMessage(1420355954), 11);
                operations.Add(ResourceStrings.GetString(1420355924), 12);
                operations.Add(LookupStrings.GetString(1420355912), 13);
                operations.Add(StringDecoder.DecodeString(1420355910), 14);
                operations.Add(StringTable.GetMessage(1420355955), 15);
                operations.Add(ResourceStrings.GetString(1420355925), 16);
                operations.Add(LookupStrings.GetString(1420355913), 17);
                operations.Add(StringDecoder.DecodeString(1420355911), 18);
                Lookups.TertiaryIndex = operations;
            }
            int code;
            if (!Lookups.TertiaryIndex.TryGetValue(operation, out code))
                return 0;
            switch (code)
            {
                case 0:
                    return RequireValue(first);
                case 1:
                    // For example, operands 10, 5 and 3 give 10 + 5 - 3 = 12.
                    return RequireValue(first) + RequireValue(second) - RequireValue(third);
                case 2:
                case 3:
                    // Codes 2 and 3 share one rule. Operands 10, 6 and 4 give 10 * 6 / 4 = 15, and
                    // a zero third operand throws.
                    return RequireValue(first) * RequireValue(second) / RequireNonZero(third, 0);
                case 4:
                    return (RequireValue(first) + RequireValue(second)) / 2;
                case 5:
                    return Math.Abs(RequireValue(first));
                case 6:
                    return Math.Min(RequireValue(first), RequireValue(second));
                case 7:
                    return Math.Max(RequireValue(first), RequireValue(second));
                case 8:
                    // A positive first operand selects the second operand, and zero or a negative
                    // one selects the third. Only the chosen one must be present.
                    return RequireValue(first) > 0.0 ? RequireValue(second) : RequireValue(third);
                case 9:
                    // Operands 1, 2 and 2 give sqrt(1 + 4 + 4) = 3.
                    return Math.Sqrt(Math.Pow(RequireValue(first), 2.0) + Math.Pow(RequireValue(second), 2.0) + Math.Pow(RequireValue(third), 2.0));
                case 10:
                    return Math.Sqrt(RequireNonNegative(RequireValue(first)));
                case 11:
                    // Operands 3, 5 and 10 give 10 * sqrt(1 - (3/5)^2) = 10 * 0.8 = 8. If the
                    // first operand is larger in size than the second, the root's argument goes
                    // negative and throws.
                    return RequireValue(third) * Math.Sqrt(RequireNonNegative(1.0 - Math.Pow(RequireValue(first) / RequireNonZero(second, 0), 2.0)));
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                    // These codes are recognised but not evaluated, so formulas using them fail
                    // instead of returning 0.
                    throw new NotSupportedException(LookupStrings.GetString(1420355910));
            }
            return 0;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "It is difficult to switch to upper case strnigs. As we use only English ASCII subset of the characters there are no differences between lower and upper case comparison.")]
        private double? ResolveOperand(string operand, int limit)
        {
            if (string.IsNullOrEmpty(operand))
                return null;
            double number = 0;
            if (operand[0] == '@')
            {
                int formulaIndex = 0;
                // A '@n' operand refers to formula n. The limit, which is the index of the formula
                // being evaluated, allows only earlier formulas, so references cannot loop.
                if (!int.TryParse(operand.Substring(1), out formulaIndex))
                    throw new FormatException(StringDecoder.DecodeString(1420355912));
                if (formulaIndex >= limit)
                    throw new FormatException(LookupStrings.GetString(1420355911));
                return Evaluate(formulaIndex);
            }
            if (operand[0] == '#')
            {
                int adjustmentIndex = 0;
                if (!int.TryParse(operand.Substring(1), out adjustmentIndex))
                    throw new FormatException(StringDecoder.DecodeString(1420355912));
                if (adjustmentIndex >= adjustments.Length)
                    throw new FormatException(ResourceStrings.GetString(1420355927));
                return adjustments[adjustmentIndex];
            }
            if (string.Compare(operand, StringDecoder.DecodeString(1420355908), StringComparison.OrdinalIgnoreCase) == 0)
            {
                Size? size = style.ReadCoordSize();
                // When the style has no coordinate size, both this width operand and the height
                // operand below fall back to 1000.
                return size.HasValue ? size.Value.Width : 1000.0;
            }
            if (string.Compare(operand, LookupStrings.GetString(1420355908), StringComparison.OrdinalIgnoreCase) == 0)
            {
                Size? size = style.ReadCoordSize();
                return size.HasValue ? size.Value.Height : 1000.0;
            }
            if (string.Compare(operand, ResourceStrings.GetString(1420355922), StringComparison.OrdinalIgnoreCase) == 0)
            {
                double value = style.ReadStrokeWeight();
                // A stroked shape whose weight reads as zero or less is treated as weight 1.
                if (style.IsStroked() && value <= 0)
                    value = 1;
                return value;
            }
            if (string.Compare(operand, ResourceStrings.GetString(1420355923), StringComparison.OrdinalIgnoreCase) == 0)
                return style.ReadWidth();
            if (string.Compare(operand, StringTable.GetMessage(1420355952), StringComparison.OrdinalIgnoreCase) == 0)
                return style.ReadHeight();
            // Literal numbers are tried only after every keyword, so a keyword is never read as a
            // number.
            if (double.TryParse(operand, out number))
                return number;
            operand = operand.ToLowerInvariant();
            if (namedValues.ContainsKey(operand))
                return (double)namedValues[operand];
            // An operand that matches no reference, keyword, number or registered name cannot be
            // evaluated.
            throw new NotSupportedException(StringTable.GetMessage(1420355953));
        }
    }
}
