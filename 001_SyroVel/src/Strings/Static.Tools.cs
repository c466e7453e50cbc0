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
