/*
 * Loads the control's markup and exposes its data context as the dashboard view model, or null if
 * it is another type.
 */
using Avalonia.Controls;

namespace FenlaNia.Desktop.Views;

public partial class ClubDashboardView : UserControl
{
    public ClubDashboardView() => InitializeComponent();

    public ViewModels.ClubDashboardViewModel? ViewModel => DataContext as ViewModels.ClubDashboardViewModel;
}
