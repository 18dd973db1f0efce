/*
 * Builds the championship hub entirely in code instead of markup. InitializeComponent stacks a
 * scrolling page (header, tab strip and three cards) with the match detail modal and the club
 * inspection host in one Panel, where later children draw over earlier ones. Every control binds
 * by property name to the inherited page view model. Cards show or hide by the active-tab flags,
 * the modal by HasSelectedMatchDetail, and the club host swaps with the scroll area through
 * HasSelectedClub. Inside item templates and the modal the data context changes, so page commands
 * there bind through DataContext on this view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// Hub do Campeonato: escolha da competição, abas Classificação / Rodadas / Artilharia e Líderes,
/// resumo de partida (modal) e inspeção de clube.
/// </summary>
public partial class ChampionshipView : UserControl
{
    /// <summary>
    /// Builds the visual tree, then attaches and completes a name scope that registers only the
    /// view itself as "Root". The content stack is capped at 1100 wide, and the scroll viewer
    /// disables horizontal scrolling so content is measured to the available width. The scroll area
    /// and the club host bind to opposite values of HasSelectedClub, so exactly one of them shows.
    /// The modal sits between them in the panel.
    /// </summary>
    private void InitializeComponent()
    {
        Name = "Root";
        var nameScope = new NameScope();
        nameScope.Register("Root", this);

        var content = new StackPanel
        {
            Margin = new Thickness(28, 24, 28, 24),
            Spacing = 14,
            MaxWidth = 1100
        };
        content.Children.Add(BuildHeader());
        content.Children.Add(BuildTabs());
        content.Children.Add(BuildStandingsCard());
        content.Children.Add(BuildRoundsCard());
        content.Children.Add(BuildLeadersCard());

        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = content
        };
        scrollViewer.Bind(Visual.IsVisibleProperty, new Binding("!HasSelectedClub"));

        // Inspeção de clube (ClubInspectionView pela ViewLocator).
        var clubDetail = new ContentControl();
        clubDetail.Bind(ContentProperty, new Binding("SelectedClub"));
        clubDetail.Bind(Visual.IsVisibleProperty, new Binding("HasSelectedClub"));

        var root = new Panel();
        root.Children.Add(scrollViewer);
        root.Children.Add(BuildMatchDetailModal());
        root.Children.Add(clubDetail);
        Content = root;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Header block: the title and round status from the view model, one chip per competition and
    /// the cup champion badge.
    /// </summary>
    private Control BuildHeader()
    {
        var title = new TextBlock();
        title.Classes.Add("h1");
        title.Bind(TextBlock.TextProperty, new Binding("CompetitionTitle"));

        var subtitle = new TextBlock();
        subtitle.Classes.Add("subtitle");
        subtitle.Bind(TextBlock.TextProperty, new Binding("RoundStatusSubtitle"));

        // The WrapPanel lets the chips flow onto further lines when they exceed the width.
        var competitions = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal }),
            ItemTemplate = new FuncDataTemplate<CompetitionOptionViewModel>((_, _) => BuildCompetitionChip())
        };
        competitions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Competitions"));

        var championText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFFFCD34D)
        };
        // A fixed prefix run plus a bound run, so only the champion's name comes from
        // CupChampionName.
        championText.Inlines!.Add(new Run { Text = "Campeão da Copa: " });
        var championRun = new Run();
        championRun.Bind(Run.TextProperty, new Binding("CupChampionName"));
        championText.Inlines.Add(championRun);
        var championBadge = new Border { Padding = new Thickness(8, 3, 8, 3), Child = championText };
        championBadge.Classes.Add("badge-gold");
        // Left alignment makes the badge size to its text instead of stretching across the stack.
        // It shows only when HasCupChampion is true.
        championBadge.HorizontalAlignment = HorizontalAlignment.Left;
        championBadge.Bind(Visual.IsVisibleProperty, new Binding("HasCupChampion"));

        var header = new StackPanel { Spacing = 8 };
        header.Children.Add(title);
        header.Children.Add(subtitle);
        header.Children.Add(competitions);
        header.Children.Add(championBadge);
        return header;
    }

    /// <summary>
    /// Each chip's data context is its CompetitionOptionViewModel, which supplies Name and
    /// IsSelected. The command lives on the page view model, so it is reached through this view's
    /// DataContext. The empty-path binding passes the option itself as the parameter.
    /// </summary>
    private Control BuildCompetitionChip()
    {
        var chip = new Button { Margin = new Thickness(0, 0, 8, 6) };
        chip.Classes.Add("tactical-pill");
        // Adds or removes the "selected" style class as IsSelected changes.
        chip.BindClass("selected", new Binding("IsSelected"), null!);
        chip.Bind(ContentControl.ContentProperty, new Binding("Name"));
        chip.Bind(Button.CommandProperty, new Binding("DataContext.SelectCompetitionCommand") { Source = this });
        chip.Bind(Button.CommandParameterProperty, new Binding());
        return chip;
    }

    /// <summary>
    /// Tab strip: each button sends its ChampionshipTab value to SelectTabCommand and carries the
    /// "active" class while its flag is true.
    /// </summary>
    private Control BuildTabs()
    {
        var tabs = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };

        Button AddTab(string text, ChampionshipTab tab, string activePath)
        {
            // CommandParameter is a constant enum value, set once rather than bound.
            var button = new Button { Content = text, CommandParameter = tab };
            button.Classes.Add("nav-item");
            button.BindClass("active", new Binding(activePath), null!);
            button.Bind(Button.CommandProperty, new Binding("SelectTabCommand"));
            tabs.Children.Add(button);
            return button;
        }

        var standingsTab = AddTab("Classificação", ChampionshipTab.Classificacao, "IsClassificacaoActive");
        // Only the standings tab can be hidden: it disappears when IsLeagueSelected is false,
        // while the other two always show.
        standingsTab.Bind(Visual.IsVisibleProperty, new Binding("IsLeagueSelected"));
        AddTab("Rodadas", ChampionshipTab.Rodadas, "IsRodadasActive");
        AddTab("Artilharia e Líderes", ChampionshipTab.ArtilhariaELideres, "IsLideresActive");
        return tabs;
    }

    /// <summary>
    /// Standings table: a header grid, one row per StandingsFullRowViewModel, a colour legend and a
    /// hint.
    /// </summary>
    private Control BuildStandingsCard()
    {
        // Eleven column widths, matching the eleven headers below. Header i goes to column i, so
        // adding a column means changing both.
        var columns = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("40,*,40,36,36,36,36,42,42,46,120"),
            Margin = new Thickness(8, 0, 8, 0)
        };
        string[] headers = { "#", "Clube", "P", "J", "V", "E", "D", "GP", "GC", "SG", "Últimos" };
        for (var i = 0; i < headers.Length; i++)
        {
            var header = new TextBlock
            {
                Text = headers[i],
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = i is 0 or 1 ? HorizontalAlignment.Left : HorizontalAlignment.Center
            };
            header.Classes.Add("caption");
            Grid.SetColumn(header, i);
            columns.Children.Add(header);
        }

        // The rows are bound to Standings and built by BuildStandingsRow, one per item.
        var rows = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 2 }),
            ItemTemplate = new FuncDataTemplate<StandingsFullRowViewModel>((_, _) => BuildStandingsRow())
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Standings"));

        // The legend squares use fixed colours. The leader text is constant, while the top-four
        // and relegation texts come from the view model. The relegation entry hides when
        // HasRelegationZone is false.
        var legend = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
        legend.Children.Add(CreateLegendItem(0xFFF59E0B, new TextBlock { Text = "Líder" }));
        var topFour = new TextBlock();
        topFour.Bind(TextBlock.TextProperty, new Binding("TopFourZoneLegend"));
        legend.Children.Add(CreateLegendItem(0xFF10B981, topFour));
        var relegation = new TextBlock();
        relegation.Bind(TextBlock.TextProperty, new Binding("RelegationZoneLegend"));
        var relegationItem = CreateLegendItem(0xFFEF4444, relegation);
        relegationItem.Bind(Visual.IsVisibleProperty, new Binding("HasRelegationZone"));
        legend.Children.Add(relegationItem);

        var hint = new TextBlock { Text = "Clique em um clube para ver elenco e tática." };
        hint.Classes.Add("caption");

        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(columns);
        stack.Children.Add(rows);
        stack.Children.Add(legend);
        stack.Children.Add(hint);

        var card = new Border { Child = stack };
        card.Classes.Add("card");
        // Visible only while the standings tab is active.
        card.Bind(Visual.IsVisibleProperty, new Binding("IsClassificacaoActive"));
        return card;
    }

    /// <summary>
    /// This also changes the text block passed in: it gets the caption class and vertical centring,
    /// then sits beside a 10×10 square of the given ARGB colour.
    /// </summary>
    private static StackPanel CreateLegendItem(uint color, TextBlock text)
    {
        text.Classes.Add("caption");
        text.VerticalAlignment = VerticalAlignment.Center;
        var item = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        item.Children.Add(new Border
        {
            Width = 10,
            Height = 10,
            CornerRadius = new CornerRadius(2),
            Background = new ImmutableSolidColorBrush(color),
            VerticalAlignment = VerticalAlignment.Center
        });
        item.Children.Add(text);
        return item;
    }

    /// <summary>
    /// Round browser: previous and next buttons, a round picker and a jump to the current round,
    /// followed by the selected round's title, status badge and fixtures.
    /// </summary>
    private Control BuildRoundsCard()
    {
        var previous = new Button { Content = "‹ Anterior" };
        previous.Classes.Add("secondary");
        previous.Bind(Button.CommandProperty, new Binding("PreviousRoundCommand"));
        // The enabled state of the previous and next buttons is bound directly to
        // CanGoPreviousRound and CanGoNextRound, separately from their commands.
        previous.Bind(IsEnabledProperty, new Binding("CanGoPreviousRound"));

        var roundPicker = new ComboBox
        {
            MinWidth = 200,
            ItemTemplate = new FuncDataTemplate<RoundOptionItemViewModel>((_, _) =>
            {
                var label = new TextBlock();
                label.Bind(TextBlock.TextProperty, new Binding("Label"));
                return label;
            })
        };
        roundPicker.Bind(ItemsControl.ItemsSourceProperty, new Binding("RoundOptions"));
        // The binding is two-way, so picking a round writes SelectedRoundOption, and any change
        // the view model makes to that property updates the picker.
        roundPicker.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedRoundOption") { Mode = BindingMode.TwoWay });

        var next = new Button { Content = "Próxima ›" };
        next.Classes.Add("secondary");
        next.Bind(Button.CommandProperty, new Binding("NextRoundCommand"));
        next.Bind(IsEnabledProperty, new Binding("CanGoNextRound"));

        var current = new Button { Content = "Rodada atual" };
        current.Classes.Add("ghost");
        current.Bind(Button.CommandProperty, new Binding("GoToCurrentRoundCommand"));

        var navigation = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        navigation.Children.Add(previous);
        navigation.Children.Add(roundPicker);
        navigation.Children.Add(next);
        navigation.Children.Add(current);

        var roundTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        roundTitle.Classes.Add("h3");
        roundTitle.Bind(TextBlock.TextProperty, new Binding("SelectedRoundTitle"));
        var statusText = new TextBlock { FontSize = 11, FontWeight = FontWeight.Bold };
        statusText.Bind(TextBlock.TextProperty, new Binding("SelectedRoundStatusBadge"));
        var statusBadge = new Border { Child = statusText };
        statusBadge.Classes.Add("badge");
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        titleRow.Children.Add(roundTitle);
        titleRow.Children.Add(statusBadge);

        var fixtures = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateSpacedPanel),
            ItemTemplate = new FuncDataTemplate<RoundFixtureItemViewModel>((_, _) => BuildRoundFixtureRow())
        };
        fixtures.Bind(ItemsControl.ItemsSourceProperty, new Binding("SelectedRoundFixtures"));
        // The fixture list also depends on IsShowingRoundList, independently of the card's tab
        // visibility.
        fixtures.Bind(Visual.IsVisibleProperty, new Binding("IsShowingRoundList"));

        var stack = new StackPanel { Spacing = 12 };
        stack.Children.Add(navigation);
        stack.Children.Add(titleRow);
        stack.Children.Add(fixtures);

        var card = new Border { Child = stack };
        card.Classes.Add("card");
        // Visible only while the Rodadas tab is active.
        card.Bind(Visual.IsVisibleProperty, new Binding("IsRodadasActive"));
        return card;
    }

    /// <summary>
    /// Leaders tab: a filter pill for the player's club, an empty-state message and three leader
    /// lists side by side.
    /// </summary>
    private Control BuildLeadersCard()
    {
        var onlyMyClub = new Button { HorizontalAlignment = HorizontalAlignment.Left };
        onlyMyClub.Classes.Add("tactical-pill");
        onlyMyClub.BindClass("selected", new Binding("OnlyPlayerClub"), null!);
        onlyMyClub.Bind(ContentControl.ContentProperty, new Binding("OnlyPlayerClubLabel"));
        onlyMyClub.Bind(Button.CommandProperty, new Binding("ToggleOnlyPlayerClubCommand"));

        var noStats = new TextBlock
        {
            Text = "Ainda não há estatísticas: os líderes aparecem depois da primeira rodada disputada.",
            TextWrapping = TextWrapping.Wrap
        };
        noStats.Classes.Add("subtitle");
        // The message and the lists use two separate flags from the view model, HasNoLeaderStats
        // and HasAnyLeaderStats, rather than one flag and its negation.
        noStats.Bind(Visual.IsVisibleProperty, new Binding("HasNoLeaderStats"));

        var lists = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            ColumnSpacing = 14
        };
        lists.Bind(Visual.IsVisibleProperty, new Binding("HasAnyLeaderStats"));
        // Columns 0, 1 and 2 fill the three star columns. Scorers use LeaderPlayerRowTemplate.
        // Assists and ratings build their rows with BuildLeaderPlayerRow, which is given the
        // property path of the value to show.
        lists.Children.Add(BuildLeaderList(0, "Artilharia", "TopScorers", "HasTopScorers", LeaderRowsPanelTemplate, LeaderPlayerRowTemplate));
        lists.Children.Add(BuildLeaderList(1, "Assistências", "TopAssisters", "HasTopAssisters", SecondaryLeaderRowsPanelTemplate,
            new FuncDataTemplate<LeaderPlayerRowViewModel>((_, _) => BuildLeaderPlayerRow("Assists"))));
        lists.Children.Add(BuildLeaderList(2, "Melhores notas", "TopRatedPlayers", "HasTopRatedPlayers", SecondaryLeaderRowsPanelTemplate,
            new FuncDataTemplate<LeaderPlayerRowViewModel>((_, _) => BuildLeaderPlayerRow("AverageRatingText"))));

        var stack = new StackPanel { Spacing = 12 };
        stack.Children.Add(onlyMyClub);
        stack.Children.Add(noStats);
        stack.Children.Add(lists);

        var card = new Border { Child = stack };
        card.Classes.Add("card");
        card.Bind(Visual.IsVisibleProperty, new Binding("IsLideresActive"));
        return card;
    }

    /// <summary>
    /// One leader column: a heading, the rows and a "Sem registros." line. The "!" prefix negates
    /// the flag, so the hasItemsPath "HasTopScorers" becomes "!HasTopScorers" and shows the empty
    /// line when there are no scorers.
    /// </summary>
    private static Control BuildLeaderList(int column, string title, string itemsPath, string hasItemsPath,
        ITemplate<Panel?> itemsPanel, IDataTemplate itemTemplate)
    {
        var heading = new TextBlock { Text = title };
        heading.Classes.Add("section-title");

        var rows = new ItemsControl { ItemsPanel = itemsPanel, ItemTemplate = itemTemplate };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));

        var empty = new TextBlock { Text = "Sem registros." };
        empty.Classes.Add("caption");
        empty.Bind(Visual.IsVisibleProperty, new Binding("!" + hasItemsPath));

        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(heading);
        stack.Children.Add(rows);
        stack.Children.Add(empty);

        var panel = new Border { Child = stack };
        panel.Classes.Add("surface-panel");
        // Places the panel in the grid column the caller chose.
        Grid.SetColumn(panel, column);
        return panel;
    }

    /// <summary>
    /// Match summary overlay. The card's DataContext is bound to SelectedMatchDetail, so every
    /// binding inside it resolves against that match, not the page. The overlay covers the whole
    /// page with a backdrop colour and a scroll viewer, and shows only while HasSelectedMatchDetail
    /// is true.
    /// </summary>
    private Control BuildMatchDetailModal()
    {
        var roundHeader = new TextBlock();
        roundHeader.Classes.Add("caption");
        roundHeader.Bind(TextBlock.TextProperty, new Binding("RoundHeader"));
        var derbyBadge = CreateBadge("badge-gold", "IsDerby", "Clássico", 0xFFFCD34D);
        var headerRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        headerRow.Children.Add(roundHeader);
        headerRow.Children.Add(derbyBadge);

        var score = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        score.Classes.Add("h1");
        score.Bind(TextBlock.TextProperty, new Binding("ScoreLabel"));
        Grid.SetColumn(score, 1);
        // The *,Auto,* columns keep the score in the middle with equal space on each side, with
        // home in column 0 and away in column 2.
        var scoreRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*"), ColumnSpacing = 18 };
        // nameFirst gives home as name then crest, aligned right, and away as crest then name,
        // aligned left, so both crests sit next to the score.
        scoreRow.Children.Add(CreateMatchClub("Home", 0, HorizontalAlignment.Right, nameFirst: true));
        scoreRow.Children.Add(score);
        scoreRow.Children.Add(CreateMatchClub("Away", 2, HorizontalAlignment.Left, nameFirst: false));

        var attendance = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        attendance.Classes.Add("caption");
        attendance.Bind(TextBlock.TextProperty, new Binding("AttendanceLabel"));

        var motm = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, FontWeight = FontWeight.SemiBold };
        motm.Inlines!.Add(new Run { Text = "Craque do jogo: " });
        var motmRun = new Run();
        motmRun.Bind(Run.TextProperty, new Binding("ManOfTheMatchLabel"));
        motm.Inlines.Add(motmRun);
        motm.Bind(Visual.IsVisibleProperty, new Binding("HasManOfTheMatch"));

        // Home goals use the first goal-list panel and line template in column 0; away goals use
        // the second pair in column 1.
        var homeGoals = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateFirstGoalListPanel),
            ItemTemplate = new FuncDataTemplate<MatchGoalLineViewModel>((_, _) => CreateFirstGoalLine())
        };
        homeGoals.Bind(ItemsControl.ItemsSourceProperty, new Binding("HomeGoalsList"));
        var awayGoals = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateSecondGoalListPanel),
            ItemTemplate = new FuncDataTemplate<MatchGoalLineViewModel>((_, _) => CreateSecondGoalLine())
        };
        awayGoals.Bind(ItemsControl.ItemsSourceProperty, new Binding("AwayGoalsList"));
        Grid.SetColumn(awayGoals, 1);
        var goals = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 16 };
        goals.Children.Add(homeGoals);
        goals.Children.Add(awayGoals);
        // Each detail section hides entirely when its flag (HasAnyGoals, HasStats,
        // HasTimelineEvents) is false.
        var goalsSection = CreateDetailSection("Gols", goals, "HasAnyGoals");

        var stats = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateStatListPanel),
            ItemTemplate = new FuncDataTemplate<MatchStatComparisonRowViewModel>((_, _) => CreateStatComparisonRow())
        };
        stats.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatRows"));
        var statsSection = CreateDetailSection("Estatísticas", stats, "HasStats");

        var timeline = new ItemsControl { ItemsPanel = TimelineItemsPanel, ItemTemplate = TimelineRowTemplate };
        timeline.Bind(ItemsControl.ItemsSourceProperty, new Binding("TimelineEvents"));
        var timelineSection = CreateDetailSection("Lances da partida", timeline, "HasTimelineEvents");

        var close = new Button { Content = "Fechar", HorizontalAlignment = HorizontalAlignment.Right };
        close.Classes.Add("secondary");
        // The button's DataContext is the match detail, so the close command is reached through
        // this view's DataContext, which is the page view model.
        close.Bind(Button.CommandProperty, new Binding("DataContext.CloseMatchDetailCommand") { Source = this });

        var stack = new StackPanel { Spacing = 14 };
        stack.Children.Add(headerRow);
        stack.Children.Add(scoreRow);
        stack.Children.Add(attendance);
        stack.Children.Add(motm);
        stack.Children.Add(goalsSection);
        stack.Children.Add(statsSection);
        stack.Children.Add(timelineSection);
        stack.Children.Add(close);

        var card = new Border
        {
            MaxWidth = 720,
            Padding = new Thickness(22),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = stack
        };
        card.Classes.Add("card");
        card.Bind(DataContextProperty, new Binding("SelectedMatchDetail"));

        var modal = new Border
        {
            Background = new ImmutableSolidColorBrush(0xCC050912),
            Padding = new Thickness(20),
            Child = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = card
            }
        };
        modal.Bind(Visual.IsVisibleProperty, new Binding("HasSelectedMatchDetail"));
        return modal;
    }

    /// <summary>
    /// Builds one side of the score row. The side prefix forms the binding paths, so "Home" binds
    /// HomeClubName, HomePrimaryColor, HomeSecondaryColor, HomeAbbreviation and HomeCrestFile.
    /// PackDirectory is shared by both sides. The crest is 40 units.
    /// </summary>
    private static StackPanel CreateMatchClub(string side, int column, HorizontalAlignment alignment, bool nameFirst)
    {
        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        name.Classes.Add("h3");
        name.Bind(TextBlock.TextProperty, new Binding(side + "ClubName"));

        var crest = new ClubCrestControl { CrestSize = 40 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding(side + "PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding(side + "SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding(side + "Abbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding(side + "CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            HorizontalAlignment = alignment
        };
        Grid.SetColumn(panel, column);
        panel.Children.Add(nameFirst ? name : crest);
        panel.Children.Add(nameFirst ? crest : name);
        return panel;
    }

    /// <summary>
    /// Section heading above the given body; the whole section, heading included, follows the flag
    /// at visibilityPath.
    /// </summary>
    private static Control CreateDetailSection(string title, Control body, string visibilityPath)
    {
        var heading = new TextBlock { Text = title };
        heading.Classes.Add("section-title");
        var section = new StackPanel { Spacing = 8 };
        section.Children.Add(heading);
        section.Children.Add(body);
        section.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return section;
    }
}
