/*
 * Builds, in code, one clickable player row for the live match view: a button holding a
 * four-column grid with a position badge, a name with status indicators, a condition bar with
 * text, and a rating chip. Nearly every value comes from bindings against the row's own
 * DataContext, so the same tree serves any player item that exposes the bound property names.
 * Shared brushes are pulled from resources instead, and the selection command is taken from the
 * enclosing view's DataContext.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    /// <summary>
    /// Returns a fresh, unattached tree on each call, so every row gets its own controls; its
    /// bindings only resolve once the button gets a DataContext, set directly or inherited from its
    /// host.
    /// </summary>
    private static Control BuildLivePlayerRow()
    {
        // Press mode fires the command on pointer down rather than on release.
        var row = new Button
        {
            ClickMode = ClickMode.Press
        };
        row.Classes.Add("live-player-row");
        row.Bind(TemplatedControl.BackgroundProperty, new Binding("RowBackground"));
        // The row's DataContext is the player item, so the command is found by walking up to the
        // enclosing LiveMatchView and reading that view's DataContext instead.
        row.Bind(Button.CommandProperty, new Binding("DataContext.SelectPlayerCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(LiveMatchView)
            }
        });
        // A binding with no path passes the whole player item as the command parameter.
        row.Bind(Button.CommandParameterProperty, new Binding());
        // The tooltip text doubles as the accessible name, so screen readers hear the same summary
        // that hovering shows.
        row.Bind(AutomationProperties.NameProperty, new Binding("ToolTipText"));
        row.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));

        // Columns run badge, name, condition, rating; only the name column is star-sized, so it
        // absorbs spare width while the three Auto columns keep their natural size.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 7d,
            VerticalAlignment = VerticalAlignment.Center
        };
        row.Content = grid;

        var positionBadge = new Border
        {
            BorderThickness = new Thickness(1d),
            CornerRadius = new CornerRadius(5d),
            Width = 36d,
            Padding = new Thickness(0d, 2d)
        };
        Grid.SetColumn(positionBadge, 0);
        positionBadge.Bind(Border.BackgroundProperty, new Binding("PositionBackground"));
        positionBadge.Bind(Border.BorderBrushProperty, new Binding("PositionBorderBrush"));

        var positionText = new TextBlock
        {
            FontSize = 10d,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        positionText.Bind(TextBlock.TextProperty, new Binding("PositionText"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("PositionForeground"));
        positionBadge.Child = positionText;
        grid.Children.Add(positionBadge);

        var nameColumn = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1d
        };
        Grid.SetColumn(nameColumn, 1);

        // Long names wrap to at most two lines, then end in an ellipsis.
        var nameText = new TextBlock
        {
            FontSize = 12d,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 15d,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // A resource observable keeps the brush in step if the resource changes later.
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("TextPrimaryBrush"));
        nameColumn.Children.Add(nameText);

        var statusIndicators = new ContentControl();
        statusIndicators.Bind(ContentControl.ContentProperty, new Binding("StatusIndicators"));
        // Hides the indicator slot entirely when the item reports none, so it takes no vertical
        // space.
        statusIndicators.Bind(Visual.IsVisibleProperty, new Binding("StatusIndicators.HasIndicators"));
        nameColumn.Children.Add(statusIndicators);
        grid.Children.Add(nameColumn);

        var conditionColumn = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2d,
            Width = 48d
        };
        Grid.SetColumn(conditionColumn, 2);

        // The track has a fixed 44-pixel width and a fixed background; the fill inside it is
        // left-aligned, so a bound width of, say, 22 draws a bar covering the left half.
        var conditionTrack = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFF0B111E),
            CornerRadius = new CornerRadius(3d),
            Height = 6d,
            Width = 44d,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        var conditionFill = new Border
        {
            CornerRadius = new CornerRadius(3d),
            Height = 6d,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        conditionFill.Bind(Border.BackgroundProperty, new Binding("ConditionBrush"));
        conditionFill.Bind(Layoutable.WidthProperty, new Binding("ConditionBarWidth"));
        conditionTrack.Child = conditionFill;
        conditionColumn.Children.Add(conditionTrack);

        var conditionText = new TextBlock
        {
            FontSize = 10d,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        conditionText.Bind(TextBlock.TextProperty, new Binding("ConditionText"));
        conditionText.Bind(TextBlock.ForegroundProperty, conditionText.GetResourceObservable("TextMutedBrush"));
        conditionColumn.Children.Add(conditionText);
        grid.Children.Add(conditionColumn);

        var ratingChip = new Border
        {
            BorderThickness = new Thickness(1d),
            CornerRadius = new CornerRadius(6d),
            Padding = new Thickness(6d, 3d),
            MinWidth = 34d
        };
        Grid.SetColumn(ratingChip, 3);
        ratingChip.Bind(Border.BackgroundProperty, ratingChip.GetResourceObservable("BgCardBrush"));
        ratingChip.Bind(Border.BorderBrushProperty, ratingChip.GetResourceObservable("BorderSubtleBrush"));

        var ratingText = new TextBlock
        {
            FontSize = 12d,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        ratingText.Bind(TextBlock.TextProperty, new Binding("RatingText"));
        ratingText.Bind(TextBlock.ForegroundProperty, new Binding("RatingForeground"));
        ratingChip.Child = ratingText;
        grid.Children.Add(ratingChip);

        return row;
    }
}
