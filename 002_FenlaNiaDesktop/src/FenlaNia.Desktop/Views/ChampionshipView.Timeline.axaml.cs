/*
 * Builds, in code, the per-row template and the items panel for a list of match timeline entries.
 * Each row is a four-column grid whose text and badge colours are bound to a
 * MatchTimelineRowViewModel through its data context. The panel stacks those rows vertically.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;
namespace FenlaNia.Desktop.Views;
public partial class ChampionshipView : UserControl
{
    /// <summary>
    /// The lambda ignores its arguments and the true flag allows built rows to be recycled; this
    /// works because every displayed value comes from a binding, not from the item passed in.
    /// </summary>
    private static readonly IDataTemplate TimelineRowTemplate =
        new FuncDataTemplate<MatchTimelineRowViewModel>((_, _) => BuildTimelineRow(), true);

    private static readonly FuncTemplate<Panel> TimelineItemsPanel =
        new FuncTemplate<Panel>(BuildTimelineItemsPanel);

    private static Control BuildTimelineRow()
    {
        // Columns: minute at 46 wide, badge sized to its text, abbreviation at 44, and description
        // taking all remaining width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("46,Auto,44,*"),
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };

        var minute = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        minute.Bind(TextBlock.TextProperty, new Binding(nameof(MatchTimelineRowViewModel.MinuteLabel)));
        Grid.SetColumn(minute, 0);
        grid.Children.Add(minute);

        var badgeText = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding(nameof(MatchTimelineRowViewModel.BadgeText)));
        // Badge colours are bound rather than fixed, so each row supplies its own foreground and
        // background.
        badgeText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(MatchTimelineRowViewModel.BadgeForeground)));

        var badge = new Border
        {
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(6, 2, 6, 2),
            Child = badgeText
        };
        badge.Bind(Border.BackgroundProperty, new Binding(nameof(MatchTimelineRowViewModel.BadgeBackground)));
        Grid.SetColumn(badge, 1);
        grid.Children.Add(badge);

        var team = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        team.Bind(TextBlock.TextProperty, new Binding(nameof(MatchTimelineRowViewModel.ClubAbbreviation)));
        team.Classes.Add("caption");
        Grid.SetColumn(team, 2);
        grid.Children.Add(team);

        var description = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        description.Bind(TextBlock.TextProperty, new Binding(nameof(MatchTimelineRowViewModel.Description)));
        Grid.SetColumn(description, 3);
        grid.Children.Add(description);

        return grid;
    }

    private static Panel BuildTimelineItemsPanel()
    {
        // Rows are stacked top to bottom with 3 units between them.
        return new StackPanel { Spacing = 3 };
    }
}
