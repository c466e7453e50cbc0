using System.Drawing;

namespace WelroNo.Utils
{
    /// <summary>
    /// The texts and the picture the library code shows (the resource file itself is not in the source).
    /// </summary>
    public static class Resources
    {
        public static string Library_Path_is_missing => "Library path is missing.";
        public static string Library_Path_is_not_exist => "Library path does not exist.";
        public static string Library_name_is_missing => "Library name is missing.";
        public static string Layer_name_is_missing => "Layer name is missing.";

        /// <summary>Shown for a drawing whose preview can't be read: a blank picture.</summary>
        public static Bitmap error => new Bitmap(64, 64);
    }
}
