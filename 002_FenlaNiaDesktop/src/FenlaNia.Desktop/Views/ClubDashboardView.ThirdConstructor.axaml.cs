/*
 * Constructs the user control by loading its paired Avalonia XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace FenlaNia.Desktop.Views;

public partial class ClubDashboardView : UserControl
{
    public ClubDashboardView()
    {
        // Loads the markup, so controls declared there exist only after this call.
        InitializeComponent();
    }
}
