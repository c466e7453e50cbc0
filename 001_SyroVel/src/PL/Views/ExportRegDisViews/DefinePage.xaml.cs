/*
 * Code-behind for the DefinePage user control; its constructor loads the XAML content.
 */
using System.Windows.Controls;

namespace SyroVel.PL.Views.ExportRegDisViews;

/// <summary>
/// DefinePage.xaml の相互作用ロジック
/// </summary>
public partial class DefinePage : UserControl
{
    public DefinePage()
    {
        InitializeComponent();
    }
}
