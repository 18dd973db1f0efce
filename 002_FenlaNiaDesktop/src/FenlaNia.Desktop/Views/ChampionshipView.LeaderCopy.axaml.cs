/*
 * Builds, in code, the visual tree for one leaderboard row and exposes it as a static data
 * template that item controls can use for LeaderPlayerRowViewModel items. Every control binds by
 * property name to the DataContext it inherits from the row, so the template reads no data itself.
 * Each row is a rounded border holding a four-column grid: rank, a name-and-caption stack, the
 * club crest, then the value text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FenlaNia.Core.Matches;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ChampionshipView : UserControl
{
    /// <summary>
    /// The factory lambda ignores both of its arguments and builds a fresh control tree on each
    /// call, so every row owns its own controls.
    /// </summary>
    public static readonly FuncDataTemplate<LeaderPlayerRowViewModel> LeaderPlayerRowTemplate =
        new((_, _) => BuildLeaderPlayerRow());

    public ChampionshipView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The Border is returned as the root so the bound background fills the whole row, padding
    /// included.
    /// </summary>
    private static Control BuildLeaderPlayerRow()
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 6, 8, 6)
        };
        // Binding paths are plain strings and are not checked at compile time, so they must match
        // the view model's property names exactly.
        border.Bind(Border.BackgroundProperty, new Binding("RowBackground"));

        var grid = new Grid
        {
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(26, GridUnitType.Pixel)));
        // The star column takes whatever width is left after the fixed 26 and 50 pixel columns and
        // the auto-sized crest column, so a long name gets less room rather than pushing the other
        // columns out.
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(50, GridUnitType.Pixel)));
        border.Child = grid;

        var rank = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        rank.Bind(TextBlock.TextProperty, new Binding("Rank"));
        Grid.SetColumn(rank, 0);
        grid.Children.Add(rank);

        var info = new StackPanel { Spacing = 1 };
        Grid.SetColumn(info, 1);
        grid.Children.Add(info);

        var name = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13
        };
        name.Bind(TextBlock.TextProperty, new Binding("PlayerName"));
        info.Children.Add(name);

        var caption = new TextBlock();
        caption.Classes.Add("caption");
        info.Children.Add(caption);

        var clubRun = new Run();
        clubRun.Bind(Run.TextProperty, new Binding("ClubName"));
        // Inlines is typed as nullable, hence the null-forgiving operator; the caption reads as
        // club name, separator, game count, then the label run, with the plain-string inlines
        // adding spaces between them.
        caption.Inlines!.Add(clubRun);
        caption.Inlines.Add(" ");
        caption.Inlines.Add(new Run { Text = " • " });
        caption.Inlines.Add(" ");
        var gamesRun = new Run();
        gamesRun.Bind(Run.TextProperty, new Binding("Games"));
        caption.Inlines.Add(gamesRun);
        caption.Inlines.Add(" ");
        caption.Inlines.Add(new Run { Text = " jogos" });

        // The crest takes five bound properties from the same row item.
        var crest = new ClubCrestControl { CrestSize = 22 };
        Grid.SetColumn(crest, 2);
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("Abbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        grid.Children.Add(crest);

        var value = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            Foreground = new SolidColorBrush(Color.Parse("#FCD34D")),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        value.Bind(TextBlock.TextProperty, new Binding("ValueText"));
        // Right alignment inside a fixed 50-pixel column keeps the values lined up at the right
        // edge across rows.
        Grid.SetColumn(value, 3);
        grid.Children.Add(value);

        return border;
    }
}
