/*
 * Builds in code the controls for a lineup row and an empty fixed-size comparison canvas for the
 * pre-match view. BuildLineupRow puts a bordered four-column grid inside a rounded border; its
 * texts and badge brushes come from bindings, so the row shows the data of whatever object becomes
 * its DataContext. Theme brushes are looked up from resources once, when the row is built.
 * BuildComparisonCanvas returns a canvas with no children for callers to fill.
 */
namespace FenlaNia.Desktop.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

public partial class PreMatchView : UserControl
{
    // Lineup row: position badge, name with tag, secondary info and rating badge.
    Control BuildLineupRow()
    {
        // Each resource lookup runs once here; a missing key or a resource that is not a brush
        // leaves the property null, so that part is not painted.
        var root = new Border
        {
            Background      = this.FindResource("BgSurfaceBrush") as IBrush,
            BorderBrush     = this.FindResource("BorderSubtleBrush") as IBrush,
            BorderThickness = new Thickness(1),
            CornerRadius    = new CornerRadius(6),
            Padding         = new Thickness(7, 2.5, 7, 2.5)
        };

        // Column 0 is fixed at 38, the name takes what is left, and info and rating size to their
        // content; in a 300-wide row, minus 14 padding and 2 border, with 40 of info, 30 of rating
        // and three 6-wide gaps, the name gets 284 - 38 - 18 - 40 - 30 = 158.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("38,*,Auto,Auto"),
            ColumnSpacing     = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        root.Child = grid;

        // Position badge
        var positionBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius    = new CornerRadius(4),
            Padding         = new Thickness(0, 1.5, 0, 1.5)
        };
        Grid.SetColumn(positionBadge, 0);
        // Bindings with no source resolve against the row's DataContext, and their property names
        // are checked only at runtime.
        positionBadge.Bind(Border.BackgroundProperty, new Binding("PositionBadgeBrush"));
        positionBadge.Bind(Border.BorderBrushProperty, new Binding("PositionBorderBrush"));

        var badgeText = new TextBlock
        {
            FontSize            = 9.5,
            FontWeight          = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("PositionCode"));
        badgeText.Bind(TextBlock.ForegroundProperty, new Binding("PositionTextBrush"));
        positionBadge.Child = badgeText;
        grid.Children.Add(positionBadge);

        // Name with highlighted tag
        var nameText = new TextBlock
        {
            FontSize          = 11.5,
            FontWeight        = FontWeight.SemiBold,
            Foreground        = this.FindResource("TextPrimaryBrush") as IBrush,
            TextWrapping      = TextWrapping.Wrap,
            MaxLines          = 2,
            LineHeight        = 14.5,
            TextTrimming      = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Wrapping with MaxLines caps the name at two 14.5-high lines (29 in total) before it is
        // cut with an ellipsis.
        Grid.SetColumn(nameText, 1);

        var nameRun = new Run();
        nameRun.Bind(Run.TextProperty, new Binding("Name"));
        nameText.Inlines!.Add(nameRun);
        // The space keeps the name and the suffix run from touching.
        nameText.Inlines.Add(" ");

        var tagRun = new Run
        {
            Foreground = new ImmutableSolidColorBrush(0xFFFCD34D),
            FontWeight = FontWeight.Normal
        };
        tagRun.Bind(Run.TextProperty, new Binding("NaturalPositionSuffix"));
        nameText.Inlines.Add(tagRun);
        grid.Children.Add(nameText);

        // Secondary info
        var infoText = new TextBlock
        {
            FontSize          = 10.5,
            Foreground        = this.FindResource("TextMutedBrush") as IBrush,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(infoText, 2);
        infoText.Bind(TextBlock.TextProperty, new Binding("EnergyText"));
        grid.Children.Add(infoText);

        // Rating badge
        var ratingBadge = new Border
        {
            Padding  = new Thickness(5, 1, 5, 1),
            MinWidth = 30
        };
        // The badge background and border come from the "badge" style class, not from values set
        // here.
        ratingBadge.Classes.Add("badge");
        Grid.SetColumn(ratingBadge, 3);

        var ratingText = new TextBlock
        {
            FontSize            = 10.5,
            FontWeight          = FontWeight.Bold,
            Foreground          = this.FindResource("TextPrimaryBrush") as IBrush,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        ratingText.Bind(TextBlock.TextProperty, new Binding("OverallText"));
        ratingBadge.Child = ratingText;
        grid.Children.Add(ratingBadge);

        return root;
    }

    // Fixed-size surface for the lineup comparison.
    static Canvas BuildComparisonCanvas() => new Canvas { Width = 520, Height = 560 };
}
