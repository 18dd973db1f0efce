/*
 * Builds the shell user control by loading its markup-defined layout when constructed.
 */
using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.ViewModels.Home;
using FenlaNia.Desktop.Views.Shells;

namespace FenlaNia.Desktop.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        InitializeComponent();
    }
}
