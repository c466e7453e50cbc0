/*
 * Code-behind for the OutputPage user control; its constructor loads the XAML content.
 */
using System.Windows.Controls;

namespace SyroVel.PL.Views.ExportRegDisViews;

/// <summary>
/// OutputPage.xaml の相互作用ロジック
/// </summary>
public partial class OutputPage : UserControl
{
    public OutputPage()
    {
        InitializeComponent();
    }
}
