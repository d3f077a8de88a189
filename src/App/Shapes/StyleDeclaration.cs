using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using App.Documents;

namespace App.Shapes
{
    /// <summary>
    /// A parsed VML style declaration ("position:absolute;left:10pt;width:100pt;..."), also used as
    /// a bag for the shape's other attribute values. Lengths are read in device-independent pixels.
    /// </summary>
    internal sealed class StyleDeclaration
    {
        internal enum PositionKind
        {
            Static,
            Relative,
            Absolute
        }

        /// <summary>
        /// Names are case-insensitive; a later Add replaces an earlier value and a null value reads
        /// as absent.
        /// </summary>
        internal sealed class ValueMap : Dictionary<string, string>
        {
            public ValueMap() : base(StringComparer.OrdinalIgnoreCase)
            {
            }

            public new void Add(string name, string value)
            {
                this[name] = value;
            }
        }

        private readonly ValueMap values = new ValueMap();
        private double[] numericList = new double[0];

        /// <summary>
        /// A bare value without a name (a VML boolean attribute read as a declaration) is kept
        /// under the empty name, where ReadFlag reads it.
        /// </summary>
        public StyleDeclaration(string style)
        {
            if (string.IsNullOrEmpty(style))
                return;

            foreach (string item in style.Split(';'))
            {
                int colon = item.IndexOf(':');
                string name = colon < 0 ? string.Empty : item.Substring(0, colon).Trim();
                string value = item.Substring(colon + 1).Trim();
                if (value.Length > 0)
                    values.Add(name, value);
            }
        }

        public ValueMap GetValues()
        {
            return values;
        }

        public string Flip
        {
            get
            {
                string flip = Get("flip");
                return flip == null ? null : flip.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Keeps a comma-separated list such as a shape's adj values; an empty entry takes the
        /// fallback list's entry at the same place.
        /// </summary>
        public void StoreNumericList(string values, string fallbackValues)
        {
            string[] items = (values ?? string.Empty).Split(',');
            string[] fallback = (fallbackValues ?? string.Empty).Split(',');
            List<double> list = new List<double>();
            for (int i = 0; i < Math.Max(items.Length, fallback.Length); i++)
            {
                string item = i < items.Length && items[i].Trim().Length > 0 ? items[i] : i < fallback.Length ? fallback[i] : null;
                double number;
                if (!TryParseNumber(item, out number))
                    break;
                list.Add(number);
            }
            numericList = list.ToArray();
        }

        public double[] GetNumericList()
        {
            return numericList;
        }

        public PositionKind ReadPositionKind()
        {
            switch (Get("position"))
            {
                case "relative":
                    return PositionKind.Relative;
                case "absolute":
                    return PositionKind.Absolute;
                default:
                    return PositionKind.Static;
            }
        }

        public double ReadLeft()
        {
            return ReadLength("left");
        }

        public double ReadTop()
        {
            return ReadLength("top");
        }

        public double ReadWidth()
        {
            return ReadLength("width");
        }

        public double ReadHeight()
        {
            return ReadLength("height");
        }

        public double ReadMarginLeft()
        {
            return ReadLength("margin-left");
        }

        public double ReadMarginTop()
        {
            return ReadLength("margin-top");
        }

        public double ReadStrokeWeight()
        {
            return ReadLength("strokeweight");
        }

        /// <summary>
        /// The arc size as a fraction of half the shorter side, 0.2 when absent; "f" marks units
        /// of 1/65536.
        /// </summary>
        public double ReadArcSize()
        {
            return Get("arcsize") == null ? 0.2 : ReadFixed("arcsize", "f");
        }

        /// <summary>
        /// The rotation in degrees; "fd" marks units of 1/65536 degree.
        /// </summary>
        public double ReadRotation()
        {
            return ReadFixed("rotation", "fd");
        }

        public Color? ReadFillColor()
        {
            return ReadColor("fillcolor");
        }

        public Color? ReadStrokeColor()
        {
            return ReadColor("strokecolor");
        }

        public Point? ReadCoordOrigin()
        {
            double[] pair = ReadPair("coordorigin");
            return pair == null ? (Point?)null : new Point(pair[0], pair[1]);
        }

        public Size? ReadCoordSize()
        {
            double[] pair = ReadPair("coordsize");
            return pair == null ? (Size?)null : new Size(pair[0], pair[1]);
        }

        public bool ReadFlag()
        {
            return IsTrue(Get(string.Empty));
        }

        public bool IsFilled()
        {
            return Get("filled") == null || IsTrue(Get("filled"));
        }

        public bool IsVisible()
        {
            return Get("visibility") == null || Get("visibility") == "visible";
        }

        public bool IsStroked()
        {
            return IsTrue(Get("stroked"));
        }

        private string Get(string name)
        {
            string value;
            return values.TryGetValue(name, out value) && !string.IsNullOrEmpty(value) ? value.Trim().ToLowerInvariant() : null;
        }

        private static bool IsTrue(string value)
        {
            return value == "t" || value == "true" || value == "on" || value == "1";
        }

        /// <summary>
        /// A length in pt, in, cm, mm, px or em, or a plain number (pixels or a group's own
        /// coordinate units); 0 when absent or unreadable.
        /// </summary>
        private double ReadLength(string name)
        {
            string value = Get(name) ?? string.Empty;
            string unit = value.Length > 2 ? value.Substring(value.Length - 2) : string.Empty;
            double factor;
            switch (unit)
            {
                case "pt": factor = ColorHelper.GetPointFactor(); break;
                case "in": factor = 96.0; break;
                case "cm": factor = 96.0 / 2.54; break;
                case "mm": factor = 96.0 / 25.4; break;
                case "em": factor = 12.0 * ColorHelper.GetPointFactor(); break;
                case "px": factor = 1.0; break;
                default: factor = 1.0; unit = string.Empty; break;
            }
            return ParseNumber(value.Substring(0, value.Length - unit.Length)) * factor;
        }

        private double ReadFixed(string name, string unit)
        {
            string value = Get(name) ?? string.Empty;
            return value.EndsWith(unit, StringComparison.Ordinal) ? ParseNumber(value.Substring(0, value.Length - unit.Length)) / 65536.0 : ParseNumber(value);
        }

        private static double ParseNumber(string value)
        {
            double number;
            return TryParseNumber(value, out number) ? number : 0.0;
        }

        private static bool TryParseNumber(string value, out double number)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        private double[] ReadPair(string name)
        {
            string[] items = (Get(name) ?? string.Empty).Split(',');
            double x, y;
            if (items.Length != 2 || !TryParseNumber(items[0], out x) || !TryParseNumber(items[1], out y))
                return null;
            return new[] { x, y };
        }

        /// <summary>
        /// A VML colour: "#rrggbb", "#rgb", bare hex or a colour name, with any trailing
        /// "[index]" ignored.
        /// </summary>
        private Color? ReadColor(string name)
        {
            string value = Get(name);
            if (value == null)
                return null;
            value = value.Split(' ')[0];
            uint rgb;
            if (value.StartsWith("#", StringComparison.Ordinal) || uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                return ColorHelper.ParseColor(value);
            return (Color)ColorConverter.ConvertFromString(value);
        }
    }
}
