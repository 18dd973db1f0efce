/*
 * Builds the game's main shell in code: a header, a sidebar of section buttons, a content area
 * whose section hosts and full-screen hosts are shown by view-model flags, and two confirmation
 * overlays, all bound by property name to the data context. Controls that later code must find are
 * registered in one NameScope attached to the view. When the incomplete-bench confirmation asks
 * for focus, the view looks up the target button in that scope and focuses it on a later
 * dispatcher turn. While the scope or the button is not yet available, it retries every 50 ms
 * through a DispatcherTimer. Visibility, data-context, attachment and template events all re-run
 * that focus check, and unloading stops it.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ShellView : UserControl
{
    // The incomplete bench confirmation lives in the shell overlay.
    private DispatcherTimer? incompleteBenchFocusRetryTimer;
    /// <summary>
    /// Measures how long focus retries have been running. The first retry creates it and
    /// CancelFocusRetry discards it, so the 5-second limit counts from the first retry of a series.
    /// </summary>
    private System.Diagnostics.Stopwatch? incompleteBenchFocusRetryStopwatch;
    /// <summary>
    /// Name scope in which focus targets are looked up. It stays null until
    /// UpdateBenchConfirmationSubscription finds one, and is cleared on detach or unload so that a
    /// later attach looks it up again.
    /// </summary>
    private INameScope? subscribedNameScope;
    /// <summary>
    /// Set by OnUnloaded; once true, ApplyBenchConfirmationFocusRequest and its posted callback
    /// return without doing anything.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Order matters here: the controls and their NameScope must exist before the overlay is looked
    /// up by name. The final UpdateBenchConfirmationSubscription call picks up the scope even when
    /// no DataContext change ever follows.
    /// </summary>
    public ShellView()
    {
        InitializeComponent();
        // Showing or hiding the bench overlay re-runs the focus check, so a pending focus request
        // is served as soon as the overlay appears. The "!" relies on CreateIncompleteBenchOverlay
        // having registered this name.
        this.FindControl<Border>("IncompleteBenchConfirmationOverlay")!.PropertyChanged += (_, e) =>
        {
            if (e.Property == IsVisibleProperty)
            {
                ApplyBenchConfirmationFocusRequest();
            }
        };
        AttachedToVisualTree += OnAttachedToVisualTree;
        DetachedFromVisualTree += OnDetachedFromVisualTree;
        // Both this handler and OnDataContextChanged call UpdateBenchConfirmationSubscription; the
        // second call is cheap because the method returns at once when the scope is unchanged.
        this.DataContextChanged += (_, _) => UpdateBenchConfirmationSubscription();
        UpdateBenchConfirmationSubscription();
    }

    /// <summary>
    /// Builds the whole tree into one Panel, where children share a cell and later ones draw on
    /// top: the overlays cover the main layout, and the three screen hosts cover both. Named
    /// controls go into a fresh scope that is then attached to this view and completed, after which
    /// FindControl and the focus lookups can resolve them.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        var root = new Panel();
        Content = root;

        root.Children.Add(CreateMainLayout());
        root.Children.Add(CreateIncompleteBenchOverlay(nameScope));
        root.Children.Add(CreateUnavailableStartersOverlay(nameScope));
        root.Children.Add(CreateScreenHost("ActivePreMatch", "IsPreMatchActive"));
        root.Children.Add(CreateScreenHost("ActiveLiveMatch", "IsLiveMatchActive"));
        root.Children.Add(CreateScreenHost("ActiveSeasonTransition", "IsSeasonTransitionActive"));

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Returns null when there is no running Application, the key is not found, or the resource is
    /// not a brush; the property is then left at its default.
    /// </summary>
    private static IBrush? FindBrush(string key) =>
        Application.Current?.FindResource(key) as IBrush;

    /// <summary>
    /// Setting Name alone does not make the control findable; registering it in the scope is what
    /// lets FindControl and INameScope.Find return it.
    /// </summary>
    private static void RegisterName(INameScope nameScope, StyledElement element, string name)
    {
        element.Name = name;
        nameScope.Register(name, element);
    }

    /// <summary>
    /// Lays out a header row above a body whose first column is fixed at 236 pixels for the
    /// sidebar. The whole layout hides while IsShellVisible is false.
    /// </summary>
    private static Control CreateMainLayout()
    {
        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        layout.Bind(Visual.IsVisibleProperty, new Binding("IsShellVisible"));

        var header = CreateHeader();
        Grid.SetRow(header, 0);
        layout.Children.Add(header);

        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("236,*") };
        Grid.SetRow(body, 1);
        layout.Children.Add(body);

        var sidebar = CreateSidebar();
        Grid.SetColumn(sidebar, 0);
        body.Children.Add(sidebar);

        // Row 0 holds the status banner. Every section host places itself in row 1, so all seven
        // overlap and each shows only while its own flag is true.
        var sections = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        Grid.SetColumn(sections, 1);
        body.Children.Add(sections);

        // The banner appears only while HasStatusFeedback is true, and its width is capped at 1040
        // pixels.
        var banner = new Border
        {
            Margin = new Thickness(28, 24, 28, 0),
            MaxWidth = 1040
        };
        banner.Classes.Add("banner-info");
        Grid.SetRow(banner, 0);
        banner.Bind(Visual.IsVisibleProperty, new Binding("HasStatusFeedback"));
        var bannerText = new TextBlock
        {
            Foreground = Brush.Parse("#BAE6FD"),
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        bannerText.Bind(TextBlock.TextProperty, new Binding("StatusFeedback"));
        banner.Child = bannerText;
        sections.Children.Add(banner);

        // Each pair names the view-model flag that shows the host and the property the host
        // presents; for example, IsMercadoActive true shows the content of Market.
        sections.Children.Add(CreateSectionHost("IsPainelActive", "Dashboard"));
        sections.Children.Add(CreateSectionHost("IsElencoActive", "SquadAndTactics"));
        sections.Children.Add(CreateSectionHost("IsCampeonatoActive", "Championship"));
        sections.Children.Add(CreateSectionHost("IsMercadoActive", "Market"));
        sections.Children.Add(CreateSectionHost("IsFinancasActive", "Finances"));
        sections.Children.Add(CreateSectionHost("IsNoticiasActive", "NewsCenter"));
        sections.Children.Add(CreateSectionHost("IsHistoricoActive", "History"));

        return layout;
    }

    /// <summary>
    /// A 5-pixel stripe bound to the club brush sits above a five-column bar: club identity, season
    /// and manager, cash balance, next match and the primary action button. Only column 1 is
    /// star-sized, so it takes the leftover width.
    /// </summary>
    private static Control CreateHeader()
    {
        var header = new Border
        {
            Background = FindBrush("BgSurfaceBrush"),
            BorderBrush = FindBrush("BorderSubtleBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };

        var stack = new StackPanel();
        header.Child = stack;

        var stripe = new Border { Height = 5 };
        stripe.Bind(Border.BackgroundProperty, new Binding("ClubStripeBrush"));
        stack.Children.Add(stripe);

        var bar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto"),
            Margin = new Thickness(20, 12),
            ColumnSpacing = 22
        };
        stack.Children.Add(bar);

        var club = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(club, 0);
        bar.Children.Add(club);

        // The crest takes its colours, abbreviation, crest file and pack directory from the data
        // context.
        var crest = new ClubCrestControl { CrestSize = 42 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("ClubPrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("ClubSecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("ClubAbbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("ClubCrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        club.Children.Add(crest);

        var clubText = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 1 };
        club.Children.Add(clubText);

        var clubName = new TextBlock
        {
            FontSize = 17,
            FontWeight = FontWeight.Bold,
            Foreground = FindBrush("TextPrimaryBrush")
        };
        clubName.Bind(TextBlock.TextProperty, new Binding("ClubFullName"));
        clubText.Children.Add(clubName);

        var clubSubtitle = new TextBlock();
        clubSubtitle.Bind(TextBlock.TextProperty, new Binding("CareerName"));
        clubSubtitle.Classes.Add("caption");
        clubText.Children.Add(clubSubtitle);

        var round = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        Grid.SetColumn(round, 1);
        bar.Children.Add(round);

        var roundText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = FindBrush("TextPrimaryBrush")
        };
        roundText.Bind(TextBlock.TextProperty, new Binding("SeasonAndRoundLabel"));
        round.Children.Add(roundText);

        // The coach line joins a fixed label Run with a Run bound to ManagerName, so only the name
        // part changes.
        var coach = new TextBlock();
        coach.Classes.Add("caption");
        coach.Inlines!.Add(new Run("Técnico: "));
        coach.Inlines.Add(" ");
        var coachName = new Run();
        coachName.Bind(Run.TextProperty, new Binding("ManagerName"));
        coach.Inlines.Add(coachName);
        round.Children.Add(coach);

        var cash = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 1 };
        Grid.SetColumn(cash, 2);
        bar.Children.Add(cash);

        var cashLabel = new TextBlock { Text = "Saldo em caixa" };
        cashLabel.Classes.Add("caption");
        cash.Children.Add(cashLabel);

        var cashValue = new TextBlock { FontSize = 15, FontWeight = FontWeight.Bold };
        cashValue.Bind(TextBlock.TextProperty, new Binding("BalanceDisplay"));
        cashValue.Bind(TextBlock.ForegroundProperty, new Binding("BalanceTextBrush"));
        cash.Children.Add(cashValue);

        var nextMatch = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        Grid.SetColumn(nextMatch, 3);
        bar.Children.Add(nextMatch);

        var nextMatchHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        nextMatch.Children.Add(nextMatchHeader);

        var nextMatchLabel = new TextBlock { Text = "Próximo jogo" };
        nextMatchLabel.Classes.Add("caption");
        nextMatchHeader.Children.Add(nextMatchLabel);

        // The derby badge is visible only while IsNextMatchDerby is true.
        var derbyBadge = new Border { Padding = new Thickness(6, 1) };
        derbyBadge.Classes.Add("badge-gold");
        derbyBadge.Bind(Visual.IsVisibleProperty, new Binding("IsNextMatchDerby"));
        derbyBadge.Child = new TextBlock
        {
            Text = "Clássico",
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#FCD34D")
        };
        nextMatchHeader.Children.Add(derbyBadge);

        var nextMatchText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = FindBrush("TextPrimaryBrush")
        };
        nextMatchText.Bind(TextBlock.TextProperty, new Binding("NextMatchLabel"));
        nextMatch.Children.Add(nextMatchText);

        // Both the button text and the command come from the data context, so the label can change
        // while the button still invokes PlayRoundCommand.
        var continueButton = new Button { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(continueButton, 4);
        continueButton.Classes.Add("primary");
        continueButton.Bind(ContentControl.ContentProperty, new Binding("PrimaryActionButtonText"));
        continueButton.Bind(Button.CommandProperty, new Binding("PlayRoundCommand"));
        bar.Children.Add(continueButton);

        return header;
    }

    /// <summary>
    /// Navigation buttons go in the star row and the footer in the auto row, so the save status,
    /// save button and main-menu button stay at the bottom of the sidebar.
    /// </summary>
    private static Control CreateSidebar()
    {
        var sidebar = new Border
        {
            Background = FindBrush("BgSurfaceBrush"),
            BorderBrush = FindBrush("BorderSubtleBrush"),
            BorderThickness = new Thickness(0, 0, 1, 0),
            Padding = new Thickness(14, 16)
        };

        var layout = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
        sidebar.Child = layout;

        var navigation = new StackPanel { Spacing = 6 };
        Grid.SetRow(navigation, 0);
        layout.Children.Add(navigation);

        navigation.Children.Add(CreateNavButton("IsPainelActive", ShellSection.Painel, new TextBlock { Text = "Painel" }));
        navigation.Children.Add(CreateNavButton("IsElencoActive", ShellSection.ElencoETatica, new TextBlock { Text = "Elenco & Tática" }));
        navigation.Children.Add(CreateNavButton("IsCampeonatoActive", ShellSection.Campeonato, new TextBlock { Text = "Campeonato" }));

        // Market entry: the label takes the star column and wraps, while the offers icon and the
        // window status dot sit in two auto columns to its right.
        var marketContent = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        marketContent.Children.Add(new TextBlock
        {
            Text = "Mercado de Transferências",
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        });

        // The icon's visibility uses the nested path Market.HasIncomingOffers. Its tooltip and
        // automation name carry the same text, so screen readers announce what the icon shows.
        var offersIcon = new PathIcon
        {
            Width = 14,
            Height = 14,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = FindBrush("AccentGoldBrush"),
            Data = Geometry.Parse("M 12,22 A 2,2 0 0 0 14,20 H 10 A 2,2 0 0 0 12,22 Z M 18,16 V 11 A 6,6 0 0 0 13,5.1 V 4 A 1,1 0 0 0 11,4 V 5.1 A 6,6 0 0 0 6,11 V 16 L 4,18 V 19 H 20 V 18 Z")
        };
        Grid.SetColumn(offersIcon, 1);
        offersIcon.Bind(Visual.IsVisibleProperty, new Binding("Market.HasIncomingOffers"));
        ToolTip.SetTip(offersIcon, "Propostas recebidas pendentes");
        AutomationProperties.SetAccessibilityView(offersIcon, AccessibilityView.Content);
        AutomationProperties.SetName(offersIcon, "Propostas recebidas pendentes");
        marketContent.Children.Add(offersIcon);

        // The dot's fill, tooltip and accessible name are all bound, so the view model decides
        // both its colour and how the market window state is described.
        var marketStatus = new Ellipse
        {
            Width = 10,
            Height = 10,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(marketStatus, 2);
        marketStatus.Bind(Shape.FillProperty, new Binding("MarketWindowIndicatorBrush"));
        marketStatus.Bind(ToolTip.TipProperty, new Binding("MarketWindowTooltip"));
        marketStatus.Bind(AutomationProperties.NameProperty, new Binding("MarketWindowAccessibleName"));
        marketContent.Children.Add(marketStatus);

        navigation.Children.Add(CreateNavButton("IsMercadoActive", ShellSection.Mercado, marketContent));
        navigation.Children.Add(CreateNavButton("IsFinancasActive", ShellSection.Financas, new TextBlock { Text = "Finanças" }));

        var newsContent = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        newsContent.Children.Add(new TextBlock
        {
            Text = "Notícias",
            VerticalAlignment = VerticalAlignment.Center
        });

        // The unread badge is shown while HasUnreadNews is true and displays UnreadNewsCount.
        var newsBadge = new Border { Padding = new Thickness(6, 2) };
        Grid.SetColumn(newsBadge, 1);
        newsBadge.Classes.Add("badge-gold");
        newsBadge.Bind(Visual.IsVisibleProperty, new Binding("HasUnreadNews"));
        var newsCount = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#FCD34D")
        };
        newsCount.Bind(TextBlock.TextProperty, new Binding("UnreadNewsCount"));
        newsBadge.Child = newsCount;
        newsContent.Children.Add(newsBadge);

        navigation.Children.Add(CreateNavButton("IsNoticiasActive", ShellSection.Noticias, newsContent));
        // A plain string also works as content; the Button displays it as text.
        navigation.Children.Add(CreateNavButton("IsHistoricoActive", ShellSection.Historico, "Histórico"));

        var footer = new StackPanel { Spacing = 8 };
        Grid.SetRow(footer, 1);
        layout.Children.Add(footer);

        footer.Children.Add(new Border
        {
            Height = 1,
            Background = FindBrush("BorderSubtleBrush"),
            Margin = new Thickness(0, 0, 0, 4)
        });

        var saveStatus = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(4, 0)
        };
        saveStatus.Bind(TextBlock.TextProperty, new Binding("LastSavedLabel"));
        saveStatus.Classes.Add("caption");
        footer.Children.Add(saveStatus);

        var saveButton = new Button
        {
            Content = "Salvar",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        saveButton.Classes.Add("secondary");
        saveButton.Bind(Button.CommandProperty, new Binding("SaveCareerCommand"));
        footer.Children.Add(saveButton);

        var menuButton = new Button
        {
            Content = "Menu Inicial",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        menuButton.Classes.Add("ghost");
        menuButton.Bind(Button.CommandProperty, new Binding("ReturnToMainMenuCommand"));
        footer.Children.Add(menuButton);

        return sidebar;
    }

    /// <summary>
    /// Every nav button uses the same NavigateToCommand and is told apart only by CommandParameter.
    /// The "active" style class follows the bound flag; for example, IsFinancasActive true marks
    /// the Finanças button.
    /// </summary>
    private static Button CreateNavButton(string selectedPath, ShellSection section, object content)
    {
        var button = new Button();
        button.Classes.Add("nav-item");
        button.BindClass("active", new Binding(selectedPath), null!);
        button.Bind(Button.CommandProperty, new Binding("NavigateToCommand"));
        button.CommandParameter = section;
        button.Content = content;
        return button;
    }

    /// <summary>
    /// The Panel wrapper carries the visibility binding, and the ContentControl inside it shows
    /// whatever the content property holds.
    /// </summary>
    private static Control CreateSectionHost(string visiblePath, string contentPath)
    {
        var host = new Panel();
        Grid.SetRow(host, 1);
        host.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));

        var presenter = new ContentControl();
        presenter.Bind(ContentControl.ContentProperty, new Binding(contentPath));
        host.Children.Add(presenter);

        return host;
    }

    /// <summary>
    /// Unlike CreateSectionHost, this takes the content path first and the visibility path second.
    /// It sets no grid row, so the presenter fills the root Panel.
    /// </summary>
    private static Control CreateScreenHost(string contentPath, string visiblePath)
    {
        var presenter = new ContentControl();
        presenter.Bind(ContentControl.ContentProperty, new Binding(contentPath));
        presenter.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return presenter;
    }

    /// <summary>
    /// Shared frame for both confirmation dialogs: a full-size backdrop registered as overlayName
    /// and bound to visiblePath, wrapping a centred card up to 560 pixels wide registered as
    /// cardName. The badge is added to content before it is returned, so anything the caller adds
    /// appears below it.
    /// </summary>
    private static Border CreateOverlay(
        INameScope nameScope,
        string overlayName,
        string cardName,
        string visiblePath,
        string badgeText,
        out StackPanel content)
    {
        var overlay = new Border();
        RegisterName(nameScope, overlay, overlayName);
        overlay.Background = Brush.Parse("#CC050912");
        overlay.Padding = new Thickness(24);
        overlay.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));

        var card = new Border();
        RegisterName(nameScope, card, cardName);
        card.Classes.Add("card");
        card.MaxWidth = 560;
        card.HorizontalAlignment = HorizontalAlignment.Center;
        card.VerticalAlignment = VerticalAlignment.Center;
        card.BorderBrush = FindBrush("AccentGoldBrush");
        card.BorderThickness = new Thickness(1.5);
        card.CornerRadius = new CornerRadius(14);
        card.Padding = new Thickness(24);
        overlay.Child = card;

        content = new StackPanel { Spacing = 14 };
        card.Child = content;

        var badge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(8, 3)
        };
        badge.Classes.Add("badge-gold");
        badge.Child = new TextBlock
        {
            Text = badgeText,
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#FCD34D")
        };
        content.Children.Add(badge);

        return overlay;
    }

    /// <summary>
    /// Creates a text block registered under name, whose text is bound to textPath.
    /// </summary>
    private static TextBlock CreateNamedText(INameScope nameScope, string name, string textPath)
    {
        var text = new TextBlock();
        RegisterName(nameScope, text, name);
        text.Bind(TextBlock.TextProperty, new Binding(textPath));
        return text;
    }

    /// <summary>
    /// Frames a text block in a bordered, rounded box; the overlays use it for their summary and
    /// list text.
    /// </summary>
    private static Border CreateDetailsBox(TextBlock text)
    {
        return new Border
        {
            Background = FindBrush("BgSurfaceBrush"),
            BorderBrush = FindBrush("BorderSubtleBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 10),
            Child = text
        };
    }

    /// <summary>
    /// Returns an empty right-aligned row; callers add buttons from left to right in display order.
    /// </summary>
    private static StackPanel CreateOverlayActions()
    {
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 10,
            Margin = new Thickness(0, 4, 0, 0)
        };
    }

    /// <summary>
    /// Creates a button registered under name, styled by styleClass, with fixed text and its
    /// command bound to commandPath.
    /// </summary>
    private static Button CreateNamedButton(INameScope nameScope, string name, string styleClass, string content, string commandPath)
    {
        var button = new Button();
        RegisterName(nameScope, button, name);
        button.Classes.Add(styleClass);
        button.Content = content;
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Dialog shown while IsIncompleteBenchConfirmationOpen is true. The name
    /// ContinueWithIncompleteBenchButton must match the string TryFindConfirmationFocusTarget uses
    /// for the Continue action; otherwise that focus request keeps retrying.
    /// </summary>
    private static Control CreateIncompleteBenchOverlay(INameScope nameScope)
    {
        var overlay = CreateOverlay(
            nameScope,
            "IncompleteBenchConfirmationOverlay",
            "IncompleteBenchConfirmationCard",
            "IsIncompleteBenchConfirmationOpen",
            "BANCO INCOMPLETO",
            out var content);

        var title = CreateNamedText(nameScope, "IncompleteBenchTitleText", "IncompleteBenchTitle");
        title.Classes.Add("h2");
        title.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(title);

        var message = CreateNamedText(nameScope, "IncompleteBenchMessageText", "IncompleteBenchMessage");
        message.FontSize = 14;
        message.Foreground = FindBrush("TextPrimaryBrush");
        message.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(message);

        var summary = CreateNamedText(nameScope, "IncompleteBenchSummaryText", "IncompleteBenchSummary");
        summary.Classes.Add("subtitle");
        summary.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(CreateDetailsBox(summary));

        var actions = CreateOverlayActions();
        // The review button is added first, so it sits to the left of the continue button.
        actions.Children.Add(CreateNamedButton(nameScope, "ReviewLineupButton", "primary", "Revisar escalação", "ReviewLineupAfterIncompleteBenchWarningCommand"));
        actions.Children.Add(CreateNamedButton(nameScope, "ContinueWithIncompleteBenchButton", "secondary", "Continuar com banco incompleto", "ContinueWithIncompleteBenchCommand"));
        content.Children.Add(actions);

        return overlay;
    }

    /// <summary>
    /// Built like the bench dialog. The bench warning and the automatic-substitution button each
    /// hide when their own flag is false; once that button is hidden, only the review button
    /// remains.
    /// </summary>
    private static Control CreateUnavailableStartersOverlay(INameScope nameScope)
    {
        var overlay = CreateOverlay(
            nameScope,
            "UnavailableStartersConfirmationOverlay",
            "UnavailableStartersConfirmationCard",
            "IsUnavailableStartersConfirmationOpen",
            "TITULARES INDISPONÍVEIS",
            out var content);

        var title = CreateNamedText(nameScope, "UnavailableStartersTitleText", "UnavailableStartersTitle");
        title.Classes.Add("h2");
        title.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(title);

        var message = CreateNamedText(nameScope, "UnavailableStartersMessageText", "UnavailableStartersMessage");
        message.FontSize = 14;
        message.Foreground = FindBrush("TextPrimaryBrush");
        message.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(message);

        var list = CreateNamedText(nameScope, "UnavailableStartersListText", "UnavailableStartersList");
        list.FontSize = 13;
        list.Foreground = FindBrush("TextPrimaryBrush");
        list.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(CreateDetailsBox(list));

        var benchWarning = CreateNamedText(nameScope, "UnavailableStartersBenchWarningText", "UnavailableStartersBenchWarning");
        benchWarning.Bind(Visual.IsVisibleProperty, new Binding("HasUnavailableStartersBenchWarning"));
        benchWarning.Classes.Add("subtitle");
        benchWarning.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(benchWarning);

        var actions = CreateOverlayActions();
        actions.Children.Add(CreateNamedButton(nameScope, "ReviewUnavailableStartersButton", "primary", "Revisar escalação", "ReviewLineupAfterUnavailableStartersWarningCommand"));

        var continueButton = CreateNamedButton(nameScope, "ContinueWithAutomaticSubstitutionButton", "secondary", "Continuar com substituição automática", "ContinueWithAutomaticSubstitutionCommand");
        continueButton.Bind(Visual.IsVisibleProperty, new Binding("CanContinueWithAutomaticSubstitution"));
        actions.Children.Add(continueButton);
        content.Children.Add(actions);

        return overlay;
    }

    /// <summary>
    /// Re-runs the focus check after a template is applied; this is one of several points at which
    /// a pending request may become serviceable.
    /// </summary>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        ApplyBenchConfirmationFocusRequest();
    }

    /// <summary>
    /// Keeps the stored name scope in step with the new DataContext.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        UpdateBenchConfirmationSubscription();
    }

    /// <summary>
    /// Attaching can make a name scope available, so the scope is rechecked before the focus
    /// request is tried again.
    /// </summary>
    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        UpdateBenchConfirmationSubscription();
        ApplyBenchConfirmationFocusRequest();
    }

    /// <summary>
    /// Clearing the stored scope makes the next attach take the scope anew. Stopping retries keeps
    /// the timer from firing for a detached view.
    /// </summary>
    private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        DetachFromNameScope();
        CancelFocusRetry();
    }

    /// <summary>
    /// Reads the view's name scope and replaces the stored one only when it differs. With a scope,
    /// any pending focus request is tried at once. Without one, the current ShellViewModel's
    /// request is settled through ResolveFocusRequest and retries stop, so the request is dropped
    /// instead of waiting.
    /// </summary>
    private void UpdateBenchConfirmationSubscription()
    {
        var nameScope = (this as INameScope) ?? NameScope.GetNameScope(this);

        // This early return keeps repeated calls from re-triggering the focus check.
        if (ReferenceEquals(subscribedNameScope, nameScope))
        {
            return;
        }

        DetachFromNameScope();

        subscribedNameScope = nameScope;

        if (subscribedNameScope is not null)
        {
            ApplyBenchConfirmationFocusRequest();
        }
        else if (DataContext is ShellViewModel viewModel)
        {
            viewModel.IncompleteBenchConfirmation.ResolveFocusRequest();
            CancelFocusRetry();
        }
    }

    private void DetachFromNameScope()
    {
        subscribedNameScope = null;
    }

    /// <summary>
    /// Turns the view model's pending FocusAction into keyboard focus. None stops retries. With no
    /// scope yet, it retries for up to 5 seconds. A missing target retries without that limit,
    /// except ReturnToInitialMenu, which is settled without focusing. When the target exists, the
    /// request is settled and focus is set on a later dispatcher turn.
    /// </summary>
    private void ApplyBenchConfirmationFocusRequest()
    {
        if (disposed || DataContext is not ShellViewModel viewModel)
        {
            return;
        }

        var action = viewModel.IncompleteBenchConfirmation.FocusAction;

        if (action == ConfirmationFocusAction.None)
        {
            CancelFocusRetry();
            return;
        }

        // Waiting for a scope uses the time-limited retry: at 50 ms per tick, about 100 ticks pass
        // before the stopwatch reaches 5000 ms and retries stop.
        if (subscribedNameScope is null)
        {
            StartFocusRetryTimer(waitForAttachment: true);
            return;
        }

        if (!TryFindConfirmationFocusTarget(action, out var target))
        {
            // ReturnToInitialMenu with no matching control is settled at once rather than retried.
            if (action == ConfirmationFocusAction.ReturnToInitialMenu)
            {
                viewModel.IncompleteBenchConfirmation.ResolveFocusRequest();
                CancelFocusRetry();
                return;
            }

            StartFocusRetryTimer(waitForAttachment: false);
            return;
        }

        // The request is settled and retries stopped before focusing, so the posted callback is
        // the only remaining attempt unless it starts a new retry.
        viewModel.IncompleteBenchConfirmation.ResolveFocusRequest();
        CancelFocusRetry();

        // Focus is deferred to a later dispatcher turn, after the work that triggered this call.
        // The callback rechecks disposal, the data context and IsOpen because any of them may have
        // changed meanwhile, and it looks the target up again.
        Dispatcher.UIThread.Post(() =>
        {
            if (disposed ||
                DataContext is not ShellViewModel current ||
                !current.IncompleteBenchConfirmation.IsOpen)
            {
                return;
            }

            if (!TryFindConfirmationFocusTarget(action, out var dispatchedTarget))
            {
                StartFocusRetryTimer(waitForAttachment: false);
                return;
            }

            // BringIntoView runs before Focus so that a target outside the visible area is
            // scrolled into view first.
            dispatchedTarget.BringIntoView();
            dispatchedTarget.Focus();
        });
    }

    /// <summary>
    /// Maps Continue and ReturnToInitialMenu to control names and looks them up in the stored
    /// scope. Any other action, a missing scope or a missing control returns false with target left
    /// null.
    /// </summary>
    private bool TryFindConfirmationFocusTarget(
        ConfirmationFocusAction action,
        out global::Avalonia.Controls.Control target)
    {
        target = null!;

        if (subscribedNameScope is null)
        {
            return false;
        }

        string? name = action switch
        {
            ConfirmationFocusAction.Continue => "ContinueWithIncompleteBenchButton",
            ConfirmationFocusAction.ReturnToInitialMenu => "ReturnToInitialMenuButton",
            _ => null
        };

        // AssignTarget lets the out parameter be set inside this single boolean expression. It
        // always returns true, so the result depends only on the name and the lookup.
        return name is not null && subscribedNameScope.Find<global::Avalonia.Controls.Control>(name) is { } control && AssignTarget(ref target, control);
    }

    private static bool AssignTarget(
        ref global::Avalonia.Controls.Control target,
        global::Avalonia.Controls.Control value)
    {
        target = value;
        return true;
    }

    /// <summary>
    /// Keeps one 50 ms timer whose ticks re-run ApplyBenchConfirmationFocusRequest until a call
    /// cancels it. The 5-second cap applies only when waitForAttachment is true, and it measures
    /// from the first retry since the last cancel, so earlier unlimited retries count against it.
    /// </summary>
    private void StartFocusRetryTimer(bool waitForAttachment)
    {
        incompleteBenchFocusRetryStopwatch ??= System.Diagnostics.Stopwatch.StartNew();

        if (waitForAttachment && incompleteBenchFocusRetryStopwatch.ElapsedMilliseconds >= 5000)
        {
            CancelFocusRetry();
            return;
        }

        // The timer is created lazily and its Tick handler attached once, because the same timer
        // is reused until CancelFocusRetry discards it.
        if (incompleteBenchFocusRetryTimer is null)
        {
            incompleteBenchFocusRetryTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(50)
            };

            incompleteBenchFocusRetryTimer.Tick += (_, _) => ApplyBenchConfirmationFocusRequest();
        }

        // Repeated calls reuse the already running timer instead of starting it again.
        if (!incompleteBenchFocusRetryTimer.IsEnabled)
        {
            incompleteBenchFocusRetryTimer.Start();
        }
    }

    /// <summary>
    /// Discards both objects rather than only stopping them, so the next retry series gets a new
    /// timer and a fresh 5-second window.
    /// </summary>
    private void CancelFocusRetry()
    {
        incompleteBenchFocusRetryTimer?.Stop();
        incompleteBenchFocusRetryTimer = null;

        incompleteBenchFocusRetryStopwatch?.Stop();
        incompleteBenchFocusRetryStopwatch = null;
    }

    /// <summary>
    /// Marks the view as finished before clearing the scope and retries, so a tick or posted
    /// callback that arrives later returns at once.
    /// </summary>
    protected override void OnUnloaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        disposed = true;
        DetachFromNameScope();
        CancelFocusRetry();
        base.OnUnloaded(e);
    }
}
