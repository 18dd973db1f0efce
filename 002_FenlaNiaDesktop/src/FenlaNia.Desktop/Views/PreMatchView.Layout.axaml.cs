/*
 * Builds the pre-match screen in code: a header with competition details and club crests, a
 * scrolling body that shows HomeTeam and AwayTeam through BuildTeamContent's template, and a
 * footer bound to ContinueCommand. Named controls join a NameScope that is completed last.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.Controls;

namespace FenlaNia.Desktop.Views;

public partial class PreMatchView : UserControl
{
    /// <summary>
    /// Panes stack by default; the sideBySide class puts starters beside the pitch, mirrored unless
    /// the grid also has home.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Styles.Add(new Style(x => x.OfType<Grid>().Class("team-content").Child().OfType<StackPanel>().Class("pitch-pane"))
        {
            Setters =
            {
                new Setter(Grid.RowProperty, 0),
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.ColumnSpanProperty, 2),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10))
            }
        });
        Styles.Add(new Style(x => x.OfType<Grid>().Class("team-content").Child().OfType<StackPanel>().Class("starters-pane"))
        {
            Setters =
            {
                new Setter(Grid.RowProperty, 1),
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.ColumnSpanProperty, 2),
                new Setter(Layoutable.MarginProperty, new Thickness(0))
            }
        });
        Styles.Add(new Style(x => x.OfType<Grid>().Class("team-content").Class("sideBySide").Child().OfType<StackPanel>().Class("starters-pane"))
        {
            Setters =
            {
                new Setter(Grid.RowProperty, 0),
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.ColumnSpanProperty, 1),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 7, 0))
            }
        });
        Styles.Add(new Style(x => x.OfType<Grid>().Class("team-content").Class("sideBySide").Child().OfType<StackPanel>().Class("pitch-pane"))
        {
            Setters =
            {
                new Setter(Grid.RowProperty, 0),
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.ColumnSpanProperty, 1),
                new Setter(Layoutable.MarginProperty, new Thickness(7, 0, 0, 0))
            }
        });
        Styles.Add(new Style(x => x.OfType<Grid>().Class("team-content").Class("sideBySide").Not(y => y.Class("home")).Child().OfType<StackPanel>().Class("starters-pane"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Layoutable.MarginProperty, new Thickness(7, 0, 0, 0))
            }
        });
        Styles.Add(new Style(x => x.OfType<Grid>().Class("team-content").Class("sideBySide").Not(y => y.Class("home")).Child().OfType<StackPanel>().Class("pitch-pane"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 7, 0))
            }
        });

        DataTemplates.Add(new FuncDataTemplate<PreMatchTeamViewModel>((team, scope) => BuildTeamContent(team, scope)));

        var rootGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Background = StaticResource<IBrush>("BgCanvasBrush")
        };
        Content = rootGrid;

        // Header
        var headerStack = new StackPanel();
        var headerBorder = new Border
        {
            Background = StaticResource<IBrush>("BgSurfaceBrush"),
            BorderBrush = StaticResource<IBrush>("BorderSubtleBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = headerStack
        };
        Grid.SetRow(headerBorder, 0);
        rootGrid.Children.Add(headerBorder);

        var accentStrip = new Border { Height = 5 };
        accentStrip.Bind(Border.BackgroundProperty, new Binding("ClubStripeBrush"));
        headerStack.Children.Add(accentStrip);

        var headerGrid = new Grid
        {
            Name = "HeaderGrid",
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
            Margin = new Thickness(20, 10),
            ColumnSpacing = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("HeaderGrid", headerGrid);
        headerStack.Children.Add(headerGrid);

        // Home side: competition info and home club
        var homeSide = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(homeSide, 0);
        headerGrid.Children.Add(homeSide);

        var competitionInfo = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2,
            MaxWidth = 205
        };
        Grid.SetColumn(competitionInfo, 0);
        homeSide.Children.Add(competitionInfo);

        var competitionName = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            Foreground = StaticResource<IBrush>("TextPrimaryBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        competitionName.Bind(TextBlock.TextProperty, new Binding("CompetitionName"));
        competitionInfo.Children.Add(competitionName);

        var badges = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        competitionInfo.Children.Add(badges);

        var roundText = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            Foreground = StaticResource<IBrush>("TextSecondaryBrush")
        };
        roundText.Bind(TextBlock.TextProperty, new Binding("RoundOrStageLabel"));
        badges.Children.Add(new Border
        {
            Classes = { "badge" },
            Padding = new Thickness(7, 2),
            Child = roundText
        });

        var classicoBadge = new Border
        {
            Classes = { "badge-gold" },
            Padding = new Thickness(7, 2),
            Child = new TextBlock
            {
                Text = "CLÁSSICO",
                FontSize = 10,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(0xFFFCD34D)
            }
        };
        classicoBadge.Bind(Visual.IsVisibleProperty, new Binding("IsDerby"));
        badges.Children.Add(classicoBadge);

        var venueText = new TextBlock
        {
            Classes = { "caption" },
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        venueText.Bind(TextBlock.TextProperty, new Binding("StadiumName"));
        competitionInfo.Children.Add(venueText);

        var homeClub = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 10,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(homeClub, 1);
        homeSide.Children.Add(homeClub);

        var homeClubInfo = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 1
        };
        Grid.SetColumn(homeClubInfo, 0);
        homeClub.Children.Add(homeClubInfo);

        var homeClubName = new TextBlock
        {
            FontSize = 17,
            FontWeight = FontWeight.Bold,
            Foreground = StaticResource<IBrush>("TextPrimaryBrush"),
            HorizontalAlignment = HorizontalAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        homeClubName.Bind(TextBlock.TextProperty, new Binding("HomeTeam.Name"));
        homeClubInfo.Children.Add(homeClubName);

        var homeClubCaption = new TextBlock
        {
            Classes = { "caption" },
            HorizontalAlignment = HorizontalAlignment.Right
        };
        homeClubCaption.Bind(TextBlock.TextProperty, new Binding("HomeTeam.SideBadgeText"));
        homeClubInfo.Children.Add(homeClubCaption);

        homeClub.Children.Add(CreateCrest("HomeTeam", 1));

        var versusText = new TextBlock
        {
            Name = "HeaderVersusText",
            Text = "×",
            FontSize = 24,
            FontWeight = FontWeight.Black,
            Foreground = StaticResource<IBrush>("TextMutedBrush"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("HeaderVersusText", versusText);
        Grid.SetColumn(versusText, 1);
        headerGrid.Children.Add(versusText);

        // Away side: away club and screen badge
        var awaySide = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(awaySide, 2);
        headerGrid.Children.Add(awaySide);

        var awayClub = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 10,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(awayClub, 0);
        awaySide.Children.Add(awayClub);

        awayClub.Children.Add(CreateCrest("AwayTeam", 0));

        var awayClubInfo = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Spacing = 1
        };
        Grid.SetColumn(awayClubInfo, 1);
        awayClub.Children.Add(awayClubInfo);

        var awayClubName = new TextBlock
        {
            FontSize = 17,
            FontWeight = FontWeight.Bold,
            Foreground = StaticResource<IBrush>("TextPrimaryBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        awayClubName.Bind(TextBlock.TextProperty, new Binding("AwayTeam.Name"));
        awayClubInfo.Children.Add(awayClubName);

        var awayClubCaption = new TextBlock { Classes = { "caption" } };
        awayClubCaption.Bind(TextBlock.TextProperty, new Binding("AwayTeam.SideBadgeText"));
        awayClubInfo.Children.Add(awayClubCaption);

        var preMatchBadge = new Border
        {
            Classes = { "badge" },
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(10, 4),
            Child = new TextBlock
            {
                Text = "Pré-Jogo",
                FontSize = 12,
                FontWeight = FontWeight.Bold,
                Foreground = StaticResource<IBrush>("TextPrimaryBrush")
            }
        };
        Grid.SetColumn(preMatchBadge, 1);
        awaySide.Children.Add(preMatchBadge);

        // Body
        var bodyScroll = new ScrollViewer
        {
            Name = "BodyScrollViewer",
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        nameScope.Register("BodyScrollViewer", bodyScroll);
        Grid.SetRow(bodyScroll, 1);
        rootGrid.Children.Add(bodyScroll);

        var teamsGrid = new Grid
        {
            Name = "TeamsComparisonGrid",
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            ColumnSpacing = 16,
            Margin = new Thickness(20, 10),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top
        };
        nameScope.Register("TeamsComparisonGrid", teamsGrid);
        bodyScroll.Content = teamsGrid;

        var homePresenter = new ContentControl
        {
            Name = "HomeTeamPresenter",
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        nameScope.Register("HomeTeamPresenter", homePresenter);
        Grid.SetColumn(homePresenter, 0);
        homePresenter.Bind(ContentControl.ContentProperty, new Binding("HomeTeam"));
        teamsGrid.Children.Add(homePresenter);

        var awayPresenter = new ContentControl
        {
            Name = "AwayTeamPresenter",
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        nameScope.Register("AwayTeamPresenter", awayPresenter);
        Grid.SetColumn(awayPresenter, 1);
        awayPresenter.Bind(ContentControl.ContentProperty, new Binding("AwayTeam"));
        teamsGrid.Children.Add(awayPresenter);

        // Footer
        var footerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 16
        };
        var footerBorder = new Border
        {
            Background = StaticResource<IBrush>("BgSurfaceBrush"),
            BorderBrush = StaticResource<IBrush>("BorderSubtleBrush"),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(20, 10),
            Child = footerGrid
        };
        Grid.SetRow(footerBorder, 2);
        rootGrid.Children.Add(footerBorder);

        var footerText = new TextBlock
        {
            Text = "Escalações confirmadas para o confronto. Clique em Continuar para ir ao campo.",
            Classes = { "subtitle" },
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(footerText, 0);
        footerGrid.Children.Add(footerText);

        var continueButton = new Button
        {
            Name = "ContinueButton",
            Classes = { "primary" },
            Content = "Continuar",
            MinWidth = 170,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("ContinueButton", continueButton);
        Grid.SetColumn(continueButton, 1);
        continueButton.Bind(Button.CommandProperty, new Binding("ContinueCommand"));
        AutomationProperties.SetName(continueButton, "Continuar para a partida");
        footerGrid.Children.Add(continueButton);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private static ClubCrestControl CreateCrest(string clubPath, int column)
    {
        var crest = new ClubCrestControl { CrestSize = 42 };
        Grid.SetColumn(crest, column);
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding(clubPath + ".PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding(clubPath + ".SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding(clubPath + ".Abbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding(clubPath + ".CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        return crest;
    }

    /// <summary>
    /// Yields null when there is no application, the key is missing, or the value is not a T.
    /// </summary>
    private static T? StaticResource<T>(string key) where T : class
    {
        var app = Application.Current;
        if (app != null && app.TryFindResource(key, app.ActualThemeVariant, out var value))
            return value as T;
        return null;
    }
}
