namespace SyroVel.Strings
{
    /// <summary>Texts of the DIS/REG import commands.</summary>
    public static partial class Static
    {
        public const string COMMAND_START = "Start of command: ";
        public const string COMMAND_END = "End of command: ";
        public const string LINE_SEP = " ";
        public const string LineSep = "\n";
        public const string COLON = ": ";
        public const string KSpacePointsByAOE = " Points By AOE";
    }
}

namespace SyroVel
{
    public static partial class MSG
    {
        public const string DPROCESS_FIELD = "Process failed: ";
        /// <summary>Settings of the PL commands: AppPath.AppDataC3DILDir\Data\Settings.</summary>
        public const string KDataFiles = "Data";
        public const string KPLCommandsSettingsDir = "Settings";
        public const string KPointsByAOEFile = "PointsByAOESettings.data";
    }
}

namespace SyroVel
{
    /// <summary>Shared file filters and extensions. Partial: each feature adds its own.</summary>
    public static partial class Constants
    {
        /// <summary>The survey files: REG points, DIS lines, and the TXT / FLT files made from them.</summary>
        public static class AFilterSpatialInfo
        {
            public const string Reg = "REG files (*.reg)|*.reg";
            public const string Dis = "DIS files (*.dis)|*.dis";
            public const string RegExt = ".reg";
            public const string DisExt = ".dis";
            public const string Txt = ".txt";
            public const string TxtSel = "TXT files (*.txt)|*.txt";
            public const string Flt = ".flt";
            public const string FltSel = "FLT files (*.flt)|*.flt";
        }
    }
}

namespace SyroVel.Utils
{
    public static partial class AppPath
    {
        /// <summary>The make DIS command's caption after the app name, and its folder under AppDataC3DILDir.</summary>
        public const string MakeDis07Name = " Make DIS";
    }
}

// Namespaces the DIS/REG files import that hold nothing of their own.
namespace SyroVel.PL.Codes { }
namespace SyroVel.PL.Models.ExportSurface { }
namespace SyroVel.PL.Enums { }
namespace SyroVel.PL.Views.CrossSectionLabels { }
