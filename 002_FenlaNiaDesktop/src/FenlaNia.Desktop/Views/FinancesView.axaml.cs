/*
 * Avalonia user control that loads its markup and exposes its typed view model.
 */
using Avalonia.Controls;

namespace FenlaNia.Desktop.Views;

public partial class FinancesView : UserControl
{
    public FinancesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Yields null when DataContext is unset or holds a different type.
    /// </summary>
    public ViewModels.FinancesViewModel? ViewModel => DataContext as ViewModels.FinancesViewModel;
}
