/*
 * Holds a dialog's window settings in two shapes: Settings, read-only and filled through its
 * constructor, for writing, and AppSettings, with setters, for reading back. Paths gives two
 * settings file locations under AppPath.AppDataC3DILDir.
 */
using SyroVel.Utils;

namespace SyroVel.Core.Results
{
    /// <summary>A dialog's window settings as written by IDataIOService.ExportJson.</summary>
    public class Settings
    {
        /// <summary>
        /// All values are stored as given, and ToolTips may be null.
        /// </summary>
        public Settings(string title, Version version, double windowHeight, double windowWidth, Dictionary<string, string>? toolTips, double minHeight, double minWidth)
        {
            Title = title;
            Version = version;
            Height = windowHeight;
            Width = windowWidth;
            ToolTips = toolTips;
            MinHeight = minHeight;
            MinWidth = minWidth;
        }

        public string Title { get; }
        public Version Version { get; }
        public double Height { get; }
        public double Width { get; }
        /// <summary>
        /// ToolTips has no counterpart in AppSettings, so it is not read back.
        /// </summary>
        public Dictionary<string, string>? ToolTips { get; }
        public double MinHeight { get; }
        public double MinWidth { get; }
    }

    /// <summary>A dialog's window settings as read back by IDataIOService.ReadSettingsFile.</summary>
    public class AppSettings
    {
        public string Title { get; set; } = "";
        /// <summary>
        /// A missing version reads as 0.0, the value of new Version().
        /// </summary>
        public Version Version { get; set; } = new();
        public double Height { get; set; }
        public double Width { get; set; }
        public double MinHeight { get; set; }
        public double MinWidth { get; set; }
    }

    /// <summary>Settings files of the dialogs that keep their window settings.</summary>
    public static class Paths
    {
        /// <summary>
        /// Each path is built anew on every access from the app data folder.
        /// </summary>
        public static string DisAndRegToDrawingCmdSettingsFilePath => Path.Combine(AppPath.AppDataC3DILDir, "DisAndRegToDrawingCmdSettings.json");
        public static string ExportDisAndRegCmdSettingsFilePath => Path.Combine(AppPath.AppDataC3DILDir, "ExportDisAndRegCmdSettings.json");
    }
}
