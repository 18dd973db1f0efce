/*
 * Builds, in code rather than markup, the visual for one row of the championship standings table:
 * a clickable button whose content is an eleven-column grid. Every cell binds to a property of the
 * row's data context, so one builder serves any club's row. Clicking the row runs the view's
 * OpenClubDetailCommand with that row's data as the parameter. The form column uses the
 * CreateFormBadgesPanel and CreateFormBadge helpers of this class to draw recent results.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ChampionshipView : UserControl
{
    // One row of the full standings table, bound to a StandingsFullRowViewModel.
    private Control BuildStandingsRow()
    {
        // A Button is used as the row so the whole row, not just one cell, responds to clicks and
        // keyboard activation.
        var row = new Button();
        row.Classes.Add("standings-row");
        row[!Button.BackgroundProperty] = new Binding("RowBackgroundBrush");
        ToolTip.SetTip(row, "Clique para ver elenco e tática do clube");
        row[!AutomationProperties.NameProperty] = new Binding("ClubShortName");
        // Source = this makes the path start at the view itself, so the command comes from the
        // view's DataContext instead of the row's data, which has no such command.
        row[!Button.CommandProperty] = new Binding("DataContext.OpenClubDetailCommand") { Source = this };
        // An empty Binding binds to the row's own DataContext, so the command receives the row
        // view model as its parameter.
        row[!Button.CommandParameterProperty] = new Binding();

        // Widths in order: position, club name, points, played, wins, draws, losses, goals for,
        // goals against, goal difference, form. The fixed columns total 474 pixels, so in an
        // 800-pixel row the star column for the club name gets the remaining 326.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("40,*,40,36,36,36,36,42,42,46,120"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        row.Content = grid;

        // Position with zone marker
        var positionPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(positionPanel, 0);
        var zoneMarker = new Border
        {
            Width = 4,
            Height = 18,
            CornerRadius = new CornerRadius(2),
        };
        zoneMarker[!Border.BackgroundProperty] = new Binding("ZoneBrush");
        positionPanel.Children.Add(zoneMarker);
        var position = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
        };
        position[!TextBlock.TextProperty] = new Binding("Position");
        positionPanel.Children.Add(position);
        grid.Children.Add(positionPanel);

        // Club crest, name and own-club badge
        var clubPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(clubPanel, 1);
        var crest = new ClubCrestControl { CrestSize = 24 };
        crest[!ClubCrestControl.PrimaryColorProperty] = new Binding("PrimaryColor");
        crest[!ClubCrestControl.SecondaryColorProperty] = new Binding("SecondaryColor");
        crest[!ClubCrestControl.AbbreviationProperty] = new Binding("Abbreviation");
        crest[!ClubCrestControl.CrestFileProperty] = new Binding("CrestFile");
        crest[!ClubCrestControl.PackDirectoryProperty] = new Binding("PackDirectory");
        clubPanel.Children.Add(crest);
        var clubName = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        clubName[!TextBlock.TextProperty] = new Binding("ClubShortName");
        clubPanel.Children.Add(clubName);
        var ownClubBadge = new Border { Padding = new Thickness(6, 1, 6, 1) };
        ownClubBadge.Classes.Add("badge-emerald");
        // The badge is shown only when the row's IsPlayerClub is true.
        ownClubBadge[!Visual.IsVisibleProperty] = new Binding("IsPlayerClub");
        ownClubBadge.Child = new TextBlock
        {
            Text = "SEU CLUBE",
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF6EE7B7)),
        };
        clubPanel.Children.Add(ownClubBadge);
        grid.Children.Add(clubPanel);

        // Points
        var points = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(points, 2);
        points[!TextBlock.TextProperty] = new Binding("Points");
        grid.Children.Add(points);

        // Match statistics
        var secondaryBrush = this.FindResource("TextSecondaryBrush") as IBrush;
        // Captures this row's grid and brush, so each call adds one centred, bound cell to the
        // grid.
        void AddStat(int column, string path)
        {
            var stat = new TextBlock
            {
                FontSize = 12,
                Foreground = secondaryBrush,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(stat, column);
            stat[!TextBlock.TextProperty] = new Binding(path);
            grid.Children.Add(stat);
        }

        // Columns 3 to 9 match the order of the widths declared for the grid.
        AddStat(3, "Played");
        AddStat(4, "Wins");
        AddStat(5, "Draws");
        AddStat(6, "Losses");
        AddStat(7, "GoalsFor");
        AddStat(8, "GoalsAgainst");
        AddStat(9, "GoalDifference");

        // Recent form
        var formPanel = new Panel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(formPanel, 10);
        var form = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateFormBadgesPanel),
            ItemTemplate = new FuncDataTemplate<FormBadgeViewModel>((_, _) => CreateFormBadge()),
        };
        form[!ItemsControl.ItemsSourceProperty] = new Binding("RecentForm");
        form[!Visual.IsVisibleProperty] = new Binding("HasRecentForm");
        formPanel.Children.Add(form);
        var noForm = new TextBlock { Text = "—" };
        noForm.Classes.Add("caption");
        // The leading "!" negates the boolean, so exactly one of the badge list and the dash is
        // visible in the shared cell.
        noForm[!Visual.IsVisibleProperty] = new Binding("!HasRecentForm");
        formPanel.Children.Add(noForm);
        grid.Children.Add(formPanel);

        // The Button is returned, not the grid, so the click target wraps every cell.
        return row;
    }
}
