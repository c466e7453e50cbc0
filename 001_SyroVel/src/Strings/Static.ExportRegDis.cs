namespace SyroVel.Strings
{
    /// <summary>Texts and keys of the Reg/Dis export.</summary>
    public static partial class Static
    {
        public const string NEW_LINE = "\n";
        public const string SPACE = " ";
        public const string SPLIT = ": ";
        public const string ERR_SPLIT = ": ";

        public const string HELP_CMD_RTF_DEFAULT_FILE = "HelpCmd.rtf";
        public const string DIALOG_TITLE_PREFIX = "Help - ";
        public const string HELP_CMD_MSG_ERROR_HEADER = "- Help error!";

        // Element types to export, the keys of the wizard's options.
        public const string BLOCKREF = "BlockReference";
        public const string POINT3D = "DBPoint";
        public const string COGOPOINT = "CogoPoint";
        public const string POLYLINE3D = "Polyline3d";
        public const string POLYLINE2D = "Polyline2d";
        public const string POLYLINE = "Polyline";
        public const string FEATURELINE = "FeatureLine";
        /// <summary>Lines go to every output.</summary>
        public const string ALL_EXPORTTYPE = "All";
    }
}
