/*
 * Builds in code the control tree for one fixture row of a championship round, with every value
 * bound to properties of the row's data context. BuildRoundFixtureRow stacks two variants in one
 * Panel: a clickable button shown when IsCompleted is true and a plain bordered row shown when
 * IsScheduled is true. Both variants share the four-column layout from CreateFixtureGrid and
 * differ only in their score and details controls. Brushes come from application resources through
 * FindBrush and are resolved once, when the controls are built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.Controls;

namespace FenlaNia.Desktop.Views;

public partial class ChampionshipView : UserControl
{
    private static Control BuildRoundFixtureRow()
    {
        var root = new Panel();

        // The button variant gets the played score and the played details, which together form its
        // whole clickable area.
        var playedRow = new Button { Content = CreateFixtureGrid(CreatePlayedScore(), CreatePlayedDetails()) };
        playedRow.Classes.Add("fixture-row");
        // Adds the "player-match" style class while IsPlayerMatch is true. Only the played variant
        // marks the player's match this way; the pending variant uses a badge instead.
        playedRow.BindClass("player-match", new Binding("IsPlayerMatch"), null!);
        playedRow.Bind(Visual.IsVisibleProperty, new Binding("IsCompleted"));
        // The row's own DataContext is the fixture item, so the command is looked up on the
        // DataContext of the enclosing ChampionshipView instead.
        playedRow.Bind(Button.CommandProperty, new Binding("DataContext.OpenMatchDetailCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ChampionshipView) } });
        // A path-less binding passes the whole fixture item as the command parameter.
        playedRow.Bind(Button.CommandParameterProperty, new Binding());
        root.Children.Add(playedRow);

        // The pending variant is a non-interactive Border, so clicking a scheduled fixture does
        // nothing.
        var pendingRow = new Border
        {
            Background = FindBrush("BgSurfaceBrush"),
            BorderBrush = FindBrush("BorderSubtleBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 10),
            Child = CreateFixtureGrid(CreatePendingScore(), CreatePendingDetails()),
        };
        pendingRow.Bind(Visual.IsVisibleProperty, new Binding("IsScheduled"));
        root.Children.Add(pendingRow);

        return root;
    }

    private static Grid CreateFixtureGrid(Control score, Control details)
    {
        // The two star columns split the leftover width equally, so the score sits midway between
        // the clubs whatever the name lengths. The trailing Auto column holds the details.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto"),
            ColumnSpacing = 14,
            VerticalAlignment = VerticalAlignment.Center,
        };

        // Home is right-aligned and away is left-aligned, so both club groups sit against the
        // score column.
        grid.Children.Add(CreateClubSide("Home", 0, HorizontalAlignment.Right, nameFirst: true));
        Grid.SetColumn(score, 1);
        grid.Children.Add(score);
        grid.Children.Add(CreateClubSide("Away", 2, HorizontalAlignment.Left, nameFirst: false));
        Grid.SetColumn(details, 3);
        grid.Children.Add(details);

        return grid;
    }

    /// <summary>
    /// The side is a binding-path prefix. For example, "Away" binds "AwayClubShortName",
    /// "AwayPrimaryColor" and "AwayCrestFile". PackDirectory has no prefix and is shared by both
    /// sides.
    /// </summary>
    private static StackPanel CreateClubSide(string side, int column, HorizontalAlignment alignment, bool nameFirst)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            HorizontalAlignment = alignment,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(panel, column);

        var name = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
        };
        name.Bind(TextBlock.TextProperty, new Binding(side + "ClubShortName"));

        var crest = new ClubCrestControl { CrestSize = 28 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding(side + "PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding(side + "SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding(side + "Abbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding(side + "CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));

        // With nameFirst true the crest lands next to the score. This mirrors the away side, which
        // puts its crest first.
        if (nameFirst)
        {
            panel.Children.Add(name);
            panel.Children.Add(crest);
        }
        else
        {
            panel.Children.Add(crest);
            panel.Children.Add(name);
        }

        return panel;
    }

    private static Border CreatePlayedScore()
    {
        var scoreText = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        scoreText.Bind(TextBlock.TextProperty, new Binding("ScoreDisplay"));

        // MinWidth 68 is also set on the pending score, so the score column keeps the same minimum
        // width in both variants.
        return new Border
        {
            Background = FindBrush("BgCardBrush"),
            BorderBrush = FindBrush("BorderStrongBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 5),
            MinWidth = 68,
            Child = scoreText,
        };
    }

    private static Border CreatePendingScore()
    {
        var scoreText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.Bold,
            Foreground = FindBrush("TextMutedBrush"),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        scoreText.Bind(TextBlock.TextProperty, new Binding("ScoreDisplay"));

        var score = new Border
        {
            Padding = new Thickness(12, 5),
            MinWidth = 68,
            Child = scoreText,
        };
        // The pending score has no border or background of its own; its look comes from the
        // "badge" style class.
        score.Classes.Add("badge");
        return score;
    }

    private static StackPanel CreatePlayedDetails()
    {
        var badges = CreateBadgeRow();
        // The played details show only the derby badge, because player matches are marked on the
        // button through the class.
        badges.Children.Add(CreateBadge("badge-gold", "IsDerby", "Clássico", 0xFFFCD34D));

        var status = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            Foreground = FindBrush("InfoBrush"),
        };
        status.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
        badges.Children.Add(status);

        return CreateDetails(badges);
    }

    private static StackPanel CreatePendingDetails()
    {
        var badges = CreateBadgeRow();
        badges.Children.Add(CreateBadge("badge-gold", "IsDerby", "Clássico", 0xFFFCD34D));
        // Each badge is hidden unless its bound flag is true, so a row can show none, one or both
        // badges.
        badges.Children.Add(CreateBadge("badge-emerald", "IsPlayerMatch", "Seu jogo", 0xFF6EE7B7));

        var status = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        status.Classes.Add("caption");
        status.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
        badges.Children.Add(status);

        return CreateDetails(badges);
    }

    private static StackPanel CreateBadgeRow()
    {
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
    }

    private static StackPanel CreateDetails(StackPanel badges)
    {
        // The details column is Auto-sized separately in each row's grid. MinWidth 170 makes rows
        // line up unless their content is wider.
        var details = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 2,
            MinWidth = 170,
        };
        details.Children.Add(badges);

        var detailText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        detailText.Classes.Add("caption");
        detailText.Bind(TextBlock.TextProperty, new Binding("SubtitleText"));
        details.Children.Add(detailText);

        return details;
    }

    private static Border CreateBadge(string styleClass, string visibilityPath, string text, uint color)
    {
        // The badge text is fixed rather than bound. Its colour comes from the ARGB value passed
        // in, read by Color.FromUInt32.
        var badge = new Border
        {
            Padding = new Thickness(6, 1),
            Child = new TextBlock
            {
                Text = text,
                FontSize = 10,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(color)),
            },
        };
        badge.Classes.Add(styleClass);
        badge.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return badge;
    }

    /// <summary>
    /// Returns null when no Application exists, the key is missing, or the resource is not a brush.
    /// A null brush leaves that property without a brush.
    /// </summary>
    private static IBrush? FindBrush(string key) => Application.Current?.FindResource(key) as IBrush;
}
