/*
 * Avalonia control that loads its markup and reads its DataContext as a typed view model.
 */
using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ClubInspectionView : UserControl
{
    public ClubInspectionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null if DataContext is unset or of another type.
    /// </summary>
    public ClubInspectionViewModel? ViewModel => DataContext as ClubInspectionViewModel;
}
