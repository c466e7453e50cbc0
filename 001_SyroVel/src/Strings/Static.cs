using System.IO;

namespace SyroVel.Strings
{
    /// <summary>
    /// Shared texts of the plug-in, reached as SD.X (a global alias). Partial, so that each feature
    /// adds its own texts beside it.
    /// </summary>
    public static partial class Static
    {
        public const string APP_NAME = "Civil3DIL";
        public const string NL = "\n";
        public const string BKS = "\\";
        public const string INLINE_SEPARATOR = "\n";
        public const string EXCEPTION_BREAK_LINE = "\n";
        public const string EXCEPTION_ELLIPSES = "... ";
        public const string SEND_STRING_COMPLETION_CHARACTER = "\n";

        public const string LOG_BEGIN_OF_COMMAND = "Start of command";
        public const string LOG_END_OF_COMMAND = "End of command";
        public const string COMMON_CMD_START_MSG = "start of command: ";
        public const string COMMON_CMD_END_MSG = "End of command: ";
        public const string C3DIL_CMD_START_MSG = "LorriTo Civil3DIL, version: {0}";
        public const string C3DIL_CMD_END_MSG = "LorriTo Civil3DIL, version: {0}";
        public const string ERROR_COMMAND_EXECUTION = "Failed to operate the command: ";
        public const string ERR_DETAIL_ERR_MSG = "Error details:";

        public const string MESSAGE_VALIDATE_LIC = "licence check";
        public const string MESSAGE_LIC_INVALID = "no valid licence";

        public const string VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL = "LorriTo Civil3DIL Convex Hull";
        public const string VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION = "LorriTo Civil3DIL Convex Hull, version";
        public const string VALMENO_MS_NUMBER_OF_POINTS = "\nNumber of points: ";
        public const string LORRITO_CIVIL3DIL_CONVEX_HULL_ERROR = "\nFailed to build the convex hull.\n";
        public const string MESSAGE_LISP_CONVEX_HULL = "(ELLERIA_ConvexHull) takes 2D points";
        public const string ERROR_PARSING_XPOINT = "Failed to read a point";

        public const string LISP_UDSF_CREATENEWDRAWINGCMD_VAR = "_CreateNewDrawing";
        /// <summary>Relative to the plug-in's folder.</summary>
        public const string NEW_DRAWING_TEMPLATE = "Data/Template.dwt";

        /// <summary>The template list and its last update (ELLERIA_Templates), under AppDataC3DILDir.</summary>
        public const string TemplateFilesetupFileName = "TemplateFilesSetup.json";
    }
}

namespace SyroVel
{
    /// <summary>Message endings used by some commands.</summary>
    public static partial class MSG
    {
        public const string PTC = "\n";
        public const string SPACE_STR = " ";
    }
}

namespace SyroVel.Utils
{
    /// <summary>Folders and file names where the plug-in keeps its data.</summary>
    public static partial class AppPath
    {
        /// <summary>Settings root: the user's application data folder, sub-folder C3DIL.</summary>
        public static string AppDataC3DILDir =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "C3DIL");

        public static string AssemblyDir => PathUtils.AssemblyDirectory;

        public const string MScaleOutFileName = "MScale";
    }
}

namespace SyroVel.Commands
{
    /// <summary>Command names, used through nameof in [CommandMethod].</summary>
    public enum LorriToCommandT
    {
        ELLERIA_StructureQuantity,
        ELLERIA_SubAssemblieFillShow_off,
        ELLERIA_SubAssemblieFillShow_on,
        ELLERIA_SubAssemblieLinks_bylayer,
        ELLERIA_SubAssemblieMarkerShow_off,
    }
}

// Namespaces the files import that hold nothing of their own yet.
namespace SyroVel.Setup { }
namespace SyroVel.Services.Dialogs { }
namespace SyroVel.PL.Models.PSCMD { }
namespace SyroVel.Ext { }
namespace SyroVel.PL.BaseModels { }
namespace SyroVel.PL.Core.Interfaces.Win { }
namespace SyroVel.Utils.CADInterop { }
namespace SyroVel.Utils.MyWinForms { }
namespace SyroVel.C3DData.BL { }
namespace SyroVel.PL.Models.ImportDisReg { }
namespace SyroVel.PL.Services { }
namespace SyroVel.PL.Models.ApNum { }
