using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Persistence;
using ClubViewModel = FenlaNia.Desktop.ViewModels.Club.ClubViewModel;

namespace FenlaNia.Desktop;

/// <summary>
/// Visualização das mudanças da temporada.
/// </summary>
public partial class SeasonTransitionWindow : Window
{
    /// <summary>
    /// Inicializa a janela e os componentes da interface.
    /// </summary>
    public SeasonTransitionWindow()
    {
        // Loads the window's XAML layout. Named controls cannot be used before this call.
        InitializeComponent();
    }
}
