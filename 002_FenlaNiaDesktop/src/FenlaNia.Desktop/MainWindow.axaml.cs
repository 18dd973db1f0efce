/*
 * Main application window; InitializeComponent builds the controls declared in its markup.
 */
using Avalonia.Controls;

namespace FenlaNia.Desktop;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
