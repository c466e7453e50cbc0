using System.IO;
using System.Windows;
using System.Windows.Documents;
using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>Shows a command's help file (RTF) given by Path.</summary>
    public partial class HelpCmdDialog : MetroWindow
    {
        public string Path { get; set; } = "";

        public HelpCmdDialog()
        {
            InitializeComponent();
        }

        /// <summary>Loads the help file; a missing file leaves the text empty.</summary>
        public void Navigate()
        {
            if (!File.Exists(Path)) return;
            using var stream = File.OpenRead(Path);
            new TextRange(HelpText.Document.ContentStart, HelpText.Document.ContentEnd).Load(stream, DataFormats.Rtf);
        }
    }
}
