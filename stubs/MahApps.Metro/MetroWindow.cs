// Stand-in for MahApps.Metro, which the package registry does not serve. It holds only what
// the program uses: the MetroWindow base class of its windows and the XAML namespace that the
// "mah" prefix points at. The windows look like plain WPF windows.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
