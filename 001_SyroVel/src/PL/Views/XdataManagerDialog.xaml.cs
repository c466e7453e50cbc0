/*
 * Code-behind for the XdataManagerDialog window; its constructor loads the XAML content.
 */
using MahApps.Metro.Controls;

namespace SyroVel.PL.Views;

public partial class XdataManagerDialog : MetroWindow
{
    public XdataManagerDialog()
    {
        this.InitializeComponent();
    }
}
