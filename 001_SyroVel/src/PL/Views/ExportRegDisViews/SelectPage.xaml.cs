/*
 * Code-behind for the SelectPage user control; its constructor loads the XAML content.
 */
using System.Windows.Controls;

namespace SyroVel.PL.Views.ExportRegDisViews;

/// <summary>
/// SelectPage.xaml の相互作用ロジック
/// </summary>
public partial class SelectPage : UserControl
{
    public SelectPage()
    {
        InitializeComponent();
    }
}
