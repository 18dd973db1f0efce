using Avalonia.Controls;
using Avalonia.Controls.Templates;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class MainMenuView : UserControl
{
    public static readonly FuncTemplate<Panel?> StackPanelTemplate =
        new(() => new StackPanel { Spacing = 10 });

    public MainMenuView()
    {
#if !AVALONIA_RUNTIME_XAML
        InitializeComponent();
#endif
    }
}
