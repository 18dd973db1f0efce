/*
 * Builds the market page entirely in code. A fixed header, feedback banner and tab strip sit above
 * a scrolling area that holds the three tab cards. The offer and counter-offer modals and the
 * player detail layer are stacked over the page. Almost every piece is bound by path name to the
 * inherited DataContext, and visibility flags on that model decide which tab card, banner and
 * modal show. Text fields push edits back through two-way bindings, and buttons send fixed string
 * or enum parameters to the model's commands. The model has to expose each of these paths, or the
 * bound values stay empty.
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
/// Mercado: abas Buscar jogadores / Propostas recebidas / Movimentações da liga,
/// modal de oferta (definitiva ou empréstimo) e modal de contraproposta.
/// </summary>
public partial class MarketView : UserControl
{
    /// <summary>
    /// Registers the view as "Root", builds the whole tree, then attaches the scope and calls
    /// Complete. Completing the scope last means the registration is final before anything resolves
    /// names in it.
    /// </summary>
    private void InitializeComponent()
    {
        Name = "Root";
        var nameScope = new NameScope();
        nameScope.Register("Root", this);

        // Cabeçalho, aviso e abas ficam fixos; a lista da aba ativa rola abaixo deles.
        var top = new StackPanel
        {
            Margin = new Thickness(28, 24, 28, 10),
            Spacing = 14,
            MaxWidth = 1180
        };
        top.Children.Add(BuildHeader());
        top.Children.Add(BuildFeedbackBanner());
        top.Children.Add(BuildTabs());

        var content = new StackPanel
        {
            Margin = new Thickness(28, 0, 28, 24),
            MaxWidth = 1180
        };
        content.Children.Add(BuildSearchTab());
        content.Children.Add(BuildOffersTab());
        content.Children.Add(BuildTransfersTab());

        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = content
        };
        var page = new DockPanel();
        DockPanel.SetDock(top, Dock.Top);
        page.Children.Add(top);
        page.Children.Add(scrollViewer);

        var playerDetailModal = new PlayerDetailModalControl();
        playerDetailModal.Bind(DataContextProperty, new Binding("SelectedPlayerDetail"));
        var playerDetailLayer = new Panel();
        playerDetailLayer.Bind(Visual.IsVisibleProperty, new Binding("HasSelectedPlayerDetail"));
        playerDetailLayer.Children.Add(playerDetailModal);

        var root = new Panel();
        root.Children.Add(page);
        root.Children.Add(playerDetailLayer);
        root.Children.Add(CreateModal(BuildOfferModal(), "IsOfferModalOpen"));
        root.Children.Add(CreateModal(BuildIncomingCounterModal(), "IsIncomingCounterModalOpen"));
        Content = root;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Returns a two-column grid. The title and transfer-window badge go in the star column, and
    /// the balance, squad figures and squad button go in the Auto column on the right.
    /// </summary>
    private Control BuildHeader()
    {
        var title = new TextBlock { Text = "Mercado de Transferências" };
        title.Classes.Add("h1");

        var windowText = new TextBlock { FontSize = 12, FontWeight = FontWeight.Bold };
        windowText.Bind(TextBlock.TextProperty, new Binding("WindowBadgeText"));
        windowText.Bind(TextBlock.ForegroundProperty, new Binding("WindowBadgeTextBrush"));
        // The badge's text, text colour, background and border all come from the model, so the
        // window state can recolour it without any change to the view.
        var windowBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 2, 8, 2),
            VerticalAlignment = VerticalAlignment.Center,
            Child = windowText
        };
        windowBadge.Bind(Border.BackgroundProperty, new Binding("WindowBadgeBackgroundBrush"));
        windowBadge.Bind(Border.BorderBrushProperty, new Binding("WindowBadgeBorderBrush"));

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        titleRow.Children.Add(title);
        titleRow.Children.Add(windowBadge);

        var windowDetail = new TextBlock();
        windowDetail.Classes.Add("subtitle");
        windowDetail.Bind(TextBlock.TextProperty, new Binding("WindowDetailText"));

        var titleStack = new StackPanel { Spacing = 4 };
        titleStack.Children.Add(titleRow);
        titleStack.Children.Add(windowDetail);

        var balance = CreateFigure("Saldo", "BalanceDisplay", null);
        ((TextBlock)balance.Children[1]).Bind(TextBlock.ForegroundProperty, new Binding("BalanceBrush"));
        // Passing a hint path adds a third line under the value. The balance figure above passes
        // null and so has only two lines.
        var squad = CreateFigure("Elenco", "SquadSlotsDisplay", "SquadSlotsHint");

        var squadButton = new Button { Content = "Ver elenco", VerticalAlignment = VerticalAlignment.Center };
        squadButton.Classes.Add("secondary");
        squadButton.Bind(Button.CommandProperty, new Binding("GoToSquadCommand"));

        var figures = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 22 };
        Grid.SetColumn(figures, 1);
        figures.Children.Add(balance);
        figures.Children.Add(squad);
        figures.Children.Add(squadButton);

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 16 };
        header.Children.Add(titleStack);
        header.Children.Add(figures);
        return header;
    }

    /// <summary>
    /// Builds a vertical stack with a fixed caption, a bound bold value and, only when hintPath is
    /// not null, a bound caption-styled hint.
    /// </summary>
    private static StackPanel CreateFigure(string label, string valuePath, string? hintPath)
    {
        var caption = new TextBlock { Text = label };
        caption.Classes.Add("field-label");
        var value = new TextBlock { FontSize = 18, FontWeight = FontWeight.Bold };
        value.Bind(TextBlock.TextProperty, new Binding(valuePath));
        var figure = new StackPanel { Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
        figure.Children.Add(caption);
        figure.Children.Add(value);
        if (hintPath is not null)
        {
            var hint = new TextBlock();
            hint.Classes.Add("caption");
            hint.Bind(TextBlock.TextProperty, new Binding(hintPath));
            figure.Children.Add(hint);
        }

        return figure;
    }

    /// <summary>
    /// One message area serves both outcomes. The two classes are bound to IsFeedbackError and its
    /// negation ("!" path syntax), so exactly one style applies at a time.
    /// </summary>
    private static Control BuildFeedbackBanner()
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding("FeedbackMessage"));
        var banner = new Border { Child = text };
        banner.BindClass("banner-success", new Binding("!IsFeedbackError"), null!);
        banner.BindClass("banner-danger", new Binding("IsFeedbackError"), null!);
        banner.Bind(Visual.IsVisibleProperty, new Binding("HasFeedbackMessage"));
        return banner;
    }

    /// <summary>
    /// Each tab button sends its MarketTab value to SelectTabCommand and gets the "active" class
    /// from its flag. The model switches the active flag, which in turn shows the matching card in
    /// InitializeComponent.
    /// </summary>
    private static Control BuildTabs()
    {
        var tabs = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };

        // A local function, so every button is added straight into the tabs panel it captures.
        void AddTab(object content, MarketTab tab, string activePath)
        {
            var button = new Button { Content = content, CommandParameter = tab };
            button.Classes.Add("nav-item");
            button.BindClass("active", new Binding(activePath), null!);
            button.Bind(Button.CommandProperty, new Binding("SelectTabCommand"));
            tabs.Children.Add(button);
        }

        // The offers label is built from three Runs so that only the middle one is bound. For
        // example, a count of 3 shows "Propostas Recebidas (3)" and updates in place when the
        // count changes.
        var offersText = new TextBlock();
        offersText.Inlines!.Add(new Run { Text = "Propostas Recebidas (" });
        var offersCount = new Run();
        offersCount.Bind(Run.TextProperty, new Binding("IncomingOffersCount"));
        offersText.Inlines.Add(offersCount);
        offersText.Inlines.Add(new Run { Text = ")" });

        AddTab("Buscar Jogadores", MarketTab.BuscarJogadores, "IsBuscarActive");
        AddTab(offersText, MarketTab.PropostasRecebidas, "IsPropostasActive");
        AddTab("Movimentações da Liga", MarketTab.MovimentacoesDaLiga, "IsMovimentacoesActive");
        return tabs;
    }

    /// <summary>
    /// Filters and the result list share one card. The model applies SearchText, the four combo
    /// selections and the two checkboxes, and exposes the result as FilteredPlayers, its count
    /// label and the empty flag.
    /// </summary>
    private Control BuildSearchTab()
    {
        var search = new TextBox { PlaceholderText = "Buscar por nome ou clube", MinWidth = 220 };
        search.Classes.Add("input");
        // The two-way binding writes each edit back to SearchText, so the model can refilter as
        // the user types.
        search.Bind(TextBox.TextProperty, new Binding("SearchText") { Mode = BindingMode.TwoWay });

        var filters = new WrapPanel { Orientation = Orientation.Horizontal, ItemSpacing = 8, LineSpacing = 8 };
        filters.Children.Add(search);
        filters.Children.Add(CreateFilterCombo("PositionFilterOptions", "SelectedPositionFilter"));
        filters.Children.Add(CreateFilterCombo("MinOverallOptions", "SelectedMinOverallOption"));
        filters.Children.Add(CreateFilterCombo("MaxAgeOptions", "SelectedMaxAgeOption"));
        filters.Children.Add(CreateFilterCombo("MaxPriceOptions", "SelectedMaxPriceOption"));
        filters.Children.Add(CreateCheck("Só livres", "OnlyFreeAgents"));
        filters.Children.Add(CreateCheck("Só à venda", "OnlyListedForSale"));
        var clear = new Button { Content = "Limpar filtros" };
        clear.Classes.Add("ghost");
        clear.Bind(Button.CommandProperty, new Binding("ClearFiltersCommand"));
        filters.Children.Add(clear);

        var count = new TextBlock();
        count.Classes.Add("caption");
        count.Bind(TextBlock.TextProperty, new Binding("FilteredCountLabel"));

        // The player rows use the template from CreatePlayerRowTemplate. The panel is the shared
        // MarketItemsPanel, which the other two tab lists also use.
        var players = new ItemsControl { ItemsPanel = MarketItemsPanel, ItemTemplate = CreatePlayerRowTemplate() };
        players.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredPlayers"));

        var stack = new StackPanel { Spacing = 10 };
        stack.Children.Add(filters);
        stack.Children.Add(count);
        stack.Children.Add(players);
        // The empty message follows its own flag, not the item count, so HasNoFilteredPlayers must
        // stay in step with FilteredPlayers.
        stack.Children.Add(CreateEmptyText("Nenhum jogador encontrado com esses filtros.", "HasNoFilteredPlayers"));
        return CreateTabCard(stack, "IsBuscarActive");
    }

    /// <summary>
    /// Options and selection are bound separately. The selected item is written back two-way, so
    /// choosing an entry updates the model property named by selectedPath.
    /// </summary>
    private static ComboBox CreateFilterCombo(string itemsPath, string selectedPath)
    {
        var combo = new ComboBox { MinWidth = 170 };
        combo.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        combo.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath) { Mode = BindingMode.TwoWay });
        return combo;
    }

    /// <summary>
    /// The two-way IsChecked binding lets the model both read and reset the box, for example when
    /// the filters are cleared.
    /// </summary>
    private static CheckBox CreateCheck(string text, string path)
    {
        var check = new CheckBox { Content = text, VerticalAlignment = VerticalAlignment.Center };
        check.Bind(ToggleButton.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        return check;
    }

    /// <summary>
    /// Lists incoming offers with the CreateIncomingOfferTemplate rows, and shows the empty message
    /// when HasNoIncomingOffers is true.
    /// </summary>
    private Control BuildOffersTab()
    {
        var offers = new ItemsControl { ItemsPanel = MarketItemsPanel, ItemTemplate = CreateIncomingOfferTemplate() };
        offers.Bind(ItemsControl.ItemsSourceProperty, new Binding("IncomingOffers"));

        var stack = new StackPanel { Spacing = 10 };
        stack.Children.Add(offers);
        stack.Children.Add(CreateEmptyText("Nenhuma proposta recebida no momento.", "HasNoIncomingOffers"));
        return CreateTabCard(stack, "IsPropostasActive");
    }

    /// <summary>
    /// The template ignores both of its arguments and builds a fresh BuildTransferItem control for
    /// each entry. Each control then binds to its LeagueTransferItemViewModel through the
    /// DataContext that ItemsControl assigns.
    /// </summary>
    private Control BuildTransfersTab()
    {
        var transfers = new ItemsControl
        {
            ItemsPanel = MarketItemsPanel,
            ItemTemplate = new FuncDataTemplate<LeagueTransferItemViewModel>((_, _) => BuildTransferItem())
        };
        transfers.Bind(ItemsControl.ItemsSourceProperty, new Binding("LeagueTransfers"));

        var stack = new StackPanel { Spacing = 10 };
        // This check sits inside the movements card, so it is only visible on that tab. It writes
        // OnlyPlayerClubTransfers back to the model, which decides what LeagueTransfers holds.
        stack.Children.Add(CreateCheck("Só transferências do meu clube", "OnlyPlayerClubTransfers"));
        stack.Children.Add(transfers);
        stack.Children.Add(CreateEmptyText("Nenhuma transferência registrada na liga.", "HasNoLeagueTransfers"));
        return CreateTabCard(stack, "IsMovimentacoesActive");
    }

    private static TextBlock CreateEmptyText(string text, string visibilityPath)
    {
        var empty = new TextBlock { Text = text, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8) };
        empty.Classes.Add("subtitle");
        empty.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return empty;
    }

    /// <summary>
    /// Wraps a tab body in a "card" border whose visibility follows the given flag. This is the
    /// only mechanism that switches between tabs.
    /// </summary>
    private static Border CreateTabCard(Control child, string visibilityPath)
    {
        var card = new Border { Child = child };
        card.Classes.Add("card");
        card.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return card;
    }

    /// <summary>
    /// Builds one modal body for both purchase modes. The mode pills, the fee, salary and loan
    /// fields, the counter-offer panel and the error banner each show or hide on their own model
    /// flags, and the order of Add calls below is their top-to-bottom order.
    /// </summary>
    private Control BuildOfferModal()
    {
        var title = new TextBlock();
        title.Classes.Add("h2");
        title.Bind(TextBlock.TextProperty, new Binding("ModalTitleText"));
        var player = new TextBlock();
        player.Classes.Add("h3");
        player.Bind(TextBlock.TextProperty, new Binding("ModalPlayerHeader"));
        var playerDetail = new TextBlock { TextWrapping = TextWrapping.Wrap };
        playerDetail.Classes.Add("caption");
        playerDetail.Bind(TextBlock.TextProperty, new Binding("ModalPlayerSubheader"));

        var modes = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // The mode commands receive the plain strings "permanent" or "loan". The pills only appear
        // when IsOfferPlayerFromClub is true, so otherwise the modal keeps whatever mode the model
        // sets.
        modes.Children.Add(CreatePill("Transferência definitiva", "SetOfferModeCommand", "permanent", "IsPermanentOfferMode"));
        modes.Children.Add(CreatePill("Empréstimo", "SetOfferModeCommand", "loan", "IsLoanOfferMode"));
        modes.Bind(Visual.IsVisibleProperty, new Binding("IsOfferPlayerFromClub"));

        // Preset parameters are strings such as "-10" or "20", not numbers, so the percent command
        // has to parse them. "Valor justo" sends null to a different command.
        var fee = CreateField("Valor da transferência (R$)", "OfferFeeText",
            CreatePresetButton("-10%", "AdjustFeeByPercentCommand", "-10"),
            CreatePresetButton("+10%", "AdjustFeeByPercentCommand", "10"),
            CreatePresetButton("+20%", "AdjustFeeByPercentCommand", "20"),
            CreatePresetButton("Valor justo", "ResetFeeToFairCommand", null));
        fee.Bind(Visual.IsVisibleProperty, new Binding("IsPermanentFeeVisible"));

        // The contract-seasons combo is passed as an extra, so it sits on the same wrapping row as
        // the salary input and its presets.
        var contract = new ComboBox { MinWidth = 90 };
        contract.Bind(ItemsControl.ItemsSourceProperty, new Binding("ContractSeasonOptions"));
        contract.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("OfferContractSeasons") { Mode = BindingMode.TwoWay });
        var salary = CreateField("Salário mensal (R$) • temporadas de contrato", "OfferSalaryText",
            CreatePresetButton("-10%", "AdjustSalaryByPercentCommand", "-10"),
            CreatePresetButton("+10%", "AdjustSalaryByPercentCommand", "10"),
            CreatePresetButton("+20%", "AdjustSalaryByPercentCommand", "20"),
            contract);
        salary.Bind(Visual.IsVisibleProperty, new Binding("IsPermanentOfferMode"));

        var wageShare = new ComboBox { MinWidth = 90 };
        wageShare.Bind(ItemsControl.ItemsSourceProperty, new Binding("LoanWageShareOptions"));
        wageShare.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("LoanWageSharePercent") { Mode = BindingMode.TwoWay });
        // The loan presets send named keys ("zero", "suggested", "plus15") rather than
        // percentages. The wage-share combo shares the row with them.
        var loan = CreateField("Taxa de empréstimo (R$) • % do salário pago por você", "LoanFeeText",
            CreatePresetButton("Sem taxa", "SetLoanFeePresetCommand", "zero"),
            CreatePresetButton("Sugerida", "SetLoanFeePresetCommand", "suggested"),
            CreatePresetButton("+15%", "SetLoanFeePresetCommand", "plus15"),
            wageShare);
        loan.Bind(Visual.IsVisibleProperty, new Binding("IsLoanFieldsVisible"));

        var impact = new TextBlock { TextWrapping = TextWrapping.Wrap };
        impact.Classes.Add("caption");
        impact.Bind(TextBlock.TextProperty, new Binding("ModalBalanceImpactText"));

        // FindBrush looks the brush up once, when the view is built. If no brush is found,
        // Foreground is set to null.
        var error = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = FindBrush("DangerTextBrush") };
        error.Bind(TextBlock.TextProperty, new Binding("ModalErrorMessage"));
        var errorBanner = new Border { Child = error };
        errorBanner.Classes.Add("banner-danger");
        errorBanner.Bind(Visual.IsVisibleProperty, new Binding("HasModalError"));

        var cancel = new Button { Content = "Cancelar" };
        cancel.Classes.Add("secondary");
        cancel.Bind(Button.CommandProperty, new Binding("CancelOfferModalCommand"));
        var submit = new Button();
        submit.Classes.Add("primary");
        // The submit label is bound rather than fixed, so the model can reword the button for each
        // mode.
        submit.Bind(ContentControl.ContentProperty, new Binding("SubmitOfferButtonText"));
        submit.Bind(Button.CommandProperty, new Binding("SubmitOfferCommand"));
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        actions.Children.Add(cancel);
        actions.Children.Add(submit);

        var stack = new StackPanel { Spacing = 12 };
        stack.Children.Add(title);
        stack.Children.Add(player);
        stack.Children.Add(playerDetail);
        stack.Children.Add(modes);
        stack.Children.Add(fee);
        stack.Children.Add(salary);
        stack.Children.Add(loan);
        stack.Children.Add(impact);
        // The counter-offer panel is built in the same DataContext as the offer form. It appears
        // inside the open offer modal, between the balance impact and the error banner.
        stack.Children.Add(BuildCounterOfferPanel());
        stack.Children.Add(errorBanner);
        stack.Children.Add(actions);
        return stack;
    }

    /// <summary>
    /// Shows the selling club's reply when HasPendingCounterOffer is true. The accept button's
    /// enabled state is bound to CanAcceptCounterOffer, and CounterOfferDisabledReason is shown
    /// below the buttons. The two "Igualar" buttons appear only when HasPendingTransferCounter is
    /// true.
    /// </summary>
    private static Control BuildCounterOfferPanel()
    {
        var heading = new TextBlock { Text = "Contraproposta do clube", FontWeight = FontWeight.Bold };
        var message = new TextBlock { TextWrapping = TextWrapping.Wrap };
        message.Bind(TextBlock.TextProperty, new Binding("CounterOfferMessage"));
        var rounds = new TextBlock();
        rounds.Classes.Add("caption");
        rounds.Bind(TextBlock.TextProperty, new Binding("CounterOfferRoundsLabel"));

        var accept = new Button { Content = "Aceitar contraproposta" };
        accept.Classes.Add("primary");
        accept.Bind(Button.CommandProperty, new Binding("AcceptCounterOfferCommand"));
        accept.Bind(IsEnabledProperty, new Binding("CanAcceptCounterOffer"));
        // A null parameter means these match commands receive no value and must take the amounts
        // from the pending counter itself.
        var matchFee = CreatePresetButton("Igualar valor", "MatchCounterOfferFeeCommand", null);
        matchFee.Bind(Visual.IsVisibleProperty, new Binding("HasPendingTransferCounter"));
        var matchSalary = CreatePresetButton("Igualar salário", "MatchCounterOfferSalaryCommand", null);
        matchSalary.Bind(Visual.IsVisibleProperty, new Binding("HasPendingTransferCounter"));
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(accept);
        buttons.Children.Add(matchFee);
        buttons.Children.Add(matchSalary);

        var disabledReason = new TextBlock();
        disabledReason.Classes.Add("caption");
        disabledReason.Bind(TextBlock.TextProperty, new Binding("CounterOfferDisabledReason"));

        var stack = new StackPanel { Spacing = 6 };
        stack.Children.Add(heading);
        stack.Children.Add(message);
        stack.Children.Add(rounds);
        stack.Children.Add(buttons);
        stack.Children.Add(disabledReason);

        var panel = new Border { Child = stack };
        panel.Classes.Add("banner-info");
        panel.Bind(Visual.IsVisibleProperty, new Binding("HasPendingCounterOffer"));
        return panel;
    }

    /// <summary>
    /// Builds the modal used to answer an offer with a counter-proposal. It has a fee field with
    /// upward percentage presets, a status banner, an optional row for accepting the final counter
    /// amount, and cancel and submit actions.
    /// </summary>
    private Control BuildIncomingCounterModal()
    {
        var title = new TextBlock { Text = "Contraproposta" };
        title.Classes.Add("h2");
        var header = new TextBlock();
        header.Classes.Add("h3");
        header.Bind(TextBlock.TextProperty, new Binding("IncomingCounterHeader"));
        var subheader = new TextBlock { TextWrapping = TextWrapping.Wrap };
        subheader.Classes.Add("caption");
        subheader.Bind(TextBlock.TextProperty, new Binding("IncomingCounterSubheader"));

        // Only rising presets are offered here. For example, "+20" sends the string "20" to
        // AdjustIncomingCounterByPercentCommand.
        var fee = CreateField("Valor pedido (R$)", "IncomingCounterFeeText",
            CreatePresetButton("+10%", "AdjustIncomingCounterByPercentCommand", "10"),
            CreatePresetButton("+20%", "AdjustIncomingCounterByPercentCommand", "20"),
            CreatePresetButton("+30%", "AdjustIncomingCounterByPercentCommand", "30"));

        var status = new TextBlock { TextWrapping = TextWrapping.Wrap };
        status.Bind(TextBlock.TextProperty, new Binding("IncomingCounterStatusMessage"));
        var statusBanner = new Border { Child = status };
        statusBanner.Classes.Add("banner-info");
        statusBanner.Bind(Visual.IsVisibleProperty, new Binding("HasIncomingCounterStatus"));

        // Like the offers tab label, only the middle Run is bound, so the fixed prefix stays while
        // the amount updates.
        var finalText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeight.SemiBold };
        finalText.Inlines!.Add(new Run { Text = "Proposta final: " });
        var finalFee = new Run();
        finalFee.Bind(Run.TextProperty, new Binding("AiFinalCounterFeeDisplay"));
        finalText.Inlines.Add(finalFee);
        var acceptFinal = new Button { Content = "Aceitar proposta final" };
        acceptFinal.Classes.Add("primary");
        acceptFinal.Bind(Button.CommandProperty, new Binding("AcceptAiFinalCounterCommand"));
        var finalRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        finalRow.Children.Add(finalText);
        finalRow.Children.Add(acceptFinal);
        finalRow.Bind(Visual.IsVisibleProperty, new Binding("HasAiFinalCounterOffer"));

        var cancel = new Button { Content = "Cancelar" };
        cancel.Classes.Add("secondary");
        cancel.Bind(Button.CommandProperty, new Binding("CancelIncomingCounterModalCommand"));
        var submit = new Button { Content = "Enviar contraproposta" };
        submit.Classes.Add("primary");
        submit.Bind(Button.CommandProperty, new Binding("SubmitIncomingCounterCommand"));
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        actions.Children.Add(cancel);
        actions.Children.Add(submit);

        var stack = new StackPanel { Spacing = 12 };
        stack.Children.Add(title);
        stack.Children.Add(header);
        stack.Children.Add(subheader);
        stack.Children.Add(fee);
        stack.Children.Add(statusBanner);
        stack.Children.Add(finalRow);
        stack.Children.Add(actions);
        return stack;
    }

    /// <summary>
    /// An instance method because it attaches the view's OnCurrencyInputLostFocus to every input it
    /// creates. All fee, salary and loan fields therefore get that handler when focus leaves them.
    /// </summary>
    private StackPanel CreateField(string label, string textPath, params Control[] extras)
    {
        var caption = new TextBlock { Text = label };
        caption.Classes.Add("form-label");

        var input = new TextBox { MinWidth = 180 };
        input.Classes.Add("input");
        // The two-way binding sends the raw typed text to the model's string property. Any parsing
        // happens in the model or the focus handler.
        input.Bind(TextBox.TextProperty, new Binding(textPath) { Mode = BindingMode.TwoWay });
        input.LostFocus += OnCurrencyInputLostFocus;

        var row = new WrapPanel { Orientation = Orientation.Horizontal, ItemSpacing = 6, LineSpacing = 6 };
        row.Children.Add(input);
        // Extras are appended after the input in the order given. The WrapPanel moves them to a
        // new line when the modal is narrow.
        foreach (var extra in extras)
        {
            row.Children.Add(extra);
        }

        var field = new StackPanel { Spacing = 4 };
        field.Children.Add(caption);
        field.Children.Add(row);
        return field;
    }

    /// <summary>
    /// CommandParameter is the raw string, or null, exactly as passed. Each command decides how to
    /// interpret it.
    /// </summary>
    private static Button CreatePresetButton(string text, string commandPath, string? parameter)
    {
        var button = new Button { Content = text, CommandParameter = parameter };
        button.Classes.Add("tiny-filter");
        button.VerticalAlignment = VerticalAlignment.Center;
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Used for the offer-mode toggle. The "selected" class follows the bound flag, so the
    /// highlighted pill reflects the model's mode and not the last click.
    /// </summary>
    private static Button CreatePill(string text, string commandPath, string parameter, string selectedPath)
    {
        var pill = new Button { Content = text, CommandParameter = parameter };
        pill.Classes.Add("tactical-pill");
        pill.BindClass("selected", new Binding(selectedPath), null!);
        pill.Bind(Button.CommandProperty, new Binding(commandPath));
        return pill;
    }

    /// <summary>
    /// Centres the body in a card at most 640 wide, inside a scroll viewer, on a translucent
    /// full-size backdrop. Because the backdrop covers the page beneath it while visible, the
    /// visibility path decides when the page is blocked.
    /// </summary>
    private static Control CreateModal(Control body, string visibilityPath)
    {
        var card = new Border
        {
            MaxWidth = 640,
            Padding = new Thickness(22),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = body
        };
        card.Classes.Add("card");

        // The uint is read as ARGB, so the top byte sets the backdrop's opacity.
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
        modal.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return modal;
    }

    /// <summary>
    /// Returns null when there is no current application. Any lookup result that is not an IBrush,
    /// including a key that is not found, also gives null.
    /// </summary>
    private static IBrush? FindBrush(string key) => Application.Current?.FindResource(key) as IBrush;
}
