/*
 * Builds in code the row that LiveMatchView shows for each live-feed event: a bordered grid
 * holding minute, badge, score and a wrapping description, each bound to the row's data context.
 * The data template builds a fresh row per item through BuildLiveFeedEvent, and the panel template
 * stacks those rows. Theme brushes come from resource lookups, while badge colours come from the
 * event's own bound properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    public LiveMatchView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Both template arguments are ignored; a row reads its values through bindings to the
    /// DataContext it is given, not from the item passed here.
    /// </summary>
    private static readonly FuncDataTemplate<LiveFeedEventViewModel> LiveFeedEventTemplate =
        new((_, _) => BuildLiveFeedEvent());

    /// <summary>
    /// Each call returns a new StackPanel, so no panel instance is shared between hosts.
    /// </summary>
    private static readonly FuncTemplate<Panel?> LiveFeedPanelTemplate =
        new(() => new StackPanel
        {
            Spacing = 10,
            Margin = new Thickness(4)
        });

    private static Control BuildLiveFeedEvent()
    {
        var root = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(10, 6, 10, 6)
        };
        // The resource observable resolves the key through the control's resource tree once
        // attached, so the brush follows later resource changes.
        root.Bind(Border.BackgroundProperty, root.GetResourceObservable("BgInputBrush"));
        root.Bind(Border.BorderBrushProperty, root.GetResourceObservable("BorderSubtleBrush"));

        // 40 pixels for minute, auto for badge, 38 for score; the star column takes the remaining
        // width, which is where description text wraps.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("40,Auto,38,*"),
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        root.Child = grid;

        var minute = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(minute, 0);
        // A path-only binding reads from the row's DataContext, the feed event view model.
        minute.Bind(TextBlock.TextProperty, new Binding("Minute"));
        minute.Bind(TextBlock.ForegroundProperty, minute.GetResourceObservable("TextMutedBrush"));
        grid.Children.Add(minute);

        var badge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(5, 1, 5, 1)
        };
        Grid.SetColumn(badge, 1);
        // Unlike the theme brushes, badge colours vary per event.
        badge.Bind(Border.BackgroundProperty, new Binding("BadgeBackground"));
        badge.Bind(Border.BorderBrushProperty, new Binding("BadgeBorderBrush"));

        var badgeText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("BadgeText"));
        badgeText.Bind(TextBlock.ForegroundProperty, new Binding("BadgeForeground"));
        badge.Child = badgeText;
        grid.Children.Add(badge);

        var score = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(score, 2);
        score.Bind(TextBlock.TextProperty, new Binding("Score"));
        score.Bind(TextBlock.ForegroundProperty, score.GetResourceObservable("TextMutedBrush"));
        grid.Children.Add(score);

        var description = new TextBlock
        {
            FontSize = 11.5,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(description, 3);
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextMutedBrush"));
        grid.Children.Add(description);

        return root;
    }
}
