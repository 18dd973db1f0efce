/*
 * Hands the control's width to the PreMatchViewModel taken from DataContext whenever the size
 * changes, the control loads, or the DataContext changes, so the view model can adjust its layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class PreMatchView : UserControl
{
    private PreMatchViewModel? _viewModel;

    public static readonly DirectProperty<PreMatchView, PreMatchViewModel?> ViewModelProperty =
        AvaloniaProperty.RegisterDirect<PreMatchView, PreMatchViewModel?>(
            nameof(ViewModel),
            view => view.ViewModel);

    public PreMatchViewModel? ViewModel
    {
        get => _viewModel;
        private set => SetAndRaise(ViewModelProperty, ref _viewModel, value);
    }

    public PreMatchView()
    {
        InitializeComponent();

        SizeChanged += (_, e) => UpdateResponsiveLayout(e.NewSize.Width);
        Loaded += (_, _) => UpdateResponsiveLayout(Bounds.Width);
    }

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        // A DataContext of any other type sets ViewModel to null, and width updates are then
        // ignored.
        ViewModel = DataContext as PreMatchViewModel;
        UpdateResponsiveLayout(Bounds.Width);
    }

    private void UpdateResponsiveLayout(double width)
    {
        // Skips widths of zero or less, such as Bounds.Width before the first layout.
        if (width <= 0 || ViewModel is null)
        {
            return;
        }

        ViewModel.UpdateResponsiveLayout(width);
    }
}
