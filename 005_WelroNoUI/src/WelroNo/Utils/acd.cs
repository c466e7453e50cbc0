using System;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;

namespace WelroNo.Utils
{
    /// <summary>
    /// AutoCAD colour helpers for the library dialog. A colour is stored as "value:::method:::book",
    /// e.g. "1:::ByAci:::none", "12,34,56:::ByColor:::none" or "PANTONE 123 C:::ByColor:::PANTONE+ Solid Coated".
    /// </summary>
    public static class acd
    {
        /// <summary>
        /// The colour method from its name or number ("ByAci" or "195"); unknown text throws.
        /// </summary>
        public static ColorMethod ConvertStringToColorMethod(string method)
        {
            return (ColorMethod)Enum.Parse(typeof(ColorMethod), method, true);
        }

        /// <summary>
        /// Shows AutoCAD's colour dialog. Returns null when cancelled, else the text to store followed by
        /// the chosen colour's A, R, G and B.
        /// </summary>
        public static string[] ShowColorDialog(string current)
        {
            var dlg = new ColorDialog();
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return null;
            Color clr = dlg.Color;
            string value = clr.BookName != null ? clr.ColorName
                : clr.ColorMethod == ColorMethod.ByColor ? clr.Red + "," + clr.Green + "," + clr.Blue
                : clr.ColorIndex.ToString();
            string text = value + ":::" + clr.ColorMethod + ":::" + (clr.BookName ?? "none");
            System.Drawing.Color c = clr.ColorValue;
            return new[] { text, c.A.ToString(), c.R.ToString(), c.G.ToString(), c.B.ToString() };
        }
    }
}
