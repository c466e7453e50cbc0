/*
 * Holds one color in several forms at once: four channel strings A, R, G, B, a WPF Color, a WPF
 * SolidColorBrush and an AutoCAD Color. Each SetColor overload takes one of these forms, derives
 * the others from it and assigns every property through its setter, so each changed form raises
 * its own notification. Only the channel strings are left open to XML serialization, since the
 * three object forms are marked XmlIgnore; the parameterless SetColor rebuilds them from those
 * strings. The AutoCAD form is built from R, G and B only, so it carries no alpha.
 */
using Autodesk.AutoCAD.Colors;
using Color = Autodesk.AutoCAD.Colors.Color;
using SyroVel.Core.MVVM;
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyroVel.PL.Models
{
    [Serializable]
    public class ColorM : BaseM
    {
        private string _A;

        public string A
        {
            get { return _A; }
            set
            {
                if (_A != value)
                {
                    _A = value;
                    Notify("A");
                }
            }
        }

        private string _R;

        public string R
        {
            get { return _R; }
            set
            {
                if (_R != value)
                {
                    _R = value;
                    Notify("R");
                }
            }
        }
        private string _G;

        public string G
        {
            get { return _G; }
            set
            {
                if (_G != value)
                {
                    _G = value;
                    Notify("G");
                }
            }
        }
        private string _B;

        public string B
        {
            get { return _B; }
            set
            {
                if (_B != value)
                {
                    _B = value;
                    Notify("B");
                }
            }
        }

        private System.Windows.Media.SolidColorBrush _ColorWpf;

        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Media.SolidColorBrush ColorWpf
        {
            get { return _ColorWpf; }
            set
            {
                if (_ColorWpf != value)
                {
                    _ColorWpf = value;
                    Notify("ColorWpf");
                }
            }
        }

        private System.Windows.Media.Color _ColorSys;

        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Media.Color ColorSys
        {
            get
            {
                return _ColorSys;
            }
            set
            {
                if (_ColorSys != value)
                {
                    _ColorSys = value;
                    Notify("ColorSys");
                }
            }
        }



        private Color _ColorDwg;

        [System.Xml.Serialization.XmlIgnore]
        public Color ColorDwg
        {
            get { return _ColorDwg; }
            set
            {
                if ((_ColorDwg != value))
                {
                    _ColorDwg = value;
                    Notify("ColorDwg");
                }
            }
        }

        /// <summary>
        /// Calls the empty CommandsInitialization and sets no color, so every form stays at its
        /// default until a SetColor call.
        /// </summary>
        public ColorM()
        {
            CommandsInitialization();
        }

        /// <summary>
        /// Runs the parameterless constructor first, then parses the four strings; a non-numeric
        /// string throws from SetColor.
        /// </summary>
        public ColorM(string a, string r, string g, string b) : this()
        {
            SetColor(a, r, g, b);
        }

        public ColorM(System.Drawing.Color color) : this()
        {
            SetColor(color);
        }



        private void CommandsInitialization()
        {

        }

        /// <summary>
        /// Starts from the AutoCAD color and reads its ColorValue, so the alpha in A comes from
        /// that drawing color rather than from any existing value.
        /// </summary>
        public void SetColor(Color color)
        {
            ColorDwg = color;
            System.Drawing.Color colDr = ColorDwg.ColorValue;
            ColorSys = Convert(colDr);
            ColorWpf = Convert(ColorSys);

            A = ColorSys.A.ToString();
            R = ColorSys.R.ToString();
            G = ColorSys.G.ToString();
            B = ColorSys.B.ToString();
        }

        /// <summary>
        /// Writes the channel strings before the object forms. ColorDwg again takes only R, G and B
        /// from the converted color.
        /// </summary>
        public void SetColor(System.Drawing.Color color)
        {
            System.Windows.Media.Color colSys = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            A = color.A.ToString();
            R = color.R.ToString();
            G = color.G.ToString();
            B = color.B.ToString();

            ColorSys = colSys;
            ColorDwg = Color.FromRgb(colSys.R, colSys.G, colSys.B);
            ColorWpf = Convert(colSys);
        }

        /// <summary>
        /// If any channel string is null or empty, all four are reset to "255", which is opaque
        /// white. For example, A="128" with R="" becomes "255" in every channel, so the partly
        /// entered values are dropped.
        /// </summary>
        public void SetColor()
        {
            if (IsEmptyColor())
            {
                A = R = G = B = "255";
            }
            SetColor(A, R, G, B);
        }

        public bool IsEmptyColor()
        {
            if (string.IsNullOrEmpty(A)
                || string.IsNullOrEmpty(R)
                || string.IsNullOrEmpty(G)
                || string.IsNullOrEmpty(B))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Int32.Parse throws on text that is not an integer. On little-endian systems
        /// GetBytes(...)[0] keeps only the low byte, so "300" (0x12C) becomes 44 in ColorSys, while
        /// the string property keeps "300".
        /// </summary>
        public void SetColor(string a, string r, string g, string b)
        {
            System.Windows.Media.Color col = new System.Windows.Media.Color();
            col.A = BitConverter.GetBytes(Int32.Parse(a))[0];
            col.R = BitConverter.GetBytes(Int32.Parse(r))[0];
            col.G = BitConverter.GetBytes(Int32.Parse(g))[0];
            col.B = BitConverter.GetBytes(Int32.Parse(b))[0];
            A = a;
            R = r;
            G = g;
            B = b;

            ColorSys = col;
            ColorDwg = Color.FromRgb(col.R, col.G, col.B);
            ColorWpf = Convert(col);
        }

        /// <summary>
        /// Wraps the color in a new brush on each call, so every SetColor assigns a different brush
        /// instance to ColorWpf.
        /// </summary>
        public SolidColorBrush Convert(System.Windows.Media.Color color)
        {
            return new SolidColorBrush() { Color = color };
        }

        /// <summary>
        /// Copies all four channels, alpha included, from a System.Drawing color into a WPF color.
        /// </summary>
        public System.Windows.Media.Color Convert(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
