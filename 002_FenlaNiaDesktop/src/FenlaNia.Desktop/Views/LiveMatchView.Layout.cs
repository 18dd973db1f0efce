/*
 * Builds the whole live match view in code, binding nearly every control to a string property path
 * on the DataContext. BuildLayout stacks four layers in one Panel: the live grid, the tactics
 * modal overlay, the post-match summary and the player detail presenter. Each layer shows or hides
 * through its own boolean binding, so switching screens never rebuilds the tree. Many builders
 * take a side of "Home" or "Away" and prefix it to the paths, so one method serves both teams. The
 * small builders at the end (Text, Caption, Banner, CommandButton, TabButton, Crest) produce the
 * bound controls used everywhere else.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

// The live match screen: scoreboard, both teams, centre tabs, playback and quick tactics; the tactics and
// substitutions modal; the post-match summary. Item templates come from the view's other pieces.
public partial class LiveMatchView
{
    /// <summary>
    /// This application-specific string format marks the drag payloads of the tactics modal, so the
    /// drag controller can tell its own drags apart from other data.
    /// </summary>
    private static readonly DataFormat<string> DraftDragPayloadFormat = DataFormat.CreateStringApplicationFormat("FenlaNia.LiveDraftEndpoint");
    /// <summary>
    /// Converts an item count into visibility: 0 gives false and 3 gives true. Used to hide the
    /// other-fixtures section while the round has no other games.
    /// </summary>
    private static readonly IValueConverter HasItems = new FuncValueConverter<int, bool>(count => count > 0);

    /// <summary>
    /// This direct property exposes the typed view model. Bindings with Source set to this view
    /// (e.g. "ViewModel.RemovePendingSubstitutionCommand") can then reach view-model commands from
    /// inside item templates, where the DataContext is the item.
    /// </summary>
    public static readonly DirectProperty<LiveMatchView, LiveMatchViewModel?> ViewModelProperty =
        AvaloniaProperty.RegisterDirect<LiveMatchView, LiveMatchViewModel?>(nameof(ViewModel), view => view.ViewModel);

    private LiveMatchViewModel? _viewModel;
    private PointerDragDropController? _draftDragDrop;

    public LiveMatchViewModel? ViewModel
    {
        get => _viewModel;
        // SetAndRaise raises the change only when the value differs, so bindings on ViewModel
        // update when the DataContext is replaced.
        private set => SetAndRaise(ViewModelProperty, ref _viewModel, value);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Any DataContext that is not a LiveMatchViewModel leaves ViewModel null, and the drag
        // callbacks then do nothing.
        ViewModel = DataContext as LiveMatchViewModel;
    }

    private void BuildLayout()
    {
        Name = "Root";
        // A new name scope is attached to this view with "Root" registered, and it is completed
        // only at the end of BuildLayout, after every layer has been added.
        var nameScope = new NameScope();
        nameScope.Register("Root", this);
        NameScope.SetNameScope(this, nameScope);
        // The status indicator template is added to the view's DataTemplates, so any matching
        // content inside the view is rendered with it.
        DataTemplates.Add(PlayerStatusIndicatorsTemplate);
        BindResource(this, BackgroundProperty, "BgCanvasBrush");

        // Three rows: the scoreboard and footer take their natural height and the body fills the
        // rest. The whole grid hides outside live mode.
        var live = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        live.Bind(IsVisibleProperty, new Binding("IsLiveMode"));
        live.Children.Add(BuildScoreboard());
        var body = BuildLiveBody();
        Grid.SetRow(body, 1);
        live.Children.Add(body);
        var footer = BuildLiveFooter();
        Grid.SetRow(footer, 2);
        live.Children.Add(footer);

        // The template builds the player detail modal only when SelectedPlayerDetail is a
        // PlayerDetailModalViewModel. Its visibility has a separate binding.
        var playerDetail = new ContentControl
        {
            ContentTemplate = new FuncDataTemplate<PlayerDetailModalViewModel>((_, _) => PlayerDetailModalTemplate.Build())
        };
        playerDetail.Bind(ContentProperty, new Binding("SelectedPlayerDetail"));
        playerDetail.Bind(IsVisibleProperty, new Binding("HasSelectedPlayerDetail"));
        // Panel children share one cell and later children draw on top, so the player detail sits
        // above the post-match summary, which sits above the tactics modal and the live screen.
        Content = new Panel { Children = { live, BuildTacticsModal(), BuildPostMatch(), playerDetail } };
        nameScope.Complete();
    }

    // ---------------- Scoreboard ----------------

    private Control BuildScoreboard()
    {
        var stack = new StackPanel();
        var stripe = new Border { Height = 5 };
        // This 5-pixel stripe takes its brush from ClubStripeBrush. The post-match summary draws
        // the same stripe.
        stripe.Bind(Border.BackgroundProperty, new Binding("ClubStripeBrush"));
        stack.Children.Add(stripe);

        // The outer columns split the spare width evenly, and the home header is right-aligned, so
        // both teams sit against the centre block of score and clock.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*"), ColumnSpacing = 18, Margin = new Thickness(20, 10) };
        grid.Children.Add(BuildTeamHeader("Home", HorizontalAlignment.Right));
        var centre = new StackPanel { Spacing = 2, HorizontalAlignment = HorizontalAlignment.Center };
        Grid.SetColumn(centre, 1);
        centre.Children.Add(Text("{0} • {1}", 12, FontWeight.SemiBold, HorizontalAlignment.Center, "CompetitionNameLabel", "RoundHeaderLabel"));
        // With a format string, Text joins the listed paths through a MultiBinding, e.g. HomeGoals
        // 2 and AwayGoals 1 render as "2  ×  1".
        var score = Text("{0}  ×  {1}", 40, FontWeight.Black, HorizontalAlignment.Center, "HomeGoals", "AwayGoals");
        score.Name = "ScoreText";
        centre.Children.Add(score);
        var clock = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center };
        clock.Children.Add(Badge(Text(null, 14, FontWeight.Bold, HorizontalAlignment.Center, "ClockDisplay"), "badge-emerald"));
        clock.Children.Add(Caption("PhaseLabel"));
        // The derby badge is a fixed text that appears only while IsDerby is true.
        var derby = Badge(new TextBlock { Text = "CLÁSSICO", FontSize = 10, FontWeight = FontWeight.Bold }, "badge-gold");
        derby.Bind(IsVisibleProperty, new Binding("IsDerby"));
        clock.Children.Add(derby);
        centre.Children.Add(clock);
        var venue = Caption("StadiumLabel");
        venue.HorizontalAlignment = HorizontalAlignment.Center;
        centre.Children.Add(venue);
        grid.Children.Add(centre);
        var away = BuildTeamHeader("Away", HorizontalAlignment.Left);
        Grid.SetColumn(away, 2);
        grid.Children.Add(away);
        stack.Children.Add(grid);

        var momentum = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 10, Margin = new Thickness(20, 0, 20, 8) };
        // The bar's value is the home share out of 100, filled in the home accent colour over an
        // away-coloured track, e.g. 60 shows 60% home colour and 40% away colour.
        var bar = new ProgressBar { Minimum = 0, Maximum = 100, Height = 6, VerticalAlignment = VerticalAlignment.Center };
        bar.Bind(ProgressBar.ValueProperty, new Binding("HomeMomentumPercent"));
        bar.Bind(ProgressBar.ForegroundProperty, new Binding("HomeAccentBrush"));
        bar.Bind(ProgressBar.BackgroundProperty, new Binding("AwayAccentBrush"));
        momentum.Children.Add(bar);
        var momentumText = Caption("MomentumSummaryText");
        Grid.SetColumn(momentumText, 1);
        momentum.Children.Add(momentumText);
        stack.Children.Add(momentum);

        var header = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Child = stack };
        BindResource(header, Border.BackgroundProperty, "BgSurfaceBrush");
        BindResource(header, Border.BorderBrushProperty, "BorderSubtleBrush");
        return header;
    }

    /// <summary>
    /// Paths are built from the side, e.g. "Away" binds AwayShortName, AwayFormationLabel,
    /// AwayPostureLabel, ShowAwayPosture and AwayGoalScorers.
    /// </summary>
    private Control BuildTeamHeader(string side, HorizontalAlignment alignment)
    {
        var crest = Crest(side, 44);
        var names = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = alignment };
        var name = Text(null, 18, FontWeight.Bold, alignment, side + "ShortName");
        BindResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        names.Children.Add(name);
        var formation = Caption(side + "FormationLabel");
        formation.HorizontalAlignment = alignment;
        names.Children.Add(formation);
        var posture = Caption(side + "PostureLabel");
        posture.HorizontalAlignment = alignment;
        posture.Bind(IsVisibleProperty, new Binding("Show" + side + "Posture"));
        names.Children.Add(posture);

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, HorizontalAlignment = alignment };
        // The home side places its names before the crest and the away side after it, so each
        // crest ends up next to the central score.
        row.Children.Add(side == "Home" ? names : crest);
        row.Children.Add(side == "Home" ? crest : names);

        var scorers = new ItemsControl { HorizontalAlignment = alignment };
        scorers.Bind(ItemsControl.ItemsSourceProperty, new Binding(side + "GoalScorers"));
        // The items panel and the scorer line template are chosen by side, which mirrors the
        // scorer lists around the centre.
        scorers.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)(side == "Home" ? ScorerTemplates.BuildHomeScorersPanel() : ScorerTemplates.BuildAwayScorersPanel()));
        scorers.ItemTemplate = new FuncDataTemplate<GoalScorerLineViewModel>((_, _) => side == "Home" ? ScorerTemplates.BuildHomeScorerLine() : ScorerTemplates.BuildAwayScorerLine());

        var panel = new StackPanel { Spacing = 6, HorizontalAlignment = alignment };
        panel.Children.Add(row);
        panel.Children.Add(scorers);
        return panel;
    }

    // ---------------- Teams and centre tabs ----------------

    private Control BuildLiveBody()
    {
        // Both team columns are fixed at 320 wide and the centre takes all remaining width.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("320,*,320"), ColumnSpacing = 14, Margin = new Thickness(16, 12) };
        grid.Children.Add(BuildTeamColumn("Home"));
        var centre = BuildCentre();
        Grid.SetColumn(centre, 1);
        grid.Children.Add(centre);
        var away = BuildTeamColumn("Away");
        Grid.SetColumn(away, 2);
        grid.Children.Add(away);
        return grid;
    }

    private Control BuildTeamColumn(string side)
    {
        var players = new ItemsControl { ItemTemplate = CreateLivePlayerRowTemplate(), ItemsPanel = PlayerStatusListPanelTemplate };
        // Each column lists its side's players on the pitch, e.g. HomePitchPlayers, inside a
        // scroll viewer under the club's short name.
        players.Bind(ItemsControl.ItemsSourceProperty, new Binding(side + "PitchPlayers"));
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,*"), RowSpacing = 8 };
        var title = Text(null, 13, FontWeight.Bold, HorizontalAlignment.Left, side + "ShortName");
        title.Classes.Add("section-title");
        grid.Children.Add(title);
        var scroll = new ScrollViewer { Content = players };
        Grid.SetRow(scroll, 1);
        grid.Children.Add(scroll);
        return Card(grid);
    }

    private Control BuildCentre()
    {
        // Rows, top to bottom: latest-event highlight, coach feedback banner, tab buttons, then
        // the tab content filling the rest.
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"), RowSpacing = 10 };

        var latest = new ContentControl { ContentTemplate = FeedEventTemplate };
        latest.Bind(ContentControl.ContentProperty, new Binding("LatestFeedEvent"));
        var goal = new TextBlock { Text = "GOOOL!", FontSize = 22, FontWeight = FontWeight.Black, HorizontalAlignment = HorizontalAlignment.Center };
        BindResource(goal, TextBlock.ForegroundProperty, "AccentGoldBrush");
        goal.Bind(IsVisibleProperty, new Binding("IsGoalHighlightActive"));
        var latestStack = new StackPanel { Spacing = 6, Children = { goal, latest } };
        // The border brush and thickness are bound so the view model can emphasise the latest
        // event. The "GOOOL!" text above it appears only while IsGoalHighlightActive is true.
        var highlight = new Border { Name = "LatestEventBorder", CornerRadius = new CornerRadius(10), Padding = new Thickness(12, 10), Child = latestStack };
        highlight.Bind(Border.BorderBrushProperty, new Binding("LatestEventBorderBrush"));
        highlight.Bind(Border.BorderThicknessProperty, new Binding("LatestEventBorderThickness"));
        BindResource(highlight, Border.BackgroundProperty, "BgCardBrush");
        grid.Children.Add(highlight);

        var feedback = Banner("CoachActionFeedback", "HasCoachActionFeedback", "banner-info");
        Grid.SetRow(feedback, 1);
        grid.Children.Add(feedback);

        var tabs = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        // Both tabs share SelectCenterTabCommand and differ only by their LiveCenterTab parameter.
        // The statistics tab takes its label from StatsTabButtonLabel instead of fixed text.
        tabs.Children.Add(TabButton("Feed ao vivo", "SelectCenterTabCommand", LiveCenterTab.Feed, "IsFeedTabActive", null));
        tabs.Children.Add(TabButton(null, "SelectCenterTabCommand", LiveCenterTab.Statistics, "IsStatsTabActive", "StatsTabButtonLabel"));
        Grid.SetRow(tabs, 2);
        grid.Children.Add(tabs);

        var feed = new ItemsControl { ItemsPanel = FeedItemsPanel, ItemTemplate = FeedEventTemplate };
        feed.Bind(ItemsControl.ItemsSourceProperty, new Binding("FeedHistory"));
        var feedScroll = new ScrollViewer { Content = feed };
        feedScroll.Bind(IsVisibleProperty, new Binding("IsFeedTabActive"));

        var stats = new StackPanel { Spacing = 10 };
        var statsHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var statsTitle = Text(null, 14, FontWeight.Bold, HorizontalAlignment.Left, "StatisticsHeaderTitle");
        statsHeader.Children.Add(statsTitle);
        var statusBadge = Badge(Text(null, 10, FontWeight.Bold, HorizontalAlignment.Center, "StatisticsStatusBadge"), "badge-gold");
        statusBadge.Bind(IsVisibleProperty, new Binding("HasStatisticsStatusBadge"));
        statsHeader.Children.Add(statusBadge);
        stats.Children.Add(statsHeader);
        stats.Children.Add(StatList());
        stats.Children.Add(OtherFixtures());
        var statsScroll = new ScrollViewer { Content = stats };
        statsScroll.Bind(IsVisibleProperty, new Binding("IsStatsTabActive"));

        // The feed and statistics scroll viewers share one Panel cell, and their bindings to
        // IsFeedTabActive and IsStatsTabActive choose which one shows.
        var tabContent = Card(new Panel { Children = { feedScroll, statsScroll } });
        Grid.SetRow(tabContent, 3);
        grid.Children.Add(tabContent);
        return grid;
    }

    /// <summary>
    /// Builds a fresh list on every call, because the live statistics tab and the post-match events
    /// tab each need their own instance and a control can have only one parent.
    /// </summary>
    private Control StatList()
    {
        var stats = new ItemsControl { ItemsPanel = StatsItemsPanel, ItemTemplate = StatRowTemplate };
        stats.Bind(ItemsControl.ItemsSourceProperty, new Binding("LiveStatRows"));
        return stats;
    }

    /// <summary>
    /// Also builds fresh controls on every call, since both the live statistics tab and the
    /// post-match summary show the other fixtures. The section hides when OtherRoundFixtures has no
    /// items.
    /// </summary>
    private Control OtherFixtures()
    {
        var panel = new StackPanel { Spacing = 6 };
        panel.Bind(IsVisibleProperty, new Binding("OtherRoundFixtures.Count") { Converter = HasItems });
        var title = new TextBlock { Text = "Outros jogos da rodada" };
        title.Classes.Add("section-title");
        panel.Children.Add(title);
        var fixtures = new ItemsControl { ItemTemplate = OtherFixtureRowTemplate, ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 6 }) };
        fixtures.Bind(ItemsControl.ItemsSourceProperty, new Binding("OtherRoundFixtures"));
        panel.Children.Add(fixtures);
        return panel;
    }

    // ---------------- Playback and quick tactics ----------------

    private Control BuildLiveFooter()
    {
        // Quick tactics wrap onto extra lines when the footer is too narrow. Each group's items
        // come from its own view-model collection.
        var quick = new WrapPanel { Orientation = Orientation.Horizontal, ItemSpacing = 14, LineSpacing = 6 };
        quick.Children.Add(Choices("Estilo", "StyleChoices", CreateStyleChoicesPanel, CreateStyleChoiceButton));
        quick.Children.Add(Choices("Intensidade", "IntensityChoices", CreateIntensityChoicesPanel, CreateIntensityChoiceButton));
        quick.Children.Add(Choices("Postura", "PostureChoices", CreatePostureChoicesPanel, CreatePostureChoiceButton));

        var playback = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        // The pause button starts empty; its content and tooltip are bound so the icon can switch
        // between pause and play.
        var pause = CommandButton(null, "TogglePausePlayCommand", "CanTogglePausePlay", "secondary");
        pause.Bind(ContentProperty, new Binding("PausePlayIcon"));
        pause.Bind(ToolTip.TipProperty, new Binding("PausePlayTooltip"));
        pause.Name = "PausePlayButton";
        playback.Children.Add(pause);
        playback.Children.Add(SpeedButton("1x", LiveMatchSpeed.Speed1x));
        playback.Children.Add(SpeedButton("2x", LiveMatchSpeed.Speed2x));
        playback.Children.Add(SpeedButton("4x", LiveMatchSpeed.Speed4x));
        playback.Children.Add(CommandButton("Pular para o fim", "SkipToEndCommand", "CanSkipToEnd", "ghost"));
        var sound = CommandButton(null, "ToggleSoundCommand", null, "ghost");
        // The sound button's text content is replaced by a TextBlock that joins the icon and the
        // label, e.g. "{icon} {label}".
        sound.Content = Text("{0} {1}", 12, FontWeight.SemiBold, HorizontalAlignment.Center, "SoundToggleIcon", "SoundToggleLabel");
        playback.Children.Add(sound);
        var speedStatus = Caption("SpeedStatusLabel");
        speedStatus.VerticalAlignment = VerticalAlignment.Center;
        speedStatus.Bind(IsVisibleProperty, new Binding("HasSpeedStatusLabel"));
        playback.Children.Add(speedStatus);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        var tactics = CommandButton(null, "OpenTacticsModalCommand", "CanOpenTacticsModal", "secondary");
        tactics.Bind(ContentProperty, new Binding("TacticsButtonText"));
        tactics.Name = "OpenTacticsButton";
        actions.Children.Add(tactics);
        // The bottom-right action has its own bindings for text, enabled state and visibility, so
        // the view model decides what it does and when it shows.
        var next = CommandButton(null, "BottomRightActionCommand", "IsBottomRightActionEnabled", "primary");
        next.Bind(ContentProperty, new Binding("BottomRightActionText"));
        next.Bind(IsVisibleProperty, new Binding("ShowBottomRightActionButton"));
        next.Name = "BottomRightActionButton";
        actions.Children.Add(next);

        var controls = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        controls.Children.Add(playback);
        Grid.SetColumn(actions, 1);
        controls.Children.Add(actions);

        var footer = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(16, 8),
            Child = new StackPanel { Spacing = 8, Children = { quick, controls } }
        };
        BindResource(footer, Border.BackgroundProperty, "BgSurfaceBrush");
        BindResource(footer, Border.BorderBrushProperty, "BorderSubtleBrush");
        return footer;
    }

    /// <summary>
    /// The panel factory runs once per items control and the button factory once per item. Each
    /// button gets the item as its DataContext, because the template accepts any object.
    /// </summary>
    private Control Choices(string label, string itemsPath, Func<StackPanel> panel, Func<Button> button)
    {
        var items = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(panel),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => button())
        };
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        var caption = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center };
        caption.Classes.Add("caption");
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { caption, items } };
    }

    private Button SpeedButton(string label, LiveMatchSpeed speed)
    {
        // Every speed button runs the same command with its LiveMatchSpeed as the parameter. The
        // "selected" class follows "Is" plus the enum name, e.g. Speed2x binds IsSpeed2x.
        var button = CommandButton(label, "SelectSpeedCommand", "CanSelectSpeed", "tactical-pill");
        button.CommandParameter = speed;
        button.BindClass("selected", new Binding("Is" + speed), null!);
        return button;
    }

    // ---------------- Tactics and substitutions modal ----------------

    private Control BuildTacticsModal()
    {
        var header = new StackPanel { Spacing = 6 };
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        titleRow.Children.Add(new TextBlock { Text = "Táticas e substituições", Classes = { "h2" } });
        titleRow.Children.Add(Badge(Text(null, 11, FontWeight.Bold, HorizontalAlignment.Center, "TacticsSubstitutionsBadgeText"), "badge"));
        header.Children.Add(titleRow);
        header.Children.Add(Banner("TacticsModalSelectionHint", "HasTacticsModalSelectionHint", "banner-info"));
        header.Children.Add(Banner("TacticsModalError", "HasTacticsModalError", "banner-danger"));

        var choices = new StackPanel { Spacing = 8 };
        // The modal's choice sections bind the Draft* collections rather than the live choices, so
        // edits stay in the draft until they are confirmed.
        choices.Children.Add(Section("Esquema", "DraftFormationChoices", ChoiceTemplates.CreateFormationPanel, ChoiceTemplates.CreateFormationButton));
        choices.Children.Add(Section("Estilo", "DraftStyleChoices", ChoiceTemplates.CreateStylePanel, ChoiceTemplates.CreateStyleButton));
        choices.Children.Add(Section("Postura", "DraftPostureChoices", ChoiceTemplates.CreatePosturePanel, ChoiceTemplates.CreatePostureButton));
        choices.Children.Add(Section("Intensidade", "DraftIntensityChoices", ChoiceTemplates.CreateTwoColumnPanel,
            () => CreateTacticalPill("IsSelected", "ViewModel.SelectDraftIntensityCommand", "Value", "Label")));

        // The slot layer has the same fixed 520×560 size as the pitch background. The style puts
        // Canvas.Left and Canvas.Top on each item's ContentPresenter, which is the panel's direct
        // child, using the item's CanvasLeft and CanvasTop.
        var slots = new ItemsControl { Width = 520, Height = 560, ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_27(null!)) };
        var slotStyle = new Style(x => x.OfType<ItemsControl>().Child().OfType<ContentPresenter>());
        slotStyle.Setters.Add(new Setter(Canvas.LeftProperty, new Binding("CanvasLeft")));
        slotStyle.Setters.Add(new Setter(Canvas.TopProperty, new Binding("CanvasTop")));
        slots.Styles.Add(slotStyle);
        slots.ItemTemplate = new FuncDataTemplate<LiveTacticsPitchSlotViewModel>((_, _) => PitchSlotTemplate.Build(this));
        slots.Bind(ItemsControl.ItemsSourceProperty, new Binding("DraftPitchSlots"));
        // The Viewbox scales the fixed-size pitch uniformly, so the slot coordinates stay in
        // 520×560 space whatever the modal's size.
        var pitch = new Viewbox
        {
            Stretch = Stretch.Uniform,
            Child = new Grid { Width = 520, Height = 560, Children = { new PitchBackgroundControl { Width = 520, Height = 560 }, slots } }
        };

        var starters = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 4 }),
            ItemTemplate = new FuncDataTemplate<LiveTacticsStarterItemViewModel>((_, _) => BuildStarterRow())
        };
        starters.Bind(ItemsControl.ItemsSourceProperty, new Binding("DraftStarterLineup"));
        var bench = new ItemsControl
        {
            Name = "DraftBench",
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_25(null!)),
            ItemTemplate = new FuncDataTemplate<LiveTacticsBenchPlayerViewModel>((_, _) => (Control)Build_26(null!))
        };
        bench.Bind(ItemsControl.ItemsSourceProperty, new Binding("DraftBenchPlayers"));
        // Pending substitutions are listed only while HasPendingSubstitutions is true. Each row
        // removes its own entry through the view model.
        var pending = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 4 }),
            ItemTemplate = new FuncDataTemplate<PendingSubstitutionItemViewModel>((_, _) => BuildPendingSubstitutionRow())
        };
        pending.Bind(ItemsControl.ItemsSourceProperty, new Binding("PendingSubstitutions"));
        var pendingSection = new StackPanel { Spacing = 6, Children = { SectionTitle("Substituições pendentes"), pending } };
        pendingSection.Bind(IsVisibleProperty, new Binding("HasPendingSubstitutions"));

        var lists = new StackPanel
        {
            Spacing = 8,
            Children = { pendingSection, SectionTitle("Titulares"), starters, SectionTitle("Banco de reservas"), bench }
        };

        // The choices column is 300 wide and the lists column 360; the pitch takes the width in
        // between.
        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("300,*,360"), ColumnSpacing = 16 };
        body.Children.Add(new ScrollViewer { Content = choices });
        Grid.SetColumn(pitch, 1);
        body.Children.Add(pitch);
        var listScroll = new ScrollViewer { Content = lists };
        Grid.SetColumn(listScroll, 2);
        body.Children.Add(listScroll);

        var summary = Caption("PendingChangesSummaryText");
        summary.VerticalAlignment = VerticalAlignment.Center;
        var cancel = CommandButton("Cancelar", "CancelTacticsModalCommand", null, "ghost");
        cancel.Name = "CancelTacticsButton";
        // Confirm can be disabled through CanConfirmTacticsModal. Cancel has no enabled binding.
        var confirm = CommandButton("Confirmar alterações", "ConfirmTacticsModalCommand", "CanConfirmTacticsModal", "primary");
        confirm.Name = "ConfirmTacticsButton";
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { cancel, confirm } };
        var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { summary } };
        Grid.SetColumn(buttons, 1);
        footer.Children.Add(buttons);

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto"), RowSpacing = 12 };
        layout.Children.Add(header);
        Grid.SetRow(body, 1);
        layout.Children.Add(body);
        Grid.SetRow(footer, 2);
        layout.Children.Add(footer);

        var card = new Border { Name = "TacticsModal", Classes = { "card" }, Margin = new Thickness(24), Padding = new Thickness(18), Child = layout };
        // The controller watches the modal card. It looks for tags that begin with the slot or
        // bench drag prefix to find the source and target keys. It starts drags only while the
        // tactics modal is open, asks the view model before each drop, and sends finished drops to
        // HandleDraftDragDrop. With a null ViewModel, the checks return false and the drop does
        // nothing.
        _draftDragDrop = new PointerDragDropController(
            card,
            DraftDragPayloadFormat,
            visual => PointerDragDropController.FindTaggedPayloadKey(
                visual,
                tag => tag.StartsWith(LiveTacticsPitchSlotViewModel.DragKeyPrefix, StringComparison.Ordinal)
                    || tag.StartsWith(LiveTacticsBenchPlayerViewModel.DragKeyPrefix, StringComparison.Ordinal)),
            (sourceKey, targetKey) => ViewModel?.HandleDraftDragDrop(sourceKey, targetKey),
            canHandleDrag: () => ViewModel?.IsTacticsModalOpen == true,
            canDrop: (sourceKey, targetKey) => ViewModel?.CanDropDraftDrag(sourceKey, targetKey) == true);

        // The overlay fills the whole view behind the card and shows only while IsTacticsModalOpen
        // is true, which covers the live screen underneath.
        var overlay = new Border { Background = new SolidColorBrush(Color.Parse("#CC030706")), Child = card };
        overlay.Bind(IsVisibleProperty, new Binding("IsTacticsModalOpen"));
        return overlay;
    }

    /// <summary>
    /// Works like Choices, but puts a section title above the items instead of a caption beside
    /// them.
    /// </summary>
    private Control Section(string title, string itemsPath, Func<Panel> panel, Func<Button> button)
    {
        var items = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(panel),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => button())
        };
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        return new StackPanel { Spacing = 4, Children = { SectionTitle(title), items } };
    }

    private Control BuildPendingSubstitutionRow()
    {
        var text = Text(null, 11.5, FontWeight.SemiBold, HorizontalAlignment.Left, "SummaryText");
        text.TextWrapping = TextWrapping.Wrap;
        text.VerticalAlignment = VerticalAlignment.Center;
        var remove = new Button { Content = "Remover", Classes = { "ghost" }, Padding = new Thickness(8, 3) };
        // The row's DataContext is the pending item. The command is reached through this view's
        // ViewModel, and the empty Binding passes the item itself as the command parameter.
        remove.Bind(Button.CommandProperty, new Binding("ViewModel.RemovePendingSubstitutionCommand") { Source = this });
        remove.Bind(Button.CommandParameterProperty, new Binding());
        Grid.SetColumn(remove, 1);
        var row = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(8, 5),
            Child = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8, Children = { text, remove } }
        };
        BindResource(row, Border.BackgroundProperty, "BgCardBrush");
        BindResource(row, Border.BorderBrushProperty, "BorderSubtleBrush");
        return row;
    }

    // ---------------- Post-match summary ----------------

    private Control BuildPostMatch()
    {
        var score = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16, HorizontalAlignment = HorizontalAlignment.Center };
        score.Children.Add(Crest("Home", 52));
        score.Children.Add(Text(null, 20, FontWeight.Bold, HorizontalAlignment.Right, "HomeShortName"));
        var result = Text("{0}  ×  {1}", 40, FontWeight.Black, HorizontalAlignment.Center, "HomeGoals", "AwayGoals");
        result.Name = "FinalScoreText";
        score.Children.Add(result);
        score.Children.Add(Text(null, 20, FontWeight.Bold, HorizontalAlignment.Left, "AwayShortName"));
        score.Children.Add(Crest("Away", 52));
        // Every element of the final-score row is centred vertically, so the crests, names and
        // score line up on one axis.
        foreach (var child in score.Children)
        {
            child.VerticalAlignment = VerticalAlignment.Center;
        }

        var header = new StackPanel { Spacing = 6 };
        var title = Text("Fim de jogo • {0} • {1}", 12, FontWeight.SemiBold, HorizontalAlignment.Center, "CompetitionNameLabel", "RoundHeaderLabel");
        header.Children.Add(title);
        header.Children.Add(score);
        // Two equal columns hold the home and away scorer lists. ScorerList aligns them towards
        // each other.
        var scorers = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 40 };
        scorers.Children.Add(ScorerList("Home"));
        var awayScorers = ScorerList("Away");
        Grid.SetColumn(awayScorers, 1);
        scorers.Children.Add(awayScorers);
        header.Children.Add(scorers);
        header.Children.Add(Banner("PostMatchRoundBannerText", "HasPostMatchRoundBanner", "banner-success"));

        var tabs = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, HorizontalAlignment = HorizontalAlignment.Center };
        tabs.Children.Add(TabButton("Resumo", "SelectPostMatchTabCommand", PostMatchTab.Summary, "IsPostMatchSummaryTabActive", null));
        tabs.Children.Add(TabButton("Narração e números", "SelectPostMatchTabCommand", PostMatchTab.EventsAndStats, "IsPostMatchEventsTabActive", null));

        // Summary tab: man of the match and the gate, player ratings of both teams, the round's results.
        var motm = new StackPanel { Spacing = 4 };
        motm.Children.Add(SectionTitle("Craque do jogo"));
        // Shows the man of the match's name, position and club abbreviation in one line. The
        // section hides when HasManOfTheMatch is false.
        var motmName = Text("★ {0} ({1}, {2})", 15, FontWeight.Bold, HorizontalAlignment.Left, "ManOfTheMatchName", "ManOfTheMatchPosition", "ManOfTheMatchClubAbbreviation");
        motm.Children.Add(motmName);
        motm.Children.Add(Text("Nota {0} • {1}", 12, FontWeight.Normal, HorizontalAlignment.Left, "ManOfTheMatchRatingText", "ManOfTheMatchStatsSummary"));
        motm.Bind(IsVisibleProperty, new Binding("HasManOfTheMatch"));
        // The first summary column combines the man of the match, attendance, ticket revenue and a
        // separate instance of the other-fixtures section.
        var gate = new StackPanel { Spacing = 4, Children = { motm, Caption("PostMatchAttendanceLabel"), Caption("PostMatchTicketRevenueLabel"), OtherFixtures() } };

        var summary = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*"), ColumnSpacing = 14 };
        summary.Children.Add(Card(new ScrollViewer { Content = gate }));
        var homeRatings = Ratings("Home");
        Grid.SetColumn(homeRatings, 1);
        summary.Children.Add(homeRatings);
        var awayRatings = Ratings("Away");
        Grid.SetColumn(awayRatings, 2);
        summary.Children.Add(awayRatings);
        // The summary and events grids share one content cell, and the two tab flags choose which
        // one shows.
        summary.Bind(IsVisibleProperty, new Binding("IsPostMatchSummaryTabActive"));

        // Events tab: the match narration and the final numbers.
        var feed = new ItemsControl { ItemsPanel = FeedItemsPanel, ItemTemplate = FeedEventTemplate };
        feed.Bind(ItemsControl.ItemsSourceProperty, new Binding("FeedHistory"));
        var last = new ContentControl { ContentTemplate = FeedEventTemplate };
        last.Bind(ContentControl.ContentProperty, new Binding("LatestFeedEvent"));
        var events = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 14 };
        events.Children.Add(Card(new ScrollViewer { Content = new StackPanel { Spacing = 6, Children = { last, feed } } }));
        var numbers = Card(new ScrollViewer { Content = StatList() });
        Grid.SetColumn(numbers, 1);
        events.Children.Add(numbers);
        events.Bind(IsVisibleProperty, new Binding("IsPostMatchEventsTabActive"));

        var championship = CommandButton("Ver campeonato", "GoToChampionshipCommand", null, "secondary");
        var dashboard = CommandButton("Continuar", "ContinueToDashboardCommand", null, "primary");
        dashboard.Name = "ContinueToDashboardButton";
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { championship, dashboard } };

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"), RowSpacing = 12, Margin = new Thickness(20, 14) };
        layout.Children.Add(header);
        Grid.SetRow(tabs, 1);
        layout.Children.Add(tabs);
        var content = new Panel { Children = { summary, events } };
        Grid.SetRow(content, 2);
        layout.Children.Add(content);
        Grid.SetRow(buttons, 3);
        layout.Children.Add(buttons);

        // The stripe is added after the layout in the same Panel, so it draws along the top edge
        // over the layout.
        var stripe = new Border { Height = 5, VerticalAlignment = VerticalAlignment.Top };
        stripe.Bind(Border.BackgroundProperty, new Binding("ClubStripeBrush"));
        var postMatch = new Panel { Name = "PostMatchSummary", Children = { layout, stripe } };
        // The post-match layer shows only while IsPostMatch is true, independently of IsLiveMode
        // on the live grid.
        postMatch.Bind(IsVisibleProperty, new Binding("IsPostMatch"));
        return postMatch;
    }

    private Control Ratings(string side)
    {
        var list = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildPlayerRatingsPanel),
            ItemTemplate = new FuncDataTemplate<PostMatchPlayerRatingViewModel>((_, _) => BuildPlayerRatingRow())
        };
        // Binds the side's final ratings list, e.g. HomeFinalRatings, under a title with that
        // side's short name.
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding(side + "FinalRatings"));
        var title = Text("Notas • {0}", 13, FontWeight.Bold, HorizontalAlignment.Left, side + "ShortName");
        title.Classes.Add("section-title");
        return Card(new ScrollViewer { Content = new StackPanel { Spacing = 8, Children = { title, list } } });
    }

    private Control ScorerList(string side)
    {
        // Home scorers are right-aligned and away scorers left-aligned, so both lists lean towards
        // the centre of the post-match header.
        var scorers = new ItemsControl { HorizontalAlignment = side == "Home" ? HorizontalAlignment.Right : HorizontalAlignment.Left };
        scorers.Bind(ItemsControl.ItemsSourceProperty, new Binding(side + "GoalScorers"));
        scorers.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)ScorerTemplates.BuildCompactPanel());
        scorers.ItemTemplate = new FuncDataTemplate<GoalScorerLineViewModel>((_, _) => side == "Home" ? ScorerTemplates.BuildHomeScorerLine() : ScorerTemplates.BuildAwayScorerLine());
        return scorers;
    }

    // ---------------- Small builders ----------------

    private static TextBlock Text(string? format, double size, FontWeight weight, HorizontalAlignment alignment, params string[] paths)
    {
        // Every text made here trims with an ellipsis instead of wrapping.
        var text = new TextBlock { FontSize = size, FontWeight = weight, HorizontalAlignment = alignment, TextTrimming = TextTrimming.CharacterEllipsis };
        // Without a format, only the first path is bound and any further paths are ignored.
        if (format is null)
        {
            text.Bind(TextBlock.TextProperty, new Binding(paths[0]));
        }
        else
        {
            // With a format, each path in order feeds the matching placeholder of the
            // MultiBinding.
            var multi = new MultiBinding { StringFormat = format };
            foreach (var path in paths)
            {
                multi.Bindings.Add(new Binding(path));
            }

            text.Bind(TextBlock.TextProperty, multi);
        }

        return text;
    }

    private static TextBlock Caption(string path)
    {
        // Captions wrap instead of trimming, unlike text from Text, and take their look from the
        // "caption" class.
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.Classes.Add("caption");
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    private static TextBlock SectionTitle(string title) => new() { Text = title, Classes = { "section-title" } };

    private static Border Badge(Control child, string styleClass) =>
        new() { Classes = { styleClass }, Padding = new Thickness(8, 2), VerticalAlignment = VerticalAlignment.Center, Child = child };

    /// <summary>
    /// A banner shows its caption only while the visiblePath property is true, with styleClass
    /// (info, danger, success) setting its look.
    /// </summary>
    private static Border Banner(string textPath, string visiblePath, string styleClass)
    {
        var banner = new Border { Classes = { styleClass }, Padding = new Thickness(10, 6), Child = Caption(textPath) };
        banner.Bind(IsVisibleProperty, new Binding(visiblePath));
        return banner;
    }

    private static Border Card(Control child) => new() { Classes = { "card" }, Padding = new Thickness(12), Child = child };

    private static Button CommandButton(string? content, string commandPath, string? enabledPath, string styleClass)
    {
        // A null content leaves the button empty so callers can bind or set the content
        // afterwards.
        var button = new Button { Content = content, Classes = { styleClass }, VerticalAlignment = VerticalAlignment.Center };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        // Without an enabledPath, IsEnabled is left unbound on this button.
        if (enabledPath is not null)
        {
            button.Bind(IsEnabledProperty, new Binding(enabledPath));
        }

        return button;
    }

    private static Button TabButton(string? label, string commandPath, object parameter, string activePath, string? labelPath)
    {
        // Tab buttons use the filter-chip style. The "active" class follows activePath, and
        // labelPath, when given, replaces the fixed label with a bound one.
        var button = CommandButton(label, commandPath, null, "filter-chip");
        button.CommandParameter = parameter;
        button.BindClass("active", new Binding(activePath), null!);
        if (labelPath is not null)
        {
            button.Bind(ContentProperty, new Binding(labelPath));
        }

        return button;
    }

    private ClubCrestControl Crest(string side, double size)
    {
        // The crest is square at the given size.
        var crest = new ClubCrestControl { CrestSize = size, Width = size, Height = size, VerticalAlignment = VerticalAlignment.Center };
        // Colours, abbreviation and crest file come from side-prefixed paths, e.g. HomeCrestFile.
        // PackDirectory is shared by both sides.
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding(side + "PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding(side + "SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding(side + "Abbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding(side + "CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        return crest;
    }
}
