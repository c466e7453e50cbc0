/*
 * WPF window whose ViewModel property is only its DataContext cast to LibraryViewPresenter; any
 * other DataContext reads back as null.
 */
using System.Windows;
using WelroNo.UI.ViewModel;
using Ape = Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace WelroNo.UI.View
{
  /// <summary>
  /// Interaction logic for LibraryView.xaml
  /// </summary>
  public partial class LibraryView : Window
  {
    public LibraryView()
    {
      InitializeComponent();
    }

    public LibraryViewPresenter ViewModel { get { return DataContext as LibraryViewPresenter; } set { DataContext = value; } }
    
  }
}
