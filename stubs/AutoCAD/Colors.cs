// Stand-in for Autodesk.AutoCAD.Colors: not the real API. A colour is kept as an index (ACI), an RGB
// triple or a colour-book name, and its RGB value is worked out from the index palette below.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, LayerOff = 198, LayerFrozen = 199, None = 200 }

    public sealed partial class Color
    {
        private Color(ColorMethod method, short index, byte r, byte g, byte b, string colorName = null, string bookName = null)
        {
            ColorMethod = method; ColorIndex = index; Red = r; Green = g; Blue = b; ColorName = colorName; BookName = bookName;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public string ColorName { get; }
        public string BookName { get; }
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;

        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);

        public string ColorNameForDisplay => BookName != null ? $"{BookName}${ColorName}"
            : ColorMethod == ColorMethod.ByColor ? $"{Red},{Green},{Blue}"
            : ColorMethod == ColorMethod.ByAci ? ColorIndex.ToString() : ColorMethod.ToString().Substring(2);

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            var rgb = colorMethod == ColorMethod.ByAci ? AciToRgb(colorIndex) : System.Drawing.Color.White;
            return new Color(colorMethod, colorMethod == ColorMethod.ByLayer ? (short)256 : colorMethod == ColorMethod.ByBlock ? (short)0 : colorIndex, rgb.R, rgb.G, rgb.B);
        }

        public static Color FromRgb(byte red, byte green, byte blue) => new Color(ColorMethod.ByColor, -1, red, green, blue);

        public static Color FromColor(System.Drawing.Color color) => FromRgb(color.R, color.G, color.B);

        /// <summary>A colour-book colour; no book is installed here, so it carries its names and no RGB value.</summary>
        public static Color FromNames(string colorName, string bookName) => new Color(ColorMethod.ByColor, -1, 0, 0, 0, colorName, bookName);

        public override string ToString() => ColorNameForDisplay;

        /// <summary>
        /// The 256-colour index palette: 1–9 fixed colours, 10–249 hues in steps of 15° (the index's last
        /// digit gives brightness and saturation), 250–255 greys.
        /// </summary>
        public static System.Drawing.Color AciToRgb(int index)
        {
            switch (index)
            {
                case 1: return System.Drawing.Color.FromArgb(255, 0, 0);
                case 2: return System.Drawing.Color.FromArgb(255, 255, 0);
                case 3: return System.Drawing.Color.FromArgb(0, 255, 0);
                case 4: return System.Drawing.Color.FromArgb(0, 255, 255);
                case 5: return System.Drawing.Color.FromArgb(0, 0, 255);
                case 6: return System.Drawing.Color.FromArgb(255, 0, 255);
                case 8: return System.Drawing.Color.FromArgb(128, 128, 128);
                case 9: return System.Drawing.Color.FromArgb(192, 192, 192);
            }
            if (index >= 250 && index <= 255)
            {
                int grey = 51 + (index - 250) * 41;
                return System.Drawing.Color.FromArgb(grey, grey, grey);
            }
            if (index < 10 || index > 249) return System.Drawing.Color.FromArgb(255, 255, 255);
            double hue = (index - 10) / 10 * 15.0;
            int shade = index % 10;
            double value = new[] { 1.0, 1.0, 0.8, 0.8, 0.6, 0.6, 0.5, 0.5, 0.3, 0.3 }[shade];
            double saturation = shade % 2 == 0 ? 1.0 : 0.5;
            double c = value * saturation, x = c * (1 - Math.Abs(hue / 60 % 2 - 1)), m = value - c;
            double r = 0, g = 0, b = 0;
            if (hue < 60) { r = c; g = x; } else if (hue < 120) { r = x; g = c; } else if (hue < 180) { g = c; b = x; }
            else if (hue < 240) { g = x; b = c; } else if (hue < 300) { r = x; b = c; } else { r = c; b = x; }
            return System.Drawing.Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }
    }
}
