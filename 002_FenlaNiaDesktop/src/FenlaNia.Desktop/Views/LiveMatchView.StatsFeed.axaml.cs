/*
 * Builds in code the controls that show per-statistic comparison rows and a feed of match events
 * in the live match view. Static templates hold the items panels and data templates. Each data
 * template calls a builder that creates a fresh control tree, and its text and brushes come from
 * bindings on the item's view model, so one template serves every row. Another template creates
 * the player detail modal control. Because the templates are static, every instance of the view
 * shares them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml.MarkupExtensions;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    private static readonly IBrush StatBarForeground = new ImmutableSolidColorBrush(0xFF10B981);
    private static readonly IBrush StatBarBackground = new ImmutableSolidColorBrush(0xFF38BDF8);

    /// <summary>
    /// A FuncTemplate runs its factory each time it is applied, so every list gets its own
    /// StackPanel and panels are never shared between controls.
    /// </summary>
    private static readonly FuncTemplate<Panel?> StatsItemsPanel = new(() => new StackPanel { Spacing = 8 });

    /// <summary>
    /// The factory ignores the item and namescope arguments, so values reach the row only through
    /// the bindings set in BuildStatRow, which resolve against the row's DataContext.
    /// </summary>
    private static readonly IDataTemplate StatRowTemplate =
        new FuncDataTemplate<LiveMatchStatRowViewModel>((_, _) => BuildStatRow());

    private static readonly FuncTemplate<Panel?> FeedItemsPanel = new(() => new StackPanel { Spacing = 6 });

    private static readonly IDataTemplate FeedEventTemplate =
        new FuncDataTemplate<LiveFeedEventViewModel>((_, _) => BuildFeedEventRow());

    private static readonly FuncTemplate<Control> PlayerDetailModalTemplate = new(() => new PlayerDetailModalControl());

    private static Control BuildStatRow()
    {
        // Fixed 56-pixel outer columns keep the home and away values aligned from row to row,
        // while the centre label takes the remaining width.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("56,*,56") };

        var homeValue = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        homeValue.Bind(TextBlock.TextProperty, new Binding("HomeValue"));
        Grid.SetColumn(homeValue, 0);
        header.Children.Add(homeValue);

        var label = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Classes.Add("caption");
        Grid.SetColumn(label, 1);
        header.Children.Add(label);

        var awayValue = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        awayValue.Bind(TextBlock.TextProperty, new Binding("AwayValue"));
        Grid.SetColumn(awayValue, 2);
        header.Children.Add(awayValue);

        // With a range of 0 to 100, HomeSharePercent is read as a percentage: a value of 60 fills
        // six tenths of the bar with the foreground brush, and the background brush shows through
        // the remaining four tenths.
        var bar = new ProgressBar
        {
            Minimum = 0,
            Maximum = 100,
            Height = 6,
            MinWidth = 40,
            CornerRadius = new CornerRadius(3),
            Foreground = StatBarForeground,
            Background = StatBarBackground
        };
        bar.Bind(RangeBase.ValueProperty, new Binding("HomeSharePercent"));

        var row = new StackPanel { Spacing = 4 };
        row.Children.Add(header);
        row.Children.Add(bar);
        return row;
    }

    private static Control BuildFeedEventRow()
    {
        // The columns are 44 pixels for the minute, the badge sized to its content, 42 pixels for
        // the club, and the narrative taking the rest.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("44,Auto,42,*"),
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };

        var minute = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        minute.Bind(TextBlock.TextProperty, new Binding("MinuteLabel"));
        Grid.SetColumn(minute, 0);
        row.Children.Add(minute);

        var badgeText = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("BadgeText"));
        // The badge's foreground, background and border brushes are all bound, so the colour
        // choices for each event live in the view model rather than in this template.
        badgeText.Bind(TextBlock.ForegroundProperty, new Binding("BadgeForegroundBrush"));

        var badge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(6, 2, 6, 2),
            Child = badgeText
        };
        badge.Bind(Border.BackgroundProperty, new Binding("BadgeBackgroundBrush"));
        badge.Bind(Border.BorderBrushProperty, new Binding("BadgeBorderBrush"));
        Grid.SetColumn(badge, 1);
        row.Children.Add(badge);

        var team = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        team.Bind(TextBlock.TextProperty, new Binding("ClubAbbreviation"));
        team.Classes.Add("caption");
        Grid.SetColumn(team, 2);
        row.Children.Add(team);

        // Wrapping inside the star column lets a long narrative make the row taller instead of
        // being clipped, while the other cells stay vertically centred.
        var description = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        description.Bind(TextBlock.TextProperty, new Binding("Narrative"));
        Grid.SetColumn(description, 3);
        row.Children.Add(description);

        return row;
    }
}
