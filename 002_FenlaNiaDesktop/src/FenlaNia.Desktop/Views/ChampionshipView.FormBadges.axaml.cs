/*
 * Builds, in code, the controls for a form display: a horizontal strip of small badges, each
 * showing a bound letter and colours, plus a plain vertical panel with wider spacing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace FenlaNia.Desktop.Views;

public partial class ChampionshipView
{
    private static StackPanel CreateFormBadgesPanel()
    {
        var panel = new StackPanel();
        // Template priority lets a local value set on the panel later still override these
        // defaults.
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        panel.SetValue(StackPanel.SpacingProperty, 3d, BindingPriority.Template);
        return panel;
    }

    private static Border CreateFormBadge()
    {
        var badge = new Border
        {
            Width = 20,
            Height = 20,
            CornerRadius = new CornerRadius(4),
        };
        // Each path resolves against the badge's data context, which therefore needs
        // BackgroundBrush, BorderBrush, Letter and ForegroundBrush members.
        badge.Bind(Border.BackgroundProperty, new Binding("BackgroundBrush"));
        badge.Bind(Border.BorderBrushProperty, new Binding("BorderBrush"));
        badge.BorderThickness = new Thickness(1);

        var text = new TextBlock();
        badge.Child = text;
        text.Bind(TextBlock.TextProperty, new Binding("Letter"));
        text.FontSize = 10;
        text.FontWeight = FontWeight.Bold;
        text.Bind(TextBlock.ForegroundProperty, new Binding("ForegroundBrush"));
        text.HorizontalAlignment = HorizontalAlignment.Center;
        text.VerticalAlignment = VerticalAlignment.Center;

        return badge;
    }

    private static StackPanel CreateSpacedPanel()
    {
        var panel = new StackPanel();
        // Orientation is left at StackPanel's default, so children stack vertically.
        panel.SetValue(StackPanel.SpacingProperty, 8d, BindingPriority.Template);
        return panel;
    }
}
