namespace SyroVel
{
    /// <summary>Shared file filters, extensions and titles. Partial: each feature adds its own.</summary>
    public static partial class Constants
    {
        public const string aboutTitle = "About - ";

        public static partial class Files
        {
            public static partial class Filter
            {
                public const string RegPoint = "Reg files (*.reg)|*.reg";
            }
        }

        public static partial class Extensions
        {
            public const string Reg = ".reg";
        }
    }

    /// <summary>Command names shown in titles.</summary>
    public static partial class OutputStrings
    {
        public const string CMD_PGROUP2REG = "Group to Reg";
    }

    /// <summary>Settings file names under the application data folder.</summary>
    public static partial class Const
    {
        public const string EXPCLASPROJTOOLS_XML_PATH_TDA = "PGroup2RegSettings.data";
    }

    /// <summary>Settings file names of the dialog commands, the ones their view models use.</summary>
    public static partial class Include
    {
        public const string Surface2DisSettingsFile = "Surface2DisSettings.data";
        public const string SurfaceBouSettingsFile = "SurfaceBouSettings.data";
    }
}
