namespace SyroVel.Strings
{
    /// <summary>
    /// Texts of the alignment, profile, corridor and COGO point dialogs.
    /// </summary>
    public static partial class Static
    {
        public const string COMPLETED_SUCCESSFULLY = "The command was successfully completed";
        public const string STATION_CTRL_DATA_FILE_NAME = "StationCtrl.json";
        public const string SUB_PATH_STATION_CTRL = "StationCtrl.rtf";
        public const string PRFX_HELP_CMD = "Help - ";
        public const string ERR_SHOW_HELP = " (help)";
        public const string DLG_HELP_NOT_AVAIL_TITLE = " - help not available";
        public const string _C = " - ";
        public const string LINE = "\n";
        public const string KSpaceLine2Plof = " PLine2Plof";

        // Junction markers: the block, its layers, its attribute tags and the xdata tags.
        public const string APP_NAME_UPPER_CASE = "CIVIL3DIL";
        public const string FIELD_DIM_NAME_UPPER = "MT_JUNCTION";
        public const string BLOCK_NAME = "MT_JunctionSymb";
        public const string LAYER_NAME = "MT_ROAD_JUNCTION";
        public const string LAYER_WORK = "MT_ROAD_JUNCTION";
        public const string ARG1 = "ARG1";
        public const string ARG2 = "ARG2";
        public const string ARG3 = "ARG3";
        public const string SIMPLEX_FILE_NAME = "simplex.shx";
        public const string TYPED_VALUES = "INSERT";
    }
}

namespace SyroVel
{
    public static partial class MSG
    {
        public const string KPLine2PlofFile = "PLine2PlofSettings.data";
    }
}

namespace SyroVel.Common
{
    /// <summary>Message parts shared by the dialogs' view models.</summary>
    public static class Const
    {
        public const string _appName = SyroVel.Strings.Static.APP_NAME;
        public const string _methodErr = "\n";
        public const string _apiNotInit = " - help not available";
    }
}

namespace SyroVel
{
    public static partial class Const
    {
        /// <summary>Codes appended to logged errors.</summary>
        public static class ErrCodes
        {
            public const string ERR_B000 = " [B000]";
        }
    }
}

namespace SyroVel
{
    /// <summary>Texts of the road elevation dialogs.</summary>
    public static class IL
    {
        public static class Tools
        {
            public const string Help = "Help - ";
            public const string ErMsg = "\n";
            public const string NothingSelected = "Nothing selected.";
        }
    }

    internal static partial class Resources
    {
        internal const string RoadElevationPointsVM = "Road Elevation Points";
        internal const string msgSavePointsEdit = "RoadElevationPoints.points";
        internal const string itemCouldNotCompleted = "could not be completed";
        internal const string txtPath = "path";
        internal const string mbHelp = "Help";
    }
}

namespace SyroVel
{
    /// <summary>Help window texts of the report dialogs.</summary>
    public static class CONST_STRUCTS
    {
        public const string HELPCMD_WINDOW_TITLE = "Help - ";
        public const string ERR_HELPCMD_NOT_INIT = " - help not available";
    }
}

namespace SyroVel.PL
{
    /// <summary>Captions of the dialogs' windows.</summary>
    public static class DrawWindowService
    {
        public const string _helpCaption = "Help";
    }
}

// Namespaces the alignment and corridor files import that hold nothing of their own.
namespace SyroVel.ServProvider.Interfaces { }
namespace SyroVel.BLL.CtxMenus.MultiView { }
namespace SyroVel.PL.Core.Cmd { }
namespace SyroVel.Models { }
namespace SyroVel.BL.Core { }
namespace SyroVel.PL.Models.AnnotateSurfaceBoundariesPoints { }
namespace SyroVel.PL.Views.RoadElevation { }
