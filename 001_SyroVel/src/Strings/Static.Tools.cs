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
