// Stand-in for MahApps.Metro, which is not served here: not the real thing. MetroWindow is a plain
// WPF window, reachable from XAML under the library's controls namespace.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window { }
}
