/*
 * Builds in code the visual tree for one contract renewal row, drawn as a card. The static
 * template calls BuildRenewalRow for every item and ignores both of its arguments, so each row
 * gets its own control tree. That tree's bindings resolve against the row's data context, a
 * TransitionRenewalRowViewModel. The card holds a four-column grid: a position badge, the name and
 * detail lines, the renewal terms above a status badge, and a toggle button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class SeasonTransitionView : UserControl
{
    // Row template for a single contract renewal entry.
    private static readonly FuncDataTemplate<TransitionRenewalRowViewModel> RenewalRowTemplate =
        new((_, _) => BuildRenewalRow());

    /// <summary>
    /// Builds new controls on every call, so rows never share control instances; all row-specific
    /// values arrive later through bindings rather than through parameters.
    /// </summary>
    private static Control BuildRenewalRow()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8),
        };
        // These bind to resource lookups by key rather than fixed brushes, so the card's
        // background and border follow changes to those resources once the card can see them.
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("BgSurfaceBrush"));
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("BorderSubtleBrush"));

        // Auto sizes the badge, status and button columns to their content; the star column gets
        // whatever width remains, so a long player name narrows only the identity column.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 12,
        };
        card.Child = grid;

        var badge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 4, 8, 4),
            VerticalAlignment = VerticalAlignment.Center,
            [!Border.BackgroundProperty] = new Binding("PositionBadgeBrush"),
            [!Border.BorderBrushProperty] = new Binding("PositionBorderBrush"),
            Child = new TextBlock
            {
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                [!TextBlock.TextProperty] = new Binding("PositionCode"),
                [!TextBlock.ForegroundProperty] = new Binding("PositionTextBrush"),
            },
        };
        // Without the attached column setting, a child defaults to column 0 and would overlap the
        // badge.
        Grid.SetColumn(badge, 0);
        grid.Children.Add(badge);

        var identity = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1,
        };
        Grid.SetColumn(identity, 1);
        identity.Children.Add(new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.TextProperty] = new Binding("PlayerName"),
        });
        identity.Children.Add(new TextBlock
        {
            Classes = { "caption" },
            [!TextBlock.TextProperty] = new Binding("DetailText"),
        });
        grid.Children.Add(identity);

        // Right alignment keeps the terms text and the smaller status badge flush against the
        // button column even when their widths differ.
        var status = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2,
        };
        Grid.SetColumn(status, 2);
        status.Children.Add(new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right,
            [!TextBlock.TextProperty] = new Binding("RenewalTermsText"),
        });
        status.Children.Add(new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(6, 1, 6, 1),
            HorizontalAlignment = HorizontalAlignment.Right,
            [!Border.BackgroundProperty] = new Binding("StatusBadgeBrush"),
            [!Border.BorderBrushProperty] = new Binding("StatusBorderBrush"),
            Child = new TextBlock
            {
                FontSize = 10,
                FontWeight = FontWeight.Bold,
                [!TextBlock.TextProperty] = new Binding("StatusBadgeText"),
                [!TextBlock.ForegroundProperty] = new Binding("StatusTextBrush"),
            },
        });
        grid.Children.Add(status);

        // Both the caption and the command come from the row view model, so each button toggles
        // its own row. These string paths are resolved at runtime, so renaming a view-model
        // property breaks the binding without a compile error.
        var action = new Button
        {
            Classes = { "secondary" },
            MinWidth = 118,
            VerticalAlignment = VerticalAlignment.Center,
            [!ContentControl.ContentProperty] = new Binding("ActionButtonText"),
            [!Button.CommandProperty] = new Binding("ToggleRenewalCommand"),
        };
        Grid.SetColumn(action, 3);
        grid.Children.Add(action);

        // Returns the outer card, the root of the tree the template displays.
        return card;
    }
}
