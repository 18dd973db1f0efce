using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel for the pre-match formation analysis screen.
/// </summary>
public partial class PreMatchViewModel : ObservableObject
{
    /// <summary>
    /// Gets the vertical club stripe brush shown in the pre-match header.
    /// </summary>
    [ObservableProperty]
    private IBrush? _clubStripeBrush = Brushes.Transparent;

    /// <summary>
    /// Gets the competition name shown in the banner above the
    /// pre-match formation screen.
    /// </summary>
    [ObservableProperty]
    private string _competitionName = "";
}
