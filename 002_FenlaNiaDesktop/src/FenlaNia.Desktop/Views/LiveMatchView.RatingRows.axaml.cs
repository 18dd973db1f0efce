/*
 * Builds, in code, the control tree for one post-match player rating row and the panel that stacks
 * those rows. A row is a bordered four-column grid. Every text and brush in it comes from a
 * binding that resolves against the row's DataContext, except the border brush, which is looked up
 * as a resource. Both methods are static and create new controls on each call, so rows share no
 * state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    /// <summary>
    /// One row of the post-match ratings list: position badge, player name with
    /// status indicators, a caption and the rating, all bound to a
    /// <c>PostMatchPlayerRatingViewModel</c>.
    /// </summary>
    private static Border BuildPlayerRatingRow()
    {
        var positionText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        positionText.Bind(TextBlock.TextProperty, new Binding("PositionCode"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("PositionTextBrush"));

        var positionBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Width = 34,
            Padding = new Thickness(0, 1),
            Child = positionText,
        };
        // Columns 0 to 3 here and below match the four entries in the grid's ColumnDefinitions.
        Grid.SetColumn(positionBadge, 0);
        positionBadge.Bind(Border.BackgroundProperty, new Binding("PositionBadgeBrush"));
        positionBadge.Bind(Border.BorderBrushProperty, new Binding("PositionBorderBrush"));

        // Wrapping together with MaxLines 2 and CharacterEllipsis lets a long name use a second
        // line and then be cut with an ellipsis, so the row grows by at most one line.
        var nameText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 14.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));

        var statusIndicators = new ContentControl();
        statusIndicators.Bind(ContentControl.ContentProperty, new Binding("BadgeIndicators"));
        // The indicator control is hidden when BadgeIndicators.HasAny is false, so a player
        // without indicators leaves no empty gap under the name.
        statusIndicators.Bind(Visual.IsVisibleProperty, new Binding("BadgeIndicators.HasAny"));

        var nameColumn = new StackPanel { Spacing = 0 };
        Grid.SetColumn(nameColumn, 1);
        nameColumn.Children.Add(nameText);
        nameColumn.Children.Add(statusIndicators);

        var captionText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(captionText, 2);
        captionText.Classes.Add("caption");
        captionText.Bind(TextBlock.TextProperty, new Binding("MinutesText"));

        var ratingText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            MinWidth = 28,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(ratingText, 3);
        ratingText.Bind(TextBlock.TextProperty, new Binding("RatingText"));
        ratingText.Bind(TextBlock.ForegroundProperty, new Binding("RatingBrush"));

        // With Auto,*,Auto,Auto, the badge, caption and rating take their natural width and the
        // name takes what is left. A long name therefore wraps instead of pushing the rating out
        // of view.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };
        grid.Children.Add(positionBadge);
        grid.Children.Add(nameColumn);
        grid.Children.Add(captionText);
        grid.Children.Add(ratingText);

        var row = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 5),
            Child = grid,
        };
        row.Bind(Border.BackgroundProperty, new Binding("RowBackgroundBrush"));
        // GetResourceObservable finds BorderSubtleBrush in the resources within the row's scope
        // and updates the border if that resource changes.
        row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("BorderSubtleBrush"));
        return row;
    }

    private static StackPanel BuildPlayerRatingsPanel()
    {
        var panel = new StackPanel();
        // The 4-pixel spacing is set at Template priority, so a local value set later overrides
        // it.
        panel.SetValue(StackPanel.SpacingProperty, 4d, BindingPriority.Template);
        return panel;
    }
}
