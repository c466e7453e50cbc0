using System.Globalization;
using System.IO;

namespace SyroVel.Strings
{
    /// <summary>Texts of the surface, volume, viewport, profile and section annotation commands.</summary>
    public static partial class Static
    {
        /// <summary>The block that labels a surface point (number, both elevations, difference).</summary>
        public const string ANNOT_NAME = "SurfacePointsAnnotation";
        /// <summary>The text style of the surface point labels, when the drawing has it.</summary>
        public const string TEXT_STYLE_NAME = "Civil3DIL";
        public const string NamePointsVSSurfaceCompare = "Points vs Surface Compare";
        /// <summary>Title ending of the points against surface command.</summary>
        public const string KSpacePointVsSurface = " - " + NamePointsVSSurfaceCompare;
        /// <summary>Title ending of the viewport grid command.</summary>
        public const string VIEWPORTGRID_SETTING = " - View Grid Annotation";
        public const string HELPCMD_points_vs_surface_compare = "PointsVSSurfaceCompare.rtf";
        public const string All_Help_Title = "Help -";
        public const string Info_HelpFileNotFound = " - help file not found";
        public const string Err_openPoint = "Failed to read a point:";
        public const string Err_PointsVSSurface_FeelGrid = "Failed to fill the points grid";
        public const string P7 = "\nTable insertion point: ";
        /// <summary>Between the header names of an exported CSV file.</summary>
        public const string SeparatorCSV = ",";
        /// <summary>Numbers in an exported CSV file.</summary>
        public static readonly CultureInfo CSV_Locale = CultureInfo.InvariantCulture;
    }
}

namespace SyroVel
{
    /// <summary>Settings file names of the commands.</summary>
    public static partial class Include
    {
        public const string SurfacePointsAnnotationSettingsFile = "SurfacePointsAnnotationSettings.data";
    }
}

namespace SyroVel.Utils
{
    public static partial class AppPath
    {
        /// <summary>Settings folder of the surface points annotation: the user's application data folder, sub-folder GARVERA.</summary>
        public static string AppDataGARVERADir =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARVERA");
    }

    /// <summary>Log message pieces.</summary>
    public static partial class Log
    {
        /// <summary>Ends an error line written to the log service.</summary>
        public const string LogSrvErrSuffix = "\n";
    }
}

// Namespaces the annotation files import that hold nothing of their own.
namespace SyroVel.Utils2 { }
namespace SyroVel.BL.Services.C3D { }
namespace SyroVel.Core.Catalogs.Texts { }
namespace SyroVel.PL.Commands.Objects2Sections { }
namespace SyroVel.Core.Factories { }
