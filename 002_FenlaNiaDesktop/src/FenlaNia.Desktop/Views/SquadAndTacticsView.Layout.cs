/*
 * Assembles the squad and tactics screen in code. Every control is created by hand, and nearly all
 * of its content comes from bindings resolved by property name against the current DataContext. A
 * renamed view-model property therefore shows up at runtime as an empty or inert control, not as a
 * build error. InitializeComponent stacks a header, feedback banners and a two-column body inside
 * a vertical scroller, then lays the player card overlay over it in the same root panel. Small
 * static helpers make bound text, buttons, lists and combo boxes, and the larger builders compose
 * them. The player card switches its DataContext to the selected card, so bindings inside it read
 * from that object.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// Layout of "Elenco &amp; Tática": the pitch with the formation's slots and the bench on the left;
/// on the right the squad list (tab "Elenco") or the tactics, set-piece takers and training
/// (tab "Tática &amp; Cobradores"); the player card shows over the screen.
/// </summary>
public partial class SquadAndTacticsView
{
    /// <summary>
    /// Builds the page from top to bottom. The root Panel holds the scroller and then the overlay.
    /// Later children draw on top, so the player card covers the page instead of scrolling with it.
    /// Horizontal scrolling is disabled, so the page is measured to the available width and
    /// wrapping text actually wraps. The body grid gives the pitch column its content width (Auto)
    /// and the rest to the right column. That column stacks both tab cards, and the tab flags
    /// decide which one is visible.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Panel();
        Content = root;

        var scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        root.Children.Add(scroll);

        var page = new StackPanel { Margin = new Thickness(28, 24), Spacing = 14 };
        scroll.Content = page;

        page.Children.Add(CreateHeader());
        page.Children.Add(CreateFeedbackBanners());

        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 16 };
        page.Children.Add(body);
        body.Children.Add(CreatePitchAndBench());

        var right = new StackPanel { Spacing = 12 };
        Grid.SetColumn(right, 1);
        body.Children.Add(right);

        var tabs = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        tabs.Children.Add(CreateTabButton("Elenco", SquadSubTab.Elenco, "IsElencoTabActive"));
        tabs.Children.Add(CreateTabButton("Tática & Cobradores", SquadSubTab.TaticaECobradores, "IsTaticaTabActive"));
        right.Children.Add(tabs);
        right.Children.Add(CreateSquadList());
        right.Children.Add(CreateTacticsPanel());

        root.Children.Add(CreatePlayerCardOverlay());
    }

    /// <summary>
    /// Creates text bound to a property path of the current DataContext that wraps at its available
    /// width. The style class is added only when one is given, so null keeps the default look.
    /// </summary>
    private static TextBlock BoundText(string path, string? styleClass = null)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        if (styleClass is not null)
        {
            text.Classes.Add(styleClass);
        }

        return text;
    }

    /// <summary>
    /// Creates a static label with one style class; unlike BoundText, it does not wrap.
    /// </summary>
    private static TextBlock FixedText(string text, string styleClass) => new TextBlock { Text = text, Classes = { styleClass } };

    /// <summary>
    /// Wraps content in the shared card style with a fixed padding of 18.
    /// </summary>
    private static Border Card(Control child) => new Border { Classes = { "card" }, Padding = new Thickness(18), Child = child };

    /// <summary>
    /// The command is resolved by binding, but the parameter is a fixed value set once. The tab and
    /// preset buttons depend on this to tell buttons apart when they share one command.
    /// </summary>
    private static Button CommandButton(string content, string styleClass, string commandPath, object? parameter = null)
    {
        var button = new Button { Content = content, Classes = { styleClass }, CommandParameter = parameter };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Items come from a binding. A null panel keeps the ItemsControl's default panel; otherwise
    /// the given panel template lays out the items.
    /// </summary>
    private static ItemsControl List(string itemsPath, ITemplate<Panel?>? panel, IDataTemplate template)
    {
        var list = new ItemsControl { ItemTemplate = template };
        if (panel is not null)
        {
            list.ItemsPanel = panel;
        }

        list.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        return list;
    }

    /// <summary>Options shown by their Label (the view lookup would otherwise take the *ViewModel items).</summary>
    private static readonly IDataTemplate LabelTemplate =
        new FuncDataTemplate<object>((_, _) => new TextBlock { [!TextBlock.TextProperty] = new Binding("Label") });

    /// <summary>
    /// The selection binds two-way, so picking an option writes it back to the view model, and a
    /// change there re-selects the option. With no item template, items use the default display.
    /// </summary>
    private static ComboBox Choice(string itemsPath, string selectedPath, IDataTemplate? itemTemplate = null)
    {
        var combo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, ItemTemplate = itemTemplate };
        combo.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        combo.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath) { Mode = BindingMode.TwoWay });
        return combo;
    }

    /// <summary>
    /// In the header, the title column takes the free width (*). The formation badge, readiness
    /// badge and auto-lineup button each take only their content width.
    /// </summary>
    private Control CreateHeader()
    {
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"), ColumnSpacing = 12 };

        var title = new StackPanel { Spacing = 2 };
        title.Children.Add(FixedText("Elenco & Tática", "h1"));
        var subtitle = new TextBlock { Classes = { "caption" } };
        // The subtitle is one line made of separately bound parts: club short name, a bullet, then
        // the squad count badge.
        subtitle.Inlines!.Add(new Avalonia.Controls.Documents.Run { [!Avalonia.Controls.Documents.Run.TextProperty] = new Binding("ClubShortName") });
        subtitle.Inlines.Add(" • ");
        subtitle.Inlines.Add(new Avalonia.Controls.Documents.Run { [!Avalonia.Controls.Documents.Run.TextProperty] = new Binding("SquadCountBadge") });
        title.Children.Add(subtitle);
        header.Children.Add(title);

        var formation = new Border { Classes = { "badge-emerald" }, VerticalAlignment = VerticalAlignment.Center, Child = BoundText("ActiveFormationLabel") };
        Grid.SetColumn(formation, 1);
        header.Children.Add(formation);

        var readiness = new Border { Classes = { "badge" }, VerticalAlignment = VerticalAlignment.Center };
        // The gold class is present only while HasReadinessIssue is true, which recolours the
        // badge without replacing it.
        readiness.BindClass("badge-gold", new Binding("HasReadinessIssue"), null!);
        readiness.Child = BoundText("ReadinessBadgeText");
        Grid.SetColumn(readiness, 2);
        header.Children.Add(readiness);

        var auto = CommandButton("Melhor 11 Automático", "primary", "ApplyAutoLineupCommand");
        auto.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(auto, 3);
        header.Children.Add(auto);

        return header;
    }

    /// <summary>
    /// Creates two stacked banners, the action result and the pending-swap prompt with its cancel
    /// button. Each one is visible only while its own flag is true.
    /// </summary>
    private static Control CreateFeedbackBanners()
    {
        var banners = new StackPanel { Spacing = 8 };

        var feedback = new Border { Padding = new Thickness(12, 8) };
        // The negated path and the plain path keep exactly one of the success and danger classes
        // on the banner: IsActionError false gives success, true gives danger.
        feedback.BindClass("banner-success", new Binding("!IsActionError"), null!);
        feedback.BindClass("banner-danger", new Binding("IsActionError"), null!);
        feedback.Bind(Visual.IsVisibleProperty, new Binding("HasActionFeedback"));
        feedback.Child = BoundText("ActionFeedback");
        banners.Children.Add(feedback);

        var pending = new Border { Classes = { "banner-info" }, Padding = new Thickness(12, 8) };
        pending.Bind(Visual.IsVisibleProperty, new Binding("HasPendingSwap"));
        // The message takes the free width and the cancel button its content width.
        var pendingRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 10 };
        var pendingText = BoundText("PendingSwapMessage");
        pendingText.VerticalAlignment = VerticalAlignment.Center;
        pendingRow.Children.Add(pendingText);
        var cancel = CommandButton("Cancelar", "ghost", "CancelSwapSelectionCommand");
        Grid.SetColumn(cancel, 1);
        pendingRow.Children.Add(cancel);
        pending.Child = pendingRow;
        banners.Children.Add(pending);

        return banners;
    }

    /// <summary>
    /// Both tabs run SelectSubTabCommand and are told apart by the SquadSubTab value passed as the
    /// fixed parameter. The selected class follows the view-model flag for that tab, not the click
    /// itself.
    /// </summary>
    private static Button CreateTabButton(string text, SquadSubTab tab, string activePath)
    {
        var button = CommandButton(text, "tactical-pill", "SelectSubTabCommand", tab);
        button.BindClass("selected", new Binding(activePath), null!);
        return button;
    }

    private Control CreatePitchAndBench()
    {
        var column = new StackPanel { Spacing = 12 };

        // The panel and its background share the fixed 520 by 560 size, so the slot layer laid
        // over them covers the same area the pitch is drawn in.
        var pitch = new Panel { Width = 520, Height = 560 };
        pitch.Children.Add(new PitchBackgroundControl { Width = 520, Height = 560 });
        var slots = new ItemsControl
        {
            ItemsPanel = CreatePitchItemsPanel(),
            ItemTemplate = new FuncDataTemplate<PitchSlotViewModel>((_, _) => BuildPitchSlot())
        };
        slots.Bind(ItemsControl.ItemsSourceProperty, new Binding("PitchSlots"));
        // Canvas.Left and Canvas.Top are attached properties read from the items panel's direct
        // children. Those children are the generated containers, not the template content. So the
        // properties are bound on each container as it is prepared, against that container's
        // DataContext, which is the slot item. They take effect only when the items panel is a
        // Canvas.
        slots.ContainerPrepared += (_, e) =>
        {
            e.Container.Bind(Canvas.LeftProperty, new Binding("CanvasLeft"));
            e.Container.Bind(Canvas.TopProperty, new Binding("CanvasTop"));
        };
        pitch.Children.Add(slots);
        column.Children.Add(Card(pitch));

        var bench = new StackPanel { Spacing = 10 };
        bench.Children.Add(FixedText("Banco de reservas", "h3"));
        bench.Children.Add(List("BenchSlots", FourColumnItemsPanel, CreateBenchSlotTemplate()));
        column.Children.Add(Card(bench));

        return column;
    }

    /// <summary>
    /// This is the squad tab card: a title with a sort combo, position filter chips, then the
    /// filtered players. The whole card is visible only while IsElencoTabActive is true.
    /// </summary>
    private Control CreateSquadList()
    {
        var content = new StackPanel { Spacing = 10 };

        // The sort combo has a fixed width of 220, and the title takes the rest.
        var top = new Grid { ColumnDefinitions = new ColumnDefinitions("*,220"), ColumnSpacing = 10 };
        top.Children.Add(FixedText("Elenco", "h2"));
        var sort = Choice("SortOptions", "SelectedSortOption", LabelTemplate);
        Grid.SetColumn(sort, 1);
        top.Children.Add(sort);
        content.Children.Add(top);

        content.Children.Add(List("PositionFilterChips", FilterControlsPanelTemplate, CreatePositionFilterChipTemplate()));
        // Player rows stack vertically with a spacing of 6, and each SquadPlayerItemViewModel gets
        // its row from BuildSquadPlayerRow.
        content.Children.Add(List(
            "FilteredPlayers",
            new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 6 }),
            new FuncDataTemplate<SquadPlayerItemViewModel>((_, _) => BuildSquadPlayerRow())));

        var card = Card(content);
        card.Bind(Visual.IsVisibleProperty, new Binding("IsElencoTabActive"));
        return card;
    }

    /// <summary>Row of the squad list: position, name and badges, energy, overall; the row opens the player card, "Trocar" starts a swap.</summary>
    private Control BuildSquadPlayerRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(8, 7)
        };
        // Background and border brushes come from the item, so the view model decides the row's
        // state colours.
        row.Bind(Border.BackgroundProperty, new Binding("RowBackgroundBrush"));
        row.Bind(Border.BorderBrushProperty, new Binding("RowBorderBrush"));
        // Tag carries the item's DragPayloadKey, and AllowDrop lets the row accept drops. The swap
        // button below holds the literal tag no-drag instead.
        row.Bind(Control.TagProperty, new Binding("DragPayloadKey"));
        DragDrop.SetAllowDrop(row, true);

        // The open and swap buttons are siblings in this grid, not nested, so clicking swap does
        // not also click open. Open stretches over the free width, and swap takes its content
        // width.
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        row.Child = layout;

        var open = new Button
        {
            Classes = { "ghost" },
            Padding = new Thickness(2),
            MinHeight = 36,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        // The row's DataContext is the player item, so the command comes through RootBinding with
        // a DataContext path. The empty-path parameter binding passes the item itself.
        open.Bind(Button.CommandProperty, RootBinding("DataContext.OpenPlayerCardCommand"));
        open.Bind(Button.CommandParameterProperty, new Binding());
        layout.Children.Add(open);

        // Info columns are a 42-wide position badge, then the name and badges taking the free
        // width, then energy and overall sized to their content.
        var info = new Grid { ColumnDefinitions = new ColumnDefinitions("42,*,Auto,Auto"), ColumnSpacing = 8, VerticalAlignment = VerticalAlignment.Center };
        open.Content = info;

        var position = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(4),
            VerticalAlignment = VerticalAlignment.Center
        };
        position.Bind(Border.BackgroundProperty, new Binding("PositionBadgeBrush"));
        position.Bind(Border.BorderBrushProperty, new Binding("PositionBorderBrush"));
        var positionText = new TextBlock { FontSize = 11, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center };
        positionText.Bind(TextBlock.TextProperty, new Binding("PositionCode"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("PositionTextBrush"));
        position.Child = positionText;
        info.Children.Add(position);

        var identity = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(identity, 1);
        info.Children.Add(identity);
        // Names wrap to at most two lines of height 16, and longer names end in an ellipsis, so
        // row height stays bounded.
        var name = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 16,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        identity.Children.Add(name);

        // The badge strip always shows the lineup role badge. The unavailable, for-sale and
        // set-piece badges each show only while their own flag is true.
        var badges = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        identity.Children.Add(badges);

        var role = new Border { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Padding = new Thickness(5, 1) };
        role.Bind(Border.BackgroundProperty, new Binding("LineupRoleBrush"));
        role.Bind(Border.BorderBrushProperty, new Binding("LineupRoleBorderBrush"));
        var roleText = new TextBlock { FontSize = 10, FontWeight = FontWeight.Bold };
        roleText.Bind(TextBlock.TextProperty, new Binding("LineupRoleLabel"));
        roleText.Bind(TextBlock.ForegroundProperty, new Binding("LineupRoleTextBrush"));
        role.Child = roleText;
        badges.Children.Add(role);

        var unavailable = new Border
        {
            Background = Brush.Parse("#3B1822"),
            BorderBrush = Brush.Parse("#EF4444"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1)
        };
        unavailable.Bind(Visual.IsVisibleProperty, new Binding("IsUnavailable"));
        var unavailableText = new TextBlock { FontSize = 10, FontWeight = FontWeight.Bold, Foreground = Brush.Parse("#FECACA") };
        unavailableText.Bind(TextBlock.TextProperty, new Binding("UnavailableLabel"));
        unavailable.Child = unavailableText;
        badges.Children.Add(unavailable);

        var forSale = new Border { Classes = { "badge-gold" }, Padding = new Thickness(5, 1) };
        forSale.Bind(Visual.IsVisibleProperty, new Binding("IsListedForSale"));
        forSale.Child = new TextBlock { Text = "À VENDA", FontSize = 10, FontWeight = FontWeight.Bold, Foreground = Brush.Parse("#FCD34D") };
        badges.Children.Add(forSale);

        var setPiece = new Border { Classes = { "badge" }, Padding = new Thickness(5, 1) };
        // SetPieceTooltip supplies the hover text for the set-piece badge.
        setPiece.Bind(ToolTip.TipProperty, new Binding("SetPieceTooltip"));
        setPiece.Bind(Visual.IsVisibleProperty, new Binding("HasSetPieceBadge"));
        var setPieceText = new TextBlock { FontSize = 10, FontWeight = FontWeight.Bold, Foreground = Brush.Parse("#7DD3FC") };
        setPieceText.Bind(TextBlock.TextProperty, new Binding("SetPieceBadgeText"));
        setPiece.Child = setPieceText;
        badges.Children.Add(setPiece);

        // The energy column is fixed at 54 wide, with the text on top and a bar of height 5 below
        // it.
        var energy = new StackPanel { Spacing = 2, Width = 54, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(energy, 2);
        info.Children.Add(energy);
        var energyText = new TextBlock { FontSize = 10, Foreground = FindBrush("TextMutedBrush"), HorizontalAlignment = HorizontalAlignment.Right };
        energyText.Bind(TextBlock.TextProperty, new Binding("EnergyText"));
        energy.Children.Add(energyText);
        // The fill is left-aligned, so its bound EnergyBarWidth is an absolute width rather than
        // stretching. Inside the 54-wide track, a value of 27 fills half. The outer Border draws
        // the track behind the unfilled part.
        var energyFill = new Border { HorizontalAlignment = HorizontalAlignment.Left, Height = 5, CornerRadius = new CornerRadius(3) };
        energyFill.Bind(Layoutable.WidthProperty, new Binding("EnergyBarWidth"));
        energyFill.Bind(Border.BackgroundProperty, new Binding("EnergyBrush"));
        energy.Children.Add(new Border { Height = 5, CornerRadius = new CornerRadius(3), Background = FindBrush("BgInputBrush"), Child = energyFill });

        var overall = new Border { Classes = { "badge" }, Padding = new Thickness(8, 4), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(overall, 3);
        var overallText = new TextBlock { FontSize = 13, FontWeight = FontWeight.Bold, Foreground = FindBrush("TextPrimaryBrush") };
        overallText.Bind(TextBlock.TextProperty, new Binding("Overall"));
        overall.Child = overallText;
        info.Children.Add(overall);

        var swap = new Button
        {
            Classes = { "secondary" },
            Tag = "no-drag",
            Padding = new Thickness(9, 6),
            MinHeight = 34,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(swap, 1);
        // Like the open button, swap reaches a view-level command, ClickSquadSwapCommand, through
        // RootBinding and passes the row item. Its label comes from SwapButtonText.
        swap.Bind(Button.CommandProperty, RootBinding("DataContext.ClickSquadSwapCommand"));
        swap.Bind(Button.CommandParameterProperty, new Binding());
        var swapText = new TextBlock { FontSize = 11, FontWeight = FontWeight.SemiBold };
        swapText.Bind(TextBlock.TextProperty, new Binding("SwapButtonText"));
        swap.Content = swapText;
        layout.Children.Add(swap);

        return row;
    }

    /// <summary>
    /// Looks up a brush in the application resources at the moment a control is built. A missing
    /// key, no running application, or a resource that is not an IBrush all give null. The result
    /// is not tracked afterwards.
    /// </summary>
    private static IBrush? FindBrush(string key) => Application.Current?.FindResource(key) as IBrush;

    /// <summary>
    /// This is the tactics tab card. It holds the four choice lists, the sector preview and
    /// warnings, three set-piece taker combos and the weekly training focus. It is visible only
    /// while IsTaticaTabActive is true.
    /// </summary>
    private Control CreateTacticsPanel()
    {
        var content = new StackPanel { Spacing = 10 };

        content.Children.Add(FixedText("Formação", "field-label"));
        content.Children.Add(List("FormationChoices", Templates.ThreeColumnItemsPanel, FormationChoiceTemplate));
        content.Children.Add(FixedText("Postura", "field-label"));
        content.Children.Add(List("PostureChoices", PostureItemsPanel, PostureChoiceTemplate));
        content.Children.Add(FixedText("Estilo", "field-label"));
        content.Children.Add(List("StyleChoices", StyleItemsPanel, StyleChoiceTemplate));
        content.Children.Add(FixedText("Intensidade", "field-label"));
        content.Children.Add(List("IntensityChoices", IntensityItemsPanel, IntensityChoiceTemplate));

        content.Children.Add(FixedText("Força por setor (efeito da tática)", "field-label"));
        content.Children.Add(List("SectorPreviews", Templates.SectorPreviewItemsPanel, Templates.SectorPreviewItemTemplate));
        var warnings = List("TacticalWarnings", Templates.TacticalWarningItemsPanel, Templates.TacticalWarningItemTemplate);
        // The warnings list's visibility follows HasTacticalWarnings, independent of how many
        // items the list holds.
        warnings.Bind(Visual.IsVisibleProperty, new Binding("HasTacticalWarnings"));
        content.Children.Add(warnings);

        content.Children.Add(FixedText("Cobradores", "h3"));
        content.Children.Add(FixedText("Pênalti", "field-label"));
        // Each taker combo shows its options' Label through LabelTemplate and writes the choice
        // back two-way.
        content.Children.Add(Choice("PenaltyTakerOptions", "SelectedPenaltyTaker", LabelTemplate));
        content.Children.Add(FixedText("Falta", "field-label"));
        content.Children.Add(Choice("FreeKickTakerOptions", "SelectedFreeKickTaker", LabelTemplate));
        content.Children.Add(FixedText("Escanteio", "field-label"));
        content.Children.Add(Choice("CornerTakerOptions", "SelectedCornerTaker", LabelTemplate));

        content.Children.Add(FixedText("Treino semanal", "h3"));
        // Training focus uses its own item template instead of LabelTemplate.
        content.Children.Add(Choice("TrainingFocusOptions", "SelectedTrainingFocusOption", CreateTrainingFocusOptionTemplate()));
        content.Children.Add(BoundText("ActiveTrainingHint", "caption"));

        var card = Card(content);
        card.Bind(Visual.IsVisibleProperty, new Binding("IsTaticaTabActive"));
        return card;
    }

    /// <summary>
    /// Creates the full-screen overlay for the player card. The overlay's visibility binds on the
    /// view's DataContext. The inner card then switches its DataContext to SelectedPlayerCard, so
    /// every binding inside it reads from the card object, including CloseCommand, RenameCommand
    /// and the renewal commands.
    /// </summary>
    private Control CreatePlayerCardOverlay()
    {
        var overlay = new Border { Background = Brush.Parse("#CC050912"), Padding = new Thickness(20) };
        overlay.Bind(Visual.IsVisibleProperty, new Binding("HasSelectedPlayerCard"));

        // The card is capped at 680 wide and centred, and the ScrollViewer around it lets a tall
        // card scroll inside the overlay.
        var card = new Border { Classes = { "card" }, MaxWidth = 680, Padding = new Thickness(22), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        card.Bind(DataContextProperty, new Binding("SelectedPlayerCard"));
        overlay.Child = new ScrollViewer { Content = card };

        var content = new StackPanel { Spacing = 12 };
        card.Child = content;

        // In the header, the position badge and OVR badge are sized to content, the name block
        // takes the free width, and the close button sits at the top of its cell.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"), ColumnSpacing = 12 };
        var position = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 8), VerticalAlignment = VerticalAlignment.Center };
        position.Bind(Border.BackgroundProperty, new Binding("PositionBadgeBrush"));
        var positionText = new TextBlock { FontSize = 16, FontWeight = FontWeight.ExtraBold };
        positionText.Bind(TextBlock.TextProperty, new Binding("PrimaryPositionCode"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("PositionTextBrush"));
        position.Child = positionText;
        header.Children.Add(position);

        var identity = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(identity, 1);
        identity.Children.Add(BoundText("Name", "h2"));
        identity.Children.Add(BoundText("FullName", "caption"));
        // Position, age, height and foot share one caption line, joined by bullets.
        identity.Children.Add(DetailLine("PrimaryPositionFull", "AgeLabel", "HeightLabel", "PreferredFootLabel"));
        header.Children.Add(identity);

        var overall = new Border { Classes = { "badge-emerald" }, Padding = new Thickness(12, 6), VerticalAlignment = VerticalAlignment.Center };
        var overallStack = new StackPanel();
        overallStack.Children.Add(new TextBlock { Text = "OVR", FontSize = 9, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center });
        var overallValue = BoundText("Overall");
        overallValue.FontSize = 20;
        overallValue.FontWeight = FontWeight.ExtraBold;
        overallStack.Children.Add(overallValue);
        overall.Child = overallStack;
        Grid.SetColumn(overall, 2);
        header.Children.Add(overall);

        var close = CommandButton("Fechar", "secondary", "CloseCommand");
        close.VerticalAlignment = VerticalAlignment.Top;
        Grid.SetColumn(close, 3);
        header.Children.Add(close);
        content.Children.Add(header);

        // Two equal columns: attributes on the left, status and contract on the right.
        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 16 };
        content.Children.Add(columns);

        var attributes = new StackPanel { Spacing = 8 };
        attributes.Children.Add(FixedText("Atributos", "h3"));
        var bars = new ItemsControl();
        bars.Bind(ItemsControl.ItemsSourceProperty, new Binding("Attributes"));
        ApplyAttributeBarTemplates(bars);
        attributes.Children.Add(bars);
        attributes.Children.Add(LabelledValue("Jogo aéreo", "AerialRating"));
        attributes.Children.Add(LabelledValue("Posições secundárias", "SecondaryPositionsLabel"));
        attributes.Children.Add(LabelledValue("Potencial", "PotentialStars"));
        columns.Children.Add(attributes);

        var status = new StackPanel { Spacing = 6 };
        Grid.SetColumn(status, 1);
        status.Children.Add(FixedText("Situação & Contrato", "h3"));
        status.Children.Add(LabelledValue("Papel", "RoleLabel"));
        status.Children.Add(LabelledValue("Condição", "AvailabilityLabel"));
        status.Children.Add(LabelledValue("Energia", "EnergyLabel"));
        status.Children.Add(LabelledValue("Moral", "MoraleLabel"));
        status.Children.Add(LabelledValue("Cobranças", "SetPieceSummary"));
        // Three paths share one value cell: MatchesPlayed 20, Goals 5 and Assists 3 read as 20 • 5
        // • 3.
        status.Children.Add(LabelledValue("Jogos / Gols / Assist.", "MatchesPlayed", "Goals", "Assists"));
        status.Children.Add(LabelledValue("Nota média", "AverageRatingDisplay"));
        status.Children.Add(LabelledValue("Salário", "SalaryDisplay"));
        status.Children.Add(LabelledValue("Valor de mercado", "MarketValueDisplay"));
        status.Children.Add(LabelledValue("Contrato", "ContractDisplay"));
        var loan = BoundText("LoanSummaryText", "caption");
        loan.Bind(Visual.IsVisibleProperty, new Binding("IsOnLoan"));
        status.Children.Add(loan);
        columns.Children.Add(status);

        // The rename, sale and renewal sections follow the columns at full width and still read
        // from the card's DataContext.
        content.Children.Add(CreateRenameAndSale());
        content.Children.Add(CreateRenewal());

        return overlay;
    }

    /// <summary>
    /// Builds one text line from any number of bound Runs, with a bullet string only between
    /// neighbours. Three paths give three Runs and two separators; an empty array gives an empty
    /// caption line.
    /// </summary>
    private static TextBlock DetailLine(params string[] paths)
    {
        var line = new TextBlock { Classes = { "caption" } };
        for (var i = 0; i < paths.Length; i++)
        {
            if (i > 0)
            {
                line.Inlines!.Add(" • ");
            }

            line.Inlines!.Add(new Avalonia.Controls.Documents.Run { [!Avalonia.Controls.Documents.Run.TextProperty] = new Binding(paths[i]) });
        }

        return line;
    }

    /// <summary>
    /// The label takes the free width and the value sits right, sized to content. The value reuses
    /// DetailLine, then drops its caption class and becomes 12 semibold so it stands apart from the
    /// caption label.
    /// </summary>
    private static Grid LabelledValue(string label, params string[] paths)
    {
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        row.Children.Add(FixedText(label, "caption"));
        var value = DetailLine(paths);
        value.Classes.Remove("caption");
        value.FontSize = 12;
        value.FontWeight = FontWeight.SemiBold;
        Grid.SetColumn(value, 1);
        row.Children.Add(value);
        return row;
    }

    /// <summary>
    /// Puts the rename field with its button and the for-sale toggle in one row. The error line
    /// below shows only while HasRenameError is true.
    /// </summary>
    private static Control CreateRenameAndSale()
    {
        var box = new StackPanel { Spacing = 6 };
        box.Children.Add(FixedText("Nome do jogador", "field-label"));

        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), ColumnSpacing = 8 };
        var input = new TextBox { Classes = { "input" } };
        // The binding is two-way, so each edit reaches RenameInput, where RenameCommand can read
        // it.
        input.Bind(TextBox.TextProperty, new Binding("RenameInput") { Mode = BindingMode.TwoWay });
        row.Children.Add(input);
        var rename = CommandButton("Renomear", "secondary", "RenameCommand");
        Grid.SetColumn(rename, 1);
        row.Children.Add(rename);
        var sale = new Button { Classes = { "secondary" } };
        sale.Bind(ContentControl.ContentProperty, new Binding("ListForSaleButtonText"));
        sale.Bind(Button.CommandProperty, new Binding("ToggleListForSaleCommand"));
        // The enabled state comes straight from CanToggleListForSale, alongside the command, and
        // the label comes from ListForSaleButtonText.
        sale.Bind(InputElement.IsEnabledProperty, new Binding("CanToggleListForSale"));
        Grid.SetColumn(sale, 2);
        row.Children.Add(sale);
        box.Children.Add(row);

        var error = BoundText("RenameError");
        error.Foreground = FindBrush("DangerTextBrush");
        error.Bind(Visual.IsVisibleProperty, new Binding("HasRenameError"));
        box.Children.Add(error);
        return box;
    }

    /// <summary>
    /// Shows either the unavailable hint or the renewal form, according to CanRenewContract. The
    /// form holds the player's expected salary, the offer row, feedback and a counter-offer banner.
    /// </summary>
    private Control CreateRenewal()
    {
        var box = new StackPanel { Spacing = 6 };
        box.Children.Add(FixedText("Renovação de contrato", "h3"));

        var hint = BoundText("RenewalUnavailableHint", "caption");
        // The negated and plain bindings on CanRenewContract make the hint and the form mutually
        // exclusive.
        hint.Bind(Visual.IsVisibleProperty, new Binding("!CanRenewContract"));
        box.Children.Add(hint);

        var form = new StackPanel { Spacing = 6 };
        form.Bind(Visual.IsVisibleProperty, new Binding("CanRenewContract"));
        box.Children.Add(form);

        var expected = new TextBlock { Classes = { "caption" } };
        expected.Inlines!.Add("Pedida do atleta: ");
        expected.Inlines.Add(new Avalonia.Controls.Documents.Run { [!Avalonia.Controls.Documents.Run.TextProperty] = new Binding("ExpectedRenewalSalaryDisplay") });
        form.Children.Add(expected);

        // The salary input takes the free width, three preset buttons fill columns 1 to 3, the
        // season combo is fixed at 90 in column 4, and submit is in column 5.
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto,90,Auto"), ColumnSpacing = 6 };
        var salary = new TextBox { Classes = { "input" } };
        salary.Bind(TextBox.TextProperty, new Binding("RenewalSalaryInput") { Mode = BindingMode.TwoWay });
        // Besides the two-way binding, losing focus also hands the input to
        // OnRenewalSalaryInputLostFocus.
        salary.LostFocus += OnRenewalSalaryInputLostFocus;
        row.Children.Add(salary);
        // Each preset pairs a label with the key passed to SetRenewalSalaryPresetCommand. Preset i
        // goes in column i + 1, so Pedida, +10% and -5% land in columns 1, 2 and 3.
        var presets = new[] { ("Pedida", "expected"), ("+10%", "plus10"), ("-5%", "minus5") };
        for (var i = 0; i < presets.Length; i++)
        {
            var preset = CommandButton(presets[i].Item1, "secondary", "SetRenewalSalaryPresetCommand", presets[i].Item2);
            Grid.SetColumn(preset, i + 1);
            row.Children.Add(preset);
        }

        // There is no item template here, so the season options use the default display, and the
        // choice binds two-way to RenewalSeasons.
        var seasons = Choice("RenewalSeasonOptions", "RenewalSeasons");
        Grid.SetColumn(seasons, 4);
        row.Children.Add(seasons);
        var submit = CommandButton("Propor", "primary", "SubmitRenewalCommand");
        Grid.SetColumn(submit, 5);
        row.Children.Add(submit);
        form.Children.Add(row);

        var feedback = new Border { Padding = new Thickness(10, 6), Child = BoundText("RenewalFeedback") };
        feedback.Bind(Visual.IsVisibleProperty, new Binding("HasRenewalFeedback"));
        // This uses the same paired-class pattern as the action banner: IsRenewalFeedbackError
        // true gives danger, false gives success.
        feedback.BindClass("banner-success", new Binding("!IsRenewalFeedbackError"), null!);
        feedback.BindClass("banner-danger", new Binding("IsRenewalFeedbackError"), null!);
        form.Children.Add(feedback);

        var counter = new Border { Classes = { "banner-info" }, Padding = new Thickness(10, 8) };
        // The counter-offer banner shows only while HasRenewalCounterOffer is true, with the
        // message beside a button bound to AcceptRenewalCounterCommand.
        counter.Bind(Visual.IsVisibleProperty, new Binding("HasRenewalCounterOffer"));
        var counterRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        counterRow.Children.Add(BoundText("RenewalCounterMessage"));
        var accept = CommandButton("Aceitar contraproposta", "secondary", "AcceptRenewalCounterCommand");
        Grid.SetColumn(accept, 1);
        counterRow.Children.Add(accept);
        counter.Child = counterRow;
        form.Children.Add(counter);

        return box;
    }
}
