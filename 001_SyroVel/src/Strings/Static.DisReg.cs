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
    }
}

// Namespaces the DIS/REG files import that hold nothing of their own.
namespace SyroVel.PL.Enums { }
namespace SyroVel.PL.Views.CrossSectionLabels { }
