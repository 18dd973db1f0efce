/*
 * Avalonia control code-behind that, when a currency input loses focus, has its view model
 * normalize currency inputs.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class MarketView : UserControl
{
    public MarketView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when DataContext is unset or holds another type, so the handler then does nothing.
    /// </summary>
    public MarketViewModel? ViewModel => DataContext as MarketViewModel;

    private void OnCurrencyInputLostFocus(object? sender, RoutedEventArgs e)
    {
        ViewModel?.NormalizeCurrencyInputs();
    }
}
