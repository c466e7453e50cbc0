/*
 * Stores a drawing block's colour string and sorts it into a numeric ColoureType every time it is
 * set. The constructors build a block from a name and path, with an optional bitmap that is
 * converted to an image source at construction.
 */
using WelroNo.Utils;
using System.Drawing;
using System.Windows.Media;

namespace WelroNo.UI.Model
{
    public partial class DwgBlock
    {
        private string color;

        public string Colour
        {
            get { return color; }
            set
            {
                color = value;
                // Palette names are tested before commas. "RAL 9010" gives 2 even if a comma
                // follows, "255,0,0" gives 1, and any other text gives 0.
                if (color.Contains("DIC") || color.Contains("PANTONE") || color.Contains("RAL")|| color.Contains("PANTONE+"))
                {
                    ColoureType = 2;
                }
                else if (color.Contains(","))
                {
                    ColoureType = 1;
                }
                else
                {
                    ColoureType = 0;
                }
            }
        }

        public DwgBlock(string name, string path, Bitmap image)
        {
            FileName = name;
            FilePath = path;
            Image = image;
            // The converted image source is stored beside the bitmap; the name-and-path
            // constructor sets neither.
            ImageB=BitmapExtensions.ToImageSource(Image);
        }

        public DwgBlock(string name, string path)
        {
            FileName = name;
            FilePath = path;
        }

        public override string ToString()
        {
            return $"{FileName}";
        }
    }


}
