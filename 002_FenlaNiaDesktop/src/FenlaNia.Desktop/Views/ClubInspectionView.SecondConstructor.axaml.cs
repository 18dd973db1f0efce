/*
 * Creates the inspection view with no arguments, building its layout only from its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ClubInspectionView : UserControl
{
    public ClubInspectionView()
    {
        // Loads the control's Avalonia markup; without this call the view shows nothing.
        InitializeComponent();
    }
}
