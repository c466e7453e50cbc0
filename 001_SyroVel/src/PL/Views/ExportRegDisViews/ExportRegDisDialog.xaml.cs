/*
 * Code-behind for the ExportRegDisDialog window; its constructor loads the XAML-defined content.
 */
using MahApps.Metro.Controls;

namespace SyroVel.PL.Views.ExportRegDisViews;

/// <summary>
/// ExportRegDisDialog.xaml の相互作用ロジック
/// </summary>
public partial class ExportRegDisDialog : MetroWindow
{
    public ExportRegDisDialog()
    {
        InitializeComponent();
    }
}
