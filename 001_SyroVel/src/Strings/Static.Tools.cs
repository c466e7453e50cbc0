namespace SyroVel.Strings
{
    /// <summary>Texts of the Civil 3D commands that open no dialog.</summary>
    public static partial class Static
    {
        public const string KSpaceProfileViewAreas = " Profile View Areas";
        public const string KSpaceRailSlopUpdates = " Rail Slope Updates";
    }
}

namespace SyroVel
{
    public static partial class MSG
    {
        public const string EmProcessFail = "Failed to operate the command: ";
    }

    /// <summary>Command captions of the message boxes.</summary>
    public static partial class OutputStrings
    {
        public const string CMD_PIPESELEVATION = "Pipes Elevation";
    }

    /// <summary>File names of the commands' settings, under AppPath.AppDataC3DILDir.</summary>
    public static partial class Include
    {
        public const string MarkerShowOnCMDSettingsFile = "SubAssemblieMarkerShowOnSettings.data";
    }
}

namespace SyroVel
{
    /// <summary>Sheet and column names of the alignment properties workbook (HTM).</summary>
    internal static partial class Resources
    {
        internal const string ExcelWorkTableHor = "Horizontal";
        internal const string ExcelWorkTableVertical = "Vertical";
        internal const string HtmColumnElementName = "Element";
        internal const string HtmColumnTypeOfElementName = "Type";
        internal const string HtmColumnSpecificationName = "Specification";
        internal const string HtmColumnLength = "Length";
        internal const string HtmColumnChainageName = "Chainage";
        internal const string HtmColumnXName = "X";
        internal const string HtmColumnYName = "Y";
        internal const string HtmColumnZName = "Z";
        internal const string HtmColumnTypeOfPointName = "Type of point";
        /// <summary>Arc: centre X, centre Y, radius.</summary>
        internal const string ArcData = "X={0} Y={1} R={2}";
        /// <summary>Line: direction in degrees.</summary>
        internal const string LineData = "Az={0}";
        /// <summary>Spiral: parameter A.</summary>
        internal const string SpiralData = "A={0}";
    }
}

// Namespaces the files import that hold nothing of their own yet.
namespace SyroVel.Services.DataProviders { }

namespace SyroVel
{
    /// <summary>Values shared by the cross-section annotations.</summary>
    public static class AppConstants
    {
        /// <summary>XData application name that tags each annotation with its section view's handle.</summary>
        public const string XDATA_C3D_HANDLE = "CrossSectionAnnotation";
        public const string MESSAGE_BREAK = "\n";
    }
}

namespace SyroVel.Strings
{
    /// <summary>Texts of the tool palette commands.</summary>
    public static partial class Static
    {
        public const string TP_DATA_FILE_NAME = "ShowTPSettings.data";
        public const string PKT_METAS_URL = "sub_assembly_metas.json";
        /// <summary>The PKT files' server; the environment variable SYROVEL_PKT_SERVER overrides it.</summary>
        public const string PKT_SERVER_DEFAULT = "http://127.0.0.1:5081/";
        public const string TP_CATEGORY_NAME = "Civil3DIL";
        public const string TP_PALETTE_NAME = "Civil3DIL Subassemblies";
        public const string ATC_FILE_NAME = "Civil3DIL.atc";
        public const string ERR_GENERAL = "Failed to operate the command.";
        public const string ERR_RESTARTING_CIV = "\nFailed to operate the command, restart Civil 3D and try again.\n";
    }
}

namespace SyroVel
{
    /// <summary>Names of the tool palette files and of the nodes of a sub-assembly package's XML.</summary>
    public static partial class Constants
    {
        /// <summary>Folder under AppPath.AppDataC3DILDir that holds the PKT files.</summary>
        public const string IL_TOOLS = "App_Data";
        public const string AUTOCAD_SUBASSEMBLY_FILE_EXTENSIONS = ".pkt";
        public const string SUB_ASSEMBLY = "subassembly";

        public static class Nodes
        {
            public const string TOOL_NODE = "tool";
            public const string IMAGE_NODE = "images";
            public const string DESCRIPTION = "description";
        }

        public static class Messages
        {
            public const string NO_SUBASSEMBLIES = "No sub-assembly packages found.";
            public const string NO_CORRIDOR_PROPERTY_FILE = "No properties file in the package folder: ";
        }
    }

    /// <summary>Settings file names of the commands.</summary>
    public static partial class ResToolTips
    {
        public const string FN_ADD_PKT_SETTINGS = "AddPktSettings.data";
    }

    /// <summary>File dialog filters.</summary>
    public static partial class Consts
    {
        public const string FILTER_DWG_LSP_MNU_VLX_DVB = "Add-on files (*.dwg;*.lsp;*.mnu;*.vlx;*.dvb;*.dll)|*.dwg;*.lsp;*.mnu;*.vlx;*.dvb;*.dll";
    }
}

namespace SyroVel.Utils
{
    public static partial class AppPath
    {
        /// <summary>The plug-in's tool palettes, beside the assembly.</summary>
        public static string ToolPaletteDir => Path.Combine(AssemblyDir, "ToolPalettes");
        /// <summary>Where the PKT files are downloaded: the folder ShowTPBL and the freshness check read.</summary>
        public static string SubAssemblyDir => Path.Combine(AppDataC3DILDir, Constants.IL_TOOLS);
    }
}

// Namespaces the files import that hold nothing of their own yet.
namespace SyroVel.C3DData.Commands.ShowTP { }
namespace SyroVel.PL.Views.Pkt { }
