/*
 * Builds a small rounded chip for one lineup row: a bordered box holding a horizontal row of three
 * text blocks bound to PositionCode, Name and OverallText of a PreMatchLineupRowViewModel. The
 * bindings name no source, so their values come from whatever DataContext the chip inherits.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class PreMatchView : UserControl
{
    private Control BuildLineupRowChip()
    {
        // Theme brushes are looked up once, when the chip is built. A missing key, or a resource
        // that is not a brush, becomes null through the as cast.
        var chip = new Border
        {
            Background = this.FindResource("BgSurfaceBrush") as IBrush,
            BorderBrush = this.FindResource("BorderSubtleBrush") as IBrush,
            BorderThickness = new Thickness(1d, 1d, 1d, 1d),
            CornerRadius = new CornerRadius(6d, 6d, 6d, 6d),
            Padding = new Thickness(7d, 3.5, 7d, 3.5),
            Margin = new Thickness(0d, 0d, 5d, 5d),
        };

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5d,
            VerticalAlignment = VerticalAlignment.Center,
        };
        chip.Child = panel;

        var badge = new TextBlock
        {
            FontSize = 9.5,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The badge takes both its text and its colour from the row, so each position code can
        // carry its own brush.
        badge.Bind(
            TextBlock.TextProperty,
            new Binding(nameof(PreMatchLineupRowViewModel.PositionCode)) { Mode = BindingMode.OneWay }
        );
        badge.Bind(
            TextBlock.ForegroundProperty,
            new Binding(nameof(PreMatchLineupRowViewModel.PositionTextBrush)) { Mode = BindingMode.OneWay }
        );
        panel.Children.Add(badge);

        var name = new TextBlock
        {
            FontSize = 11d,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush,
            VerticalAlignment = VerticalAlignment.Center,
        };
        name.Bind(
            TextBlock.TextProperty,
            new Binding(nameof(PreMatchLineupRowViewModel.Name)) { Mode = BindingMode.OneWay }
        );
        panel.Children.Add(name);

        var position = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            Foreground = this.FindResource("TextMutedBrush") as IBrush,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The third block shows OverallText in the muted colour and is bound one-way like the
        // others.
        position.Bind(
            TextBlock.TextProperty,
            new Binding(nameof(PreMatchLineupRowViewModel.OverallText)) { Mode = BindingMode.OneWay }
        );
        panel.Children.Add(position);

        return chip;
    }
}
