/*
 * Builds, in code rather than markup, the clickable row that shows one starting player in the live
 * match view. BuildStarterRow nests a five-column grid inside a button and binds nearly every
 * visual part to properties of the row's data context, which the binding paths expect to be a
 * LiveTacticsStarterItemViewModel. FindBrush supplies theme brushes for the few parts not driven
 * by the item. A click runs ClickDraftStarterPlayerCommand on the hosting view's ViewModel and
 * passes the row's own item as the parameter, while Tag carries the item's drag key on a control
 * that accepts drops.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.VisualTree;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.Views;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    /// <summary>
    /// Returns null when the key is missing or the resource is not an IBrush, and the property then
    /// stays unset. The brush is read once when the row is built, so a later theme change does not
    /// reach controls that were given it this way.
    /// </summary>
    private IBrush? FindBrush(string key) =>
        this.TryFindResource(key, out var value) ? value as IBrush : null;

    /// <summary>
    /// Each call returns a new, independent row. The bindings name no source, so they resolve
    /// against whatever DataContext the button inherits or is given. Until an item is present they
    /// resolve to nothing.
    /// </summary>
    private Button BuildStarterRow()
    {
        var button = new Button
        {
            Padding = new Thickness(6, 5, 6, 5)
        };
        button.Classes.Add("live-player-row");
        // Background and border come from the item, so the item's state can recolour the whole
        // row.
        button.Bind(TemplatedControl.BackgroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.RowBackgroundBrush)));
        button.Bind(TemplatedControl.BorderBrushProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.RowBorderBrush)));
        button.Bind(ToolTip.TipProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.ToolTipText)));
        button.Bind(AutomationProperties.NameProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.Name)));
        // Tag holds the item's DragPayloadKey, and the next line lets the row accept drops, so a
        // drag can be tied to a specific starter.
        button.Bind(Control.TagProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.DragPayloadKey)));
        DragDrop.SetAllowDrop(button, true);
        // The command lives on the view's ViewModel, not on the item, so this path is resolved
        // against the LiveMatchView itself. If ViewModel is null, the binding yields no command.
        button.Bind(Button.CommandProperty, new Binding("ViewModel.ClickDraftStarterPlayerCommand") { Source = this });
        // An empty Binding targets the DataContext itself, so the command receives the whole
        // starter item rather than one of its properties.
        button.Bind(Button.CommandParameterProperty, new Binding());

        // Fixed columns take 38+32+36+34 = 140 pixels, and four 6-pixel gaps add 24, so 164 pixels
        // are reserved. The star column for the name and tags gets whatever width remains.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("38,*,32,36,34"),
            ColumnSpacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        button.Content = grid;

        // Position badge
        var positionText = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        positionText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.SlotPositionCode)));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.SlotPositionTextBrush)));

        // The 36-pixel badge sits centred in the 38-pixel first column.
        var positionBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Width = 36,
            Padding = new Thickness(0, 2, 0, 2),
            VerticalAlignment = VerticalAlignment.Center,
            Child = positionText
        };
        positionBadge.Bind(Border.BackgroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.SlotPositionBadgeBrush)));
        positionBadge.Bind(Border.BorderBrushProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.SlotPositionBorderBrush)));
        Grid.SetColumn(positionBadge, 0);
        grid.Children.Add(positionBadge);

        // Name and tags
        var namePanel = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(namePanel, 1);
        grid.Children.Add(namePanel);

        // Long names wrap to at most two 14-pixel lines and are then cut with an ellipsis, so row
        // height stays bounded.
        var nameText = new TextBlock
        {
            FontSize = 11.5,
            FontWeight = FontWeight.SemiBold,
            Foreground = FindBrush("TextPrimaryBrush"),
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 14,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.Name)));
        namePanel.Children.Add(nameText);

        // A WrapPanel lets the tags flow onto a new line when the name column is narrow, instead
        // of clipping.
        var tagsPanel = new WrapPanel
        {
            Orientation = Orientation.Horizontal
        };
        namePanel.Children.Add(tagsPanel);

        var primaryTagText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold
        };
        primaryTagText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.EnteredFromBenchText)));
        primaryTagText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.EnteredBadgeTextBrush)));

        var primaryTag = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 0, 4, 0),
            Margin = new Thickness(0, 0, 4, 0),
            Child = primaryTagText
        };
        primaryTag.Bind(Border.BackgroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.EnteredBadgeBrush)));
        primaryTag.Bind(Border.BorderBrushProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.EnteredBadgeBorderBrush)));
        // A hidden tag is removed from layout, so the status tag shifts left into its place. The
        // 4-pixel right margin only applies while this tag shows.
        primaryTag.Bind(Visual.IsVisibleProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.ShowEnteredFromBenchTag)));
        tagsPanel.Children.Add(primaryTag);

        var secondaryTagText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold
        };
        secondaryTagText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.StatusBadgeText)));
        secondaryTagText.Bind(AutomationProperties.NameProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.StatusBadgeAccessibleName)));
        secondaryTagText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.StatusBadgeTextBrush)));

        var secondaryTag = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 0, 4, 0),
            Child = secondaryTagText
        };
        secondaryTag.Bind(Border.BackgroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.StatusBadgeBrush)));
        secondaryTag.Bind(Border.BorderBrushProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.StatusBadgeBorderBrush)));
        secondaryTag.Bind(Visual.IsVisibleProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.HasStatusBadge)));
        tagsPanel.Children.Add(secondaryTag);

        var statusIndicators = new ContentControl
        {
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The content is whatever object YellowCardIndicator returns. It is shown only while
        // HasYellowCard is true.
        statusIndicators.Bind(ContentControl.ContentProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.YellowCardIndicator)));
        statusIndicators.Bind(Visual.IsVisibleProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.HasYellowCard)));
        tagsPanel.Children.Add(statusIndicators);

        // Role chip
        var roleText = new TextBlock
        {
            FontSize = 9.5,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFFCBD5E1)
        };
        // This shows the player's own PrimaryPositionCode, while the first-column badge shows the
        // SlotPositionCode of the slot being filled, so the two can differ.
        roleText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.PrimaryPositionCode)));

        // The chip uses fixed colours rather than resource lookups, so it looks the same whatever
        // FindBrush would return.
        var roleChip = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFF1E293B),
            BorderBrush = new ImmutableSolidColorBrush(0xFF475569),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 0, 4, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = roleText
        };
        Grid.SetColumn(roleChip, 2);
        grid.Children.Add(roleChip);

        // Rating card
        var ratingText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        ratingText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.RatingText)));
        ratingText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.RatingBrush)));

        // The card frame uses theme brushes, and only the rating text colour follows the item.
        // MinWidth 34 keeps short ratings from shrinking the card inside its 36-pixel column.
        var ratingCard = new Border
        {
            Background = FindBrush("BgCardBrush"),
            BorderBrush = FindBrush("BorderSubtleBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(3, 2, 3, 2),
            MinWidth = 34,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = ratingText
        };
        Grid.SetColumn(ratingCard, 3);
        grid.Children.Add(ratingCard);

        // Fitness value
        var fitnessText = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // Energy text is right-aligned in the last 34-pixel column, so values of different lengths
        // line up at the row's right edge.
        fitnessText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.EnergyText)));
        fitnessText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsStarterItemViewModel.EnergyBrush)));
        Grid.SetColumn(fitnessText, 4);
        grid.Children.Add(fitnessText);

        // The caller gets the button with every binding already attached. The values appear once a
        // DataContext is set.
        return button;
    }
}
