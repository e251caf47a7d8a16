// SCAFFOLD: replaced by the real window (ActivationPromptWindow.xaml and .xaml.cs).
using System.Windows;

namespace DiskSpaceCleaner.Views
{
    public class ActivationPromptWindow : Window { }
}
