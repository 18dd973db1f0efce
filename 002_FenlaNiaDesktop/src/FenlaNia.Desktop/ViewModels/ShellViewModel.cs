/*
 * Drives the club window after a career is opened: it keeps the persisted ActiveCareerContext from
 * which the header strip, balance, next-match and market indicators are computed, and owns one
 * child view model per side-menu section plus optional overlays for pre-match, live match and
 * season turnover. Each child screen is built in the constructor from a snapshot loaded through
 * CareerSessionService and is later re-fed through its Refresh method. Child screens call back
 * into this class through delegates (navigate, refresh, accept or dismiss offers, news read), so
 * reloads of Context stay in one place. Navigating reloads only the target section's snapshot and
 * adopts the Context it carries, while RefreshCareerState reloads every screen. The main action
 * runs a fixed chain of checks before opening the pre-match overlay, which hands off to the live
 * match, whose exit navigates back into a section.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel raiz da janela única autenticada:
/// <c>Login → Painel do Clube</c>. A barra superior do clube cruza todo o
/// conteúdo central, e o <c>Painel</c> é filho dela — a navegação pelo menu lateral
/// (Elenco, Mercado, Finanças, Notícias) e o retorno a este Painel acontecem sem nunca
/// sair da janela nem alterar a barra. Da tela do Login só se chega a esta (continuar/nova
/// carreira), e dela só <em>se volta</em> à tela do Login via botão deliberado "Menu
/// Principal" na parte inferior do menu lateral. Substitui o Login autenticado quando
/// a tela do clube entra em cena.
/// </summary>
public sealed partial class ShellViewModel : ObservableObject
{
    /// <summary>
    /// Single gateway for every load, save and career mutation. Each call here is keyed by SaveId,
    /// which is read from the current Context.
    /// </summary>
    private readonly CareerSessionService _sessionService;
    /// <summary>
    /// Supplied by the window owner and invoked only by ReturnToMainMenu. This class never leaves
    /// the shell by itself.
    /// </summary>
    private readonly Action _onReturnToMainMenu;
    /// <summary>
    /// Optional factory invoked once per live match started. When it is null, the live match
    /// receives a null timer and picks its own.
    /// </summary>
    private readonly Func<ILiveMatchTimer>? _liveMatchTimerFactory;

    /// <param name="liveMatchTimerFactory">Fábrica do relógio de partida ao vivo; <c>null</c> deixa o relógio padrão a cargo da partida ao vivo.</param>
    public ShellViewModel(CareerSessionService sessionService, ActiveCareerContext context, Action onReturnToMainMenu, Func<ILiveMatchTimer>? liveMatchTimerFactory = null)
    {
        // Each required dependency is checked up front, so a null throws before any snapshot is
        // loaded or any child screen is built.
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _onReturnToMainMenu = onReturnToMainMenu ?? throw new ArgumentNullException(nameof(onReturnToMainMenu));
        _liveMatchTimerFactory = liveMatchTimerFactory;
        // Uses the timestamp stored in the context summary. SaveCareer later replaces the label
        // with the timestamp that the save call returns.
        _lastSavedLabel = $"Salvo em {ClubVisualHelper.FormatLocalTimestamp(context.Summary.LastSavedAtUtc)}";
        // The header stripe hex is derived from the club's two colours, and the text hex is then
        // picked to be readable on that stripe. Outside the constructor, only AcceptJobOffer
        // recomputes these four values, so they change only when the player's club changes.
        ClubStripeHex = ClubVisualHelper.GetHeaderStripeHex(context.Summary.PlayerClubPrimaryColor, context.Summary.PlayerClubSecondaryColor);
        ClubHeaderTextHex = ClubVisualHelper.GetReadableTextHex(ClubStripeHex);
        // Color.Parse throws on a string it cannot read, so both hex helpers must return parseable
        // colour strings.
        ClubStripeBrush = new SolidColorBrush(Color.Parse(ClubStripeHex));
        ClubHeaderTextBrush = new SolidColorBrush(Color.Parse(ClubHeaderTextHex));
        // The dashboard gets callbacks into this class for navigation and job offers, so accepting
        // or dismissing an offer reloads the shell, not only the dashboard.
        Dashboard = new ClubDashboardViewModel(
            _sessionService.PackDirectory,
            initialSnapshot: _sessionService.LoadClubDashboard(context.Summary.SaveId),
            navigateTo: NavigateTo,
            onAcceptJobOffer: AcceptJobOffer,
            onDismissJobOffers: DismissJobOffers);
        // After a saved squad change, the squad screen calls OnSquadOrTacticsMutated so that
        // dashboard, market and finances pick up the new state.
        SquadAndTactics = new SquadAndTacticsViewModel(
            _sessionService,
            context.Summary.SaveId,
            _sessionService.LoadSquadAndTactics(context.Summary.SaveId),
            onDataMutated: OnSquadOrTacticsMutated);
        // The championship screen receives OpenMarketPlayer, so a make-an-offer action switches
        // the shell to the market section.
        Championship = new ChampionshipViewModel(_sessionService, context.Summary.SaveId, _sessionService.LoadChampionship(context.Summary.SaveId), OpenMarketPlayer);
        // The market is handed RefreshCareerState and NavigateTo, so a market action can trigger a
        // full reload or a section change.
        Market = new MarketViewModel(_sessionService, context.Summary.SaveId, _sessionService.LoadMarket(context.Summary.SaveId), RefreshCareerState, NavigateTo);
        Finances = new FinancesViewModel(_sessionService.LoadFinances(context.Summary.SaveId));
        // OnNewsReadChanged keeps the unread counter in the header in step after news items are
        // marked read.
        NewsCenter = new NewsCenterViewModel(_sessionService, context.Summary.SaveId, _sessionService.LoadNewsCenter(context.Summary.SaveId), OnNewsReadChanged);
        // History is built without a snapshot. It loads its own data in Refresh, which this class
        // calls only when the history section is shown or already active.
        History = new CareerHistoryViewModel(_sessionService, SaveId, context.Summary.PlayerClubId, context.ClubFullName);
        // The callback reads IsIncompleteBenchConfirmationOpen at the moment it is called, not at
        // construction, so it follows the pending bench snapshot.
        IncompleteBenchConfirmation = new ConfirmationFocusRequest(() => IsIncompleteBenchConfirmationOpen);
    }

    /// <summary>Focus request of the incomplete-bench confirmation (the view focuses "continue" when it opens).</summary>
    public ConfirmationFocusRequest IncompleteBenchConfirmation { get; }

    /// <summary>Aba fixa "Painel do Clube", a tela inicial desta janela.</summary>
    public ClubDashboardViewModel Dashboard { get; }

    /// <summary>Ecrã "Elenco &amp; Tática" carregável a partir do menu lateral.</summary>
    public SquadAndTacticsViewModel SquadAndTactics { get; }

    /// <summary>Ecrã "Campeonato" carregável a partir do menu lateral.</summary>
    public ChampionshipViewModel Championship { get; }

    /// <summary>Ecrã "Mercado de Transferências" carregável a partir do menu lateral.</summary>
    public MarketViewModel Market { get; }

    /// <summary>Ecrã "Finanças" carregável a partir do menu lateral.</summary>
    public FinancesViewModel Finances { get; }

    /// <summary>Ecrã "Central de Notícias" carregável a partir do menu lateral.</summary>
    public NewsCenterViewModel NewsCenter { get; }

    /// <summary>Ecrã "Histórico da carreira" carregável a partir do menu lateral.</summary>
    public CareerHistoryViewModel History { get; }

    /// <summary>
    /// These pass-through getters read Context on each access. The attribute on the context field
    /// raises their change notifications whenever Context is reassigned, apart from PackDirectory,
    /// SaveId, CareerName and ManagerName.
    /// </summary>
    public string PackDirectory => _sessionService.PackDirectory;
    public string SaveId => Context.Summary.SaveId;
    public string CareerName => Context.Summary.CareerName;
    public string ManagerName => Context.Summary.ManagerName;
    public string ClubFullName => Context.ClubFullName;
    public string ClubShortName => Context.ClubShortName;
    public string ClubAbbreviation => Context.Summary.PlayerClubAbbreviation;
    public string ClubPrimaryColor => Context.Summary.PlayerClubPrimaryColor;
    public string ClubSecondaryColor => Context.Summary.PlayerClubSecondaryColor;

    /// <summary>C21 — Nome do arquivo do escudo oficial do clube do jogador (<c>player_club_crest_file</c>).</summary>
    public string? ClubCrestFile => Context.Summary.PlayerClubCrestFile;

    /// <summary>
    /// This initial value is overwritten in the constructor before any binding can read it. It only
    /// gives the field a value at declaration.
    /// </summary>
    private string _clubStripeHex = "#10B981";
    public string ClubStripeHex
    {
        get => _clubStripeHex;
        private set => SetProperty(ref _clubStripeHex, value);
    }

    private string _clubHeaderTextHex = "#FFFFFF";
    public string ClubHeaderTextHex
    {
        get => _clubHeaderTextHex;
        private set => SetProperty(ref _clubHeaderTextHex, value);
    }

    /// <summary>
    /// Like the hex fields, these default brushes are created during field initialization and
    /// replaced by the constructor body.
    /// </summary>
    private IBrush _clubStripeBrush = new SolidColorBrush(Color.Parse("#10B981"));
    public IBrush ClubStripeBrush
    {
        get => _clubStripeBrush;
        private set => SetProperty(ref _clubStripeBrush, value);
    }

    private IBrush _clubHeaderTextBrush = new SolidColorBrush(Color.Parse("#FFFFFF"));
    public IBrush ClubHeaderTextBrush
    {
        get => _clubHeaderTextBrush;
        private set => SetProperty(ref _clubHeaderTextBrush, value);
    }

    /// <summary>
    /// A new brush is built from BalanceTextHex on every read. It is listed in the context
    /// notifications, so bindings re-read it when the balance changes.
    /// </summary>
    public IBrush BalanceTextBrush => new SolidColorBrush(Color.Parse(BalanceTextHex));

    /// <summary>
    /// The cup form is used only when the current round is a cup round and a non-blank stage label
    /// exists; otherwise the league form is used. For example, league round 12 of 20 yields "Rodada
    /// 12/20" after the season label.
    /// </summary>
    public string SeasonAndRoundLabel =>
        Context.IsCurrentRoundCup && !string.IsNullOrWhiteSpace(Context.CurrentCupStageLabel)
            ? $"Temp. {Context.Summary.CurrentSeasonYearLabel} • Copa • {Context.CurrentCupStageLabel}"
            : $"Temp. {Context.Summary.CurrentSeasonYearLabel} • Rodada {Context.CurrentLeagueRound}/{Context.LeagueTotalRounds}";

    /// <summary>
    /// The colour switches at zero. A balance of exactly zero counts as non-negative and uses the
    /// positive hex.
    /// </summary>
    public string BalanceDisplay => FinancialEngine.FormatCurrency(Context.ClubBalance);
    public bool IsBalanceNegative => Context.ClubBalance < 0;
    public string BalanceTextHex => IsBalanceNegative ? "#F87171" : "#34D399";

    /// <summary>Próximo jogo do calendário ou rótulo de temporada encerrada.</summary>
    public string NextMatchLabel =>
        Context.NextMatch is not null
            ? $"vs. {Context.NextMatch.OpponentAbbreviation} • {(Context.NextMatch.IsHome ? "Casa" : "Fora")}"
            : "Temporada encerrada";

    /// <summary>Detalhe do próximo jogo: nome do adversário e local.</summary>
    public string NextMatchDetailLabel =>
        Context.NextMatch is not null
            ? $"{Context.NextMatch.OpponentShortName} ({(Context.NextMatch.IsHome ? $"em {Context.StadiumName}" : "fora de casa")})"
            : "Sem jogos pendentes na temporada atual";

    /// <summary>
    /// A null NextMatch makes the null-conditional yield null, which compares false, so there is no
    /// derby flag when no match is pending.
    /// </summary>
    public bool IsNextMatchDerby => Context.NextMatch?.IsDerby == true;

    /// <summary>
    /// The N0 format adds culture-specific group separators and no decimals. For example, 45000
    /// renders as "45,000" or "45.000" depending on the current culture.
    /// </summary>
    public string StadiumSummary => $"{Context.StadiumName} ({Context.StadiumCapacity:N0} lugares)";
    /// <summary>
    /// Any difficulty value outside the three listed cases falls back to the "Normal" label.
    /// </summary>
    public string DifficultyLabel => Context.Summary.Difficulty switch
    {
        DifficultyLevel.Easy => "Fácil",
        DifficultyLevel.Normal => "Normal",
        DifficultyLevel.Hard => "Difícil",
        _ => "Normal"
    };

    public string SackingProtectionLabel => Context.Summary.AllowSacking ? "Demissão ativa" : "Protegido contra demissão";

    /// <summary>Badge do mini-calendário do mercado — só existe na temporada regular, enquanto a janela do clube ou a de livres estiver aberta; <c>null</c> nos demais momentos.</summary>
    public string? MarketBadgeText
    {
        get
        {
            // Outside the regular season (for example during season turnover) no badge is shown,
            // whatever the round number.
            if (Context.Summary.Phase != CareerPhase.InSeason)
            {
                return null;
            }

            // The club window is checked first, so when both windows report open for a round the
            // badge says "Aberta", not "Livres".
            var round = Context.CurrentLeagueRound;
            if (TransferMarketService.IsClubTransferWindowOpen(round))
            {
                return "Aberta";
            }

            return TransferMarketService.IsFreeAgentSigningOpen(round) ? "Livres" : null;
        }
    }

    /// <summary>
    /// Null and empty both mean no badge, which matches the null returned in the closed and
    /// off-season cases.
    /// </summary>
    public bool HasMarketBadge => !string.IsNullOrEmpty(MarketBadgeText);

    /// <summary>Indicador de estado da janela de mercado visível fora da tela de Mercado.</summary>
    public bool IsMarketWindowOpen =>
        Context.Summary.Phase == CareerPhase.InSeason &&
        TransferMarketService.IsClubTransferWindowOpen(Context.CurrentLeagueRound);

    public string MarketWindowTooltip => IsMarketWindowOpen ? "Janela Aberta" : "Janela Fechada";

    public string MarketWindowAccessibleName => $"Mercado de Transferências: {MarketWindowTooltip}";

    public string MarketWindowIndicatorHex => IsMarketWindowOpen ? "#10B981" : "#F87171"; // Verde / Vermelho

    /// <summary>
    /// Like BalanceTextBrush, a fresh brush is built on each read, and the context notification
    /// list covers it.
    /// </summary>
    public IBrush MarketWindowIndicatorBrush => new SolidColorBrush(Color.Parse(MarketWindowIndicatorHex));

    /// <summary>Contagem de notícias não lidas exposta pelo Envelope.</summary>
    public int UnreadNewsCount => Context.UnreadNewsCount;

    /// <summary>Indica se há notícias não lidas.</summary>
    public bool HasUnreadNews => UnreadNewsCount > 0;

    /// <summary>Seção ativa do conteúdo central do shell.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPainelActive))]
    [NotifyPropertyChangedFor(nameof(IsElencoActive))]
    [NotifyPropertyChangedFor(nameof(IsCampeonatoActive))]
    [NotifyPropertyChangedFor(nameof(IsMercadoActive))]
    [NotifyPropertyChangedFor(nameof(IsFinancasActive))]
    [NotifyPropertyChangedFor(nameof(IsNoticiasActive))]
    [NotifyPropertyChangedFor(nameof(IsHistoricoActive))]
    [NotifyPropertyChangedFor(nameof(IsPlaceholderSectionActive))]
    [NotifyPropertyChangedFor(nameof(ActiveSectionTitle))]
    [NotifyPropertyChangedFor(nameof(ActiveSectionDescription))]
    private ShellSection _activeSection = ShellSection.Painel;

    /// <summary>
    /// The pre-match overlay. A non-null value hides the shell through IsShellVisible until the
    /// match starts or the overlay is dropped.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPreMatchActive))]
    [NotifyPropertyChangedFor(nameof(IsShellVisible))]
    private PreMatchViewModel? _activePreMatch;

    /// <summary>Partida ao vivo ativa — cobre o shell enquanto a partida roda ou é revelada.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLiveMatchActive))]
    [NotifyPropertyChangedFor(nameof(IsShellVisible))]
    private LiveMatchViewModel? _activeLiveMatch;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSeasonTransitionActive))]
    [NotifyPropertyChangedFor(nameof(IsShellVisible))]
    private SeasonTransitionViewModel? _activeSeasonTransition;

    /// <summary>
    /// The pending snapshot doubles as the open flag of the incomplete-bench dialog. Storing it
    /// opens the dialog, and clearing it closes the dialog.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIncompleteBenchConfirmationOpen))]
    private PreMatchSnapshot? _pendingIncompleteBenchPreMatch;

    /// <summary>
    /// Same pattern for the unavailable-starters dialog. The snapshot is kept so that continuing
    /// can open the pre-match without reloading it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUnavailableStartersConfirmationOpen))]
    private PreMatchSnapshot? _pendingUnavailableStartersPreMatch;

    /// <summary>
    /// Set by ShowUnavailableStartersConfirmation only when every unavailable starter has cover.
    /// ContinueWithAutomaticSubstitution refuses to proceed while it is false.
    /// </summary>
    [ObservableProperty]
    private bool _canContinueWithAutomaticSubstitution;

    public bool IsPreMatchActive => ActivePreMatch is not null;
    public bool IsLiveMatchActive => ActiveLiveMatch is not null;
    public bool IsSeasonTransitionActive => ActiveSeasonTransition is not null;
    public bool IsIncompleteBenchConfirmationOpen => PendingIncompleteBenchPreMatch is not null;
    public bool IsUnavailableStartersConfirmationOpen => PendingUnavailableStartersPreMatch is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUnavailableStartersBenchWarning))]
    private string _unavailableStartersBenchWarning = string.Empty;

    /// <summary>
    /// An empty string means the combined dialog shows no bench note. The clear and show paths set
    /// it to empty rather than null.
    /// </summary>
    public bool HasUnavailableStartersBenchWarning => !string.IsNullOrEmpty(UnavailableStartersBenchWarning);

    /// <summary>Status de feedback transitório exibido na barra superior do shell.</summary>
    [ObservableProperty]
    private string? _statusFeedback;

    /// <summary>
    /// Generated partial hook that runs after StatusFeedback changes. HasStatusFeedback carries no
    /// notify attribute, so this hook raises its change instead.
    /// </summary>
    partial void OnStatusFeedbackChanged(string? value) => OnPropertyChanged(nameof(HasStatusFeedback));

    /// <summary>
    /// Whitespace-only feedback counts as absent, so such a message is not shown.
    /// </summary>
    public bool HasStatusFeedback => !string.IsNullOrWhiteSpace(StatusFeedback);

    [ObservableProperty]
    private string _lastSavedLabel;

    [ObservableProperty]
    private string _unavailableStartersTitle = string.Empty;

    [ObservableProperty]
    private string _unavailableStartersMessage = string.Empty;

    [ObservableProperty]
    private string _unavailableStartersList = string.Empty;

    [ObservableProperty]
    private string _incompleteBenchTitle = string.Empty;

    [ObservableProperty]
    private string _incompleteBenchMessage = string.Empty;

    [ObservableProperty]
    private string _incompleteBenchSummary = string.Empty;

    /// <summary>Estado persistido da carreira ativa, do qual derivam a barra do clube e os indicadores do shell.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ClubFullName), nameof(ClubShortName), nameof(ClubAbbreviation), nameof(ClubPrimaryColor), nameof(ClubSecondaryColor), nameof(ClubCrestFile))]
    [NotifyPropertyChangedFor(nameof(SeasonAndRoundLabel), nameof(BalanceDisplay), nameof(IsBalanceNegative), nameof(BalanceTextHex), nameof(BalanceTextBrush), nameof(NextMatchLabel), nameof(NextMatchDetailLabel), nameof(IsNextMatchDerby), nameof(IsSeasonTransitionPhase), nameof(PrimaryActionButtonText), nameof(MarketBadgeText), nameof(HasMarketBadge), nameof(IsMarketWindowOpen), nameof(MarketWindowTooltip), nameof(MarketWindowAccessibleName), nameof(MarketWindowIndicatorBrush), nameof(UnreadNewsCount), nameof(HasUnreadNews))]
    private ActiveCareerContext _context;

    /// <summary>
    /// The shell hides while any of the three overlays is set. The dialog flags do not take part,
    /// because those dialogs show over the shell.
    /// </summary>
    public bool IsShellVisible => !IsPreMatchActive && !IsLiveMatchActive && !IsSeasonTransitionActive;
    public bool IsSeasonTransitionPhase => Context.Summary.Phase == CareerPhase.SeasonTransition;

    /// <summary>
    /// The same main button either opens the season turnover or starts the next-match flow;
    /// PlayRound makes the same phase check.
    /// </summary>
    public string PrimaryActionButtonText => IsSeasonTransitionPhase ? "🏆 Virar Temporada" : "▶ Próximo Jogo";

    public bool IsPainelActive => ActiveSection == ShellSection.Painel;
    public bool IsElencoActive => ActiveSection == ShellSection.ElencoETatica;
    public bool IsCampeonatoActive => ActiveSection == ShellSection.Campeonato;
    public bool IsMercadoActive => ActiveSection == ShellSection.Mercado;
    public bool IsFinancasActive => ActiveSection == ShellSection.Financas;
    public bool IsNoticiasActive => ActiveSection == ShellSection.Noticias;
    public bool IsHistoricoActive => ActiveSection == ShellSection.Historico;
    /// <summary>
    /// True only for a ShellSection value outside the seven handled sections, for which the view
    /// shows a placeholder.
    /// </summary>
    public bool IsPlaceholderSectionActive => ActiveSection is not (ShellSection.Painel or ShellSection.ElencoETatica or ShellSection.Campeonato or ShellSection.Mercado or ShellSection.Financas or ShellSection.Noticias or ShellSection.Historico);

    /// <summary>
    /// The dashboard title embeds ClubShortName, so its text depends on the current club.
    /// </summary>
    public string ActiveSectionTitle => ActiveSection switch
    {
        ShellSection.Painel => $"Painel de {ClubShortName}",
        ShellSection.ElencoETatica => "Elenco & Tática",
        ShellSection.Campeonato => "Campeonato",
        ShellSection.Mercado => "Mercado de Transferências",
        ShellSection.Financas => "Finanças",
        ShellSection.Noticias => "Central de Notícias",
        ShellSection.Historico => "Histórico da carreira",
        _ => "Painel"
    };

    /// <summary>
    /// The history section has no case here and falls through to the empty default.
    /// </summary>
    public string ActiveSectionDescription => ActiveSection switch
    {
        ShellSection.Painel => "Visão rápida do próximo desafio, momento na tabela, finanças, mercado e manchetes.",
        ShellSection.ElencoETatica => "Ajuste a escalação, a tática e os cobradores.",
        ShellSection.Campeonato => "Classificação completa, rodadas e artilharia do campeonato.",
        ShellSection.Mercado => "Busca de jogadores, propostas e movimentações da liga serão habilitadas na Tela 6 (TASK-14).",
        ShellSection.Financas => "Termômetro mensal e extrato detalhado serão habilitados na Tela 7 (TASK-14).",
        ShellSection.Noticias => "Feed completo de manchetes da liga será habilitado na Central de Notícias (TASK-14).",
        _ => string.Empty
    };

    /// <summary>Recarrega dashboard, temporada, saldo e notícias a partir do banco.</summary>
    /// <remarks>Revalida também os ecrãs já carregados (Elenco &amp; Tática, Campeonato, Mercado, Finanças, Notícias e, se ativo, Histórico) para que nenhum deles exiba estado antigo da carreira.</remarks>
    public void RefreshCareerState()
    {
        // Every snapshot is loaded before any state is assigned. If any load throws, Context and
        // all screens keep their previous values instead of ending up half refreshed.
        var snapshot = _sessionService.LoadClubDashboard(SaveId);
        var squadSnapshot = _sessionService.LoadSquadAndTactics(SaveId);
        var championshipSnapshot = _sessionService.LoadChampionship(SaveId);
        var marketSnapshot = _sessionService.LoadMarket(SaveId);
        var financesSnapshot = _sessionService.LoadFinances(SaveId);
        var newsSnapshot = _sessionService.LoadNewsCenter(SaveId);

        // Reassigning Context raises notifications for the whole header (balance, round, next
        // match, market and unread indicators).
        Context = snapshot.Context;
        LastSavedLabel = $"Salvo em {ClubVisualHelper.FormatLocalTimestamp(Context.Summary.LastSavedAtUtc)}";
        Dashboard.Refresh(snapshot);
        SquadAndTactics.Refresh(squadSnapshot);
        Championship.Refresh(championshipSnapshot);
        Market.Refresh(marketSnapshot);
        Finances.Refresh(financesSnapshot);
        NewsCenter.Refresh(newsSnapshot);
        // History is reloaded only when visible; NavigateTo refreshes it when the user later opens
        // that section.
        if (IsHistoricoActive)
        {
            History.Refresh();
        }
    }

    /// <summary>
    /// Chamado quando a Central de Notícias marca notícias como lidas sem avançar rodada:
    /// recarrega o contexto e o painel para atualizar <see cref="UnreadNewsCount"/>.
    /// </summary>
    private void OnNewsReadChanged()
    {
        // Only the dashboard snapshot is reloaded. It supplies both the new Context, which holds
        // the unread count, and the dashboard data.
        var snapshot = _sessionService.LoadClubDashboard(SaveId);
        Context = snapshot.Context;
        LastSavedLabel = $"Salvo em {ClubVisualHelper.FormatLocalTimestamp(Context.Summary.LastSavedAtUtc)}";
        Dashboard.Refresh(snapshot);
    }

    private void AcceptJobOffer(int targetClubId)
    {
        try
        {
            // The service call comes first. If it throws, the header colours and the shell state
            // stay as they were, and only the failure message is shown.
            var snapshot = _sessionService.AcceptJobOffer(SaveId, targetClubId);
            // The header colours come from the new club in the returned snapshot.
            // RefreshCareerState does not touch them, so they must be updated here.
            ClubStripeHex = ClubVisualHelper.GetHeaderStripeHex(snapshot.Context.Summary.PlayerClubPrimaryColor, snapshot.Context.Summary.PlayerClubSecondaryColor);
            ClubHeaderTextHex = ClubVisualHelper.GetReadableTextHex(ClubStripeHex);
            ClubStripeBrush = new SolidColorBrush(Color.Parse(ClubStripeHex));
            ClubHeaderTextBrush = new SolidColorBrush(Color.Parse(ClubHeaderTextHex));
            // Exceptions from the full reload are caught by the same handler. In that case the new
            // header colours are already applied while the error message is shown.
            RefreshCareerState();
            // Set after the reload, so the success message is not cleared by anything the reload
            // does.
            StatusFeedback = $"Você assumiu o comando do {snapshot.Context.ClubShortName}!";
        }
        catch (Exception ex)
        {
            StatusFeedback = $"Não foi possível aceitar a proposta: {ex.Message}";
        }
    }

    private void DismissJobOffers()
    {
        // Only the dashboard is refreshed here. Context is not reassigned, so the header keeps the
        // previously loaded state.
        var snapshot = _sessionService.DismissJobOffers(SaveId);
        Dashboard.Refresh(snapshot);
        StatusFeedback = "Propostas recusadas. Foco total no clube atual.";
    }

    /// <summary>Após uma alteração salva em Elenco &amp; Tática, recarrega painel, mercado e finanças.</summary>
    private void OnSquadOrTacticsMutated()
    {
        // Squad and tactics already refreshed itself, so only the screens that depend on it, plus
        // the Context, are reloaded here.
        var dashboardSnapshot = _sessionService.LoadClubDashboard(SaveId);
        var marketSnapshot = _sessionService.LoadMarket(SaveId);
        var financesSnapshot = _sessionService.LoadFinances(SaveId);

        Context = dashboardSnapshot.Context;
        LastSavedLabel = $"Salvo em {ClubVisualHelper.FormatLocalTimestamp(Context.Summary.LastSavedAtUtc)}";
        Dashboard.Refresh(dashboardSnapshot);
        Market.Refresh(marketSnapshot);
        Finances.Refresh(financesSnapshot);
    }

    /// <summary>"Fazer Oferta" na inspeção de clube: abre o jogador no mercado, onde a proposta é feita.</summary>
    private void OpenMarketPlayer(int playerId)
    {
        // NavigateTo reloads the market snapshot first; the player detail is requested only after
        // that refresh.
        NavigateTo(ShellSection.Mercado);
        Market.ShowPlayerDetail(playerId);
    }

    /// <summary>Troca a seção ativa do shell, preservando a barra do clube fixa no topo.</summary>
    [RelayCommand]
    private void NavigateTo(ShellSection section)
    {
        // Any navigation closes both pending match dialogs and drops their snapshots, so leaving a
        // section abandons the prompt without opening the pre-match.
        ClearIncompleteBenchConfirmation();
        ClearUnavailableStartersConfirmation();
        ActiveSection = section;
        // StatusFeedback é transitório: navegar para outra seção o descarta.
        StatusFeedback = null;
        // Only the target section is reloaded, and its snapshot's Context replaces the current
        // one. LastSavedLabel is not updated on these paths.
        if (section == ShellSection.Painel)
        {
            var snapshot = _sessionService.LoadClubDashboard(SaveId);
            Context = snapshot.Context;
            Dashboard.Refresh(snapshot);
        }
        else if (section == ShellSection.ElencoETatica)
        {
            var squadSnapshot = _sessionService.LoadSquadAndTactics(SaveId);
            Context = squadSnapshot.Context;
            SquadAndTactics.Refresh(squadSnapshot);
        }
        else if (section == ShellSection.Campeonato)
        {
            var championshipSnapshot = _sessionService.LoadChampionship(SaveId);
            Context = championshipSnapshot.Context;
            Championship.Refresh(championshipSnapshot);
        }
        else if (section == ShellSection.Mercado)
        {
            var marketSnapshot = _sessionService.LoadMarket(SaveId);
            Context = marketSnapshot.Context;
            Market.Refresh(marketSnapshot);
        }
        else if (section == ShellSection.Financas)
        {
            var financesSnapshot = _sessionService.LoadFinances(SaveId);
            Context = financesSnapshot.Context;
            Finances.Refresh(financesSnapshot);
        }
        else if (section == ShellSection.Noticias)
        {
            var newsSnapshot = _sessionService.LoadNewsCenter(SaveId);
            Context = newsSnapshot.Context;
            NewsCenter.Refresh(newsSnapshot);
        }
        else if (section == ShellSection.Historico)
        {
            // History has no snapshot carrying a Context, so the header state is left untouched
            // here.
            History.Refresh();
        }
    }

    /// <summary>Botão principal: abre a virada de temporada ou prepara o próximo jogo do clube.</summary>
    [RelayCommand]
    private void PlayRound()
    {
        // Season turnover is checked before the sacking check, so the turnover screen opens even
        // for a manager who has been sacked.
        if (Context.Summary.Phase == CareerPhase.SeasonTransition)
        {
            OpenSeasonTransition();
            return;
        }

        // A sacked manager is kept on the dashboard, where the job offers live, and no round is
        // advanced.
        if (Dashboard.IsBoardSacked)
        {
            StatusFeedback = "Você foi desligado pela diretoria. Aceite uma das propostas no Painel do Clube para continuar.";
            ActiveSection = ShellSection.Painel;
            return;
        }

        // Any phase other than InSeason and SeasonTransition ends here with a message.
        if (Context.Summary.Phase != CareerPhase.InSeason)
        {
            StatusFeedback = "Todas as rodadas desta temporada já foram concluídas.";
            return;
        }

        // Sem jogo do clube nesta rodada: avança sem tela de pré-jogo e sem partida.
        if (Context.NextMatch is null)
        {
            // When the player's club has no match, the round is advanced in the service and the
            // whole shell reloaded. A failure only sets an error message.
            try
            {
                _sessionService.AdvanceRoundWithoutPlayerMatch(SaveId);
                RefreshCareerState();
                StatusFeedback = "Rodada da Copa concluída.";
            }
            catch (Exception ex)
            {
                StatusFeedback = $"Não foi possível avançar a rodada: {ex.Message}";
            }

            return;
        }

        try
        {
            // Loading the pre-match, choosing the team and checking availability are all inside
            // one try, so any failure becomes a status message.
            var preMatch = _sessionService.LoadPreMatch(SaveId);
            // The team whose IsPlayerClub flag is set on the home side is used; otherwise the away
            // team is taken as the player's.
            var playerTeam = preMatch.HomeTeam.IsPlayerClub ? preMatch.HomeTeam : preMatch.AwayTeam;

            var benchCount = playerTeam.Bench.Count;

            // Verificar titulares indisponíveis antes de abrir o pré-jogo.
            var availability = _sessionService.LoadStarterAvailability(SaveId, preMatch);
            // Unavailable starters take priority over the bench check. If both apply, the single
            // combined dialog carries the bench note and the separate bench dialog is not shown.
            if (availability.SavedStarters.Count > 0 || availability.StillUnavailableAfterAutoLineup.Count > 0)
            {
                ShowUnavailableStartersConfirmation(preMatch, playerTeam, benchCount, availability);
                // Cleared so that an earlier status message does not stay beside the dialog.
                StatusFeedback = null;
                return;
            }

            // Seven substitutes is the full bench here. For example, 5 listed substitutes open the
            // dialog with 2 open slots.
            if (benchCount < 7)
            {
                ShowIncompleteBenchConfirmation(preMatch, playerTeam, benchCount);
                StatusFeedback = null;
                return;
            }

            OpenPreMatch(preMatch);
        }
        catch (Exception ex)
        {
            StatusFeedback = $"Não foi possível carregar o pré-jogo: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ReviewLineupAfterIncompleteBenchWarning()
    {
        ClearIncompleteBenchConfirmation();
        NavigateTo(ShellSection.ElencoETatica);
    }

    [RelayCommand]
    private void ContinueWithIncompleteBench()
    {
        // The snapshot is read before clearing, because clearing sets it to null.
        var preMatch = PendingIncompleteBenchPreMatch;
        if (preMatch is null)
        {
            return;
        }

        ClearIncompleteBenchConfirmation();
        OpenPreMatch(preMatch);
    }

    [RelayCommand]
    private void ReviewLineupAfterUnavailableStartersWarning()
    {
        ClearUnavailableStartersConfirmation();
        NavigateTo(ShellSection.ElencoETatica);
    }

    [RelayCommand]
    private void ContinueWithAutomaticSubstitution()
    {
        var preMatch = PendingUnavailableStartersPreMatch;
        // Returns silently when the dialog was already closed or when not every starter has cover.
        // In that case only reviewing the lineup leads on.
        if (preMatch is null || !CanContinueWithAutomaticSubstitution)
        {
            return;
        }

        ClearUnavailableStartersConfirmation();
        OpenPreMatch(preMatch);
    }

    /// <summary>Aviso antes do jogo listando titulares indisponíveis. Quando há cobertura apta para todos,
    /// oferece a substituição automática; caso contrário, exige revisar a escalação. Acrescenta o aviso de banco
    /// de reservas incompleto quando for o caso.</summary>
    private void ShowUnavailableStartersConfirmation(PreMatchSnapshot preMatch, PreMatchTeamSnapshot playerTeam, int benchCount, StarterAvailabilitySnapshot availability)
    {
        // Merges both lists without repeating a player, by PlayerId. For example, saved {A, B}
        // plus still-unavailable {B, C} gives {A, B, C}, so the title reads "3 titulares
        // indisponíveis".
        var allUnavailable = availability.SavedStarters.Concat(availability.StillUnavailableAfterAutoLineup.Where(r => availability.SavedStarters.All(s => s.PlayerId != r.PlayerId))).ToList();
        var stillUnavailable = availability.StillUnavailableAfterAutoLineup;
        var startersWord = allUnavailable.Count == 1 ? "titular indisponível" : "titulares indisponíveis";

        UnavailableStartersTitle = $"{allUnavailable.Count} {startersWord} para este jogo";
        UnavailableStartersList = string.Join(Environment.NewLine, allUnavailable.Select(a => $"• {a.Name} — {a.ReasonLabel}"));

        // Any player without cover blocks automatic substitution and lists those players by name.
        // An empty list means cover exists for everyone.
        if (stillUnavailable.Count > 0)
        {
            var noCoverage = string.Join(", ", stillUnavailable.Select(s => s.Name));
            UnavailableStartersMessage = $"Não há jogadores aptos suficientes para substituir todos automaticamente. " +
                $"Permaneceriam em campo sem condição de jogo: {noCoverage}. Revise a escalação antes de jogar.";
            CanContinueWithAutomaticSubstitution = false;
        }
        else
        {
            UnavailableStartersMessage = $"A escalação salva do {playerTeam.Club.ShortName} tem titulares fora de condição. " +
                $"Você pode continuar com a substituição automática por jogadores aptos ou revisar a escalação.";
            CanContinueWithAutomaticSubstitution = true;
        }

        if (benchCount < 7)
        {
            // For example, 6 substitutes give 1 open slot and the singular "vaga aberta"; 4 give 3
            // and the plural.
            var openSlots = 7 - benchCount;
            var openSlotsWord = openSlots == 1 ? "vaga aberta" : "vagas abertas";
            UnavailableStartersBenchWarning = $"Banco de reservas incompleto: {benchCount} de 7 relacionados ({openSlots} {openSlotsWord}).";
        }
        else
        {
            UnavailableStartersBenchWarning = string.Empty;
        }

        // Stored last, after all texts are set, so the dialog opens with its content already
        // filled in.
        PendingUnavailableStartersPreMatch = preMatch;
    }

    /// <summary>
    /// Also resets the continue flag, so a value left over from an earlier dialog cannot allow
    /// continuing in a later one.
    /// </summary>
    private void ClearUnavailableStartersConfirmation()
    {
        PendingUnavailableStartersPreMatch = null;
        UnavailableStartersTitle = string.Empty;
        UnavailableStartersMessage = string.Empty;
        UnavailableStartersList = string.Empty;
        UnavailableStartersBenchWarning = string.Empty;
        CanContinueWithAutomaticSubstitution = false;
    }
    /// <summary>
    /// The pre-match screen receives StartLiveMatchFromPreMatch as the callback through which it
    /// launches the match.
    /// </summary>
    private void OpenPreMatch(PreMatchSnapshot preMatch)
    {
        ActivePreMatch = new PreMatchViewModel(_sessionService.PackDirectory, preMatch, StartLiveMatchFromPreMatch);
        StatusFeedback = null;
    }

    private void ShowIncompleteBenchConfirmation(PreMatchSnapshot preMatch, PreMatchTeamSnapshot playerTeam, int benchCount)
    {
        // Assumes a bench below seven, as called from PlayRound. For example, 6 substitutes yield
        // "1 vaga aberta" and "6 de 7 reservas relacionados".
        var openSlots = 7 - benchCount;
        var openSlotsWord = openSlots == 1 ? "vaga aberta" : "vagas abertas";
        var relatedWord = benchCount == 1 ? "reserva relacionado" : "reservas relacionados";

        IncompleteBenchTitle = $"Banco de reservas incompleto ({openSlots} {openSlotsWord})";
        IncompleteBenchMessage =
            $"Na escalação preparada para este jogo, o {playerTeam.Club.ShortName} tem {benchCount} de " +
            $"7 {relatedWord} ({openSlots} {openSlotsWord}).";
        IncompleteBenchSummary =
            $"Confronto: {preMatch.HomeTeam.Club.ShortName} × {preMatch.AwayTeam.Club.ShortName} • " +
            $"{playerTeam.Starters.Count} titulares e {benchCount}/7 reservas. " +
            $"Você pode revisar a escalação antes do jogo ou continuar assim mesmo.";
        // Asks the view to put focus on the continue button of this dialog.
        IncompleteBenchConfirmation.Request(ConfirmationFocusAction.Continue);
        // Setting the snapshot opens the dialog, because the open flag is derived from it.
        PendingIncompleteBenchPreMatch = preMatch;
    }

    private void ClearIncompleteBenchConfirmation()
    {
        PendingIncompleteBenchPreMatch = null;
        IncompleteBenchTitle = string.Empty;
        IncompleteBenchMessage = string.Empty;
        IncompleteBenchSummary = string.Empty;
    }

    /// <summary>Abre a partida ao vivo a partir do pré-jogo confirmado.</summary>
    private void StartLiveMatchFromPreMatch(LiveMatchLaunchSnapshot launch)
    {
        // Uma nova partida ao vivo descarta a anterior (liberando seu relógio) antes de abrir a próxima.
        ActiveLiveMatch?.Dispose();
        // The live match is set before the pre-match is cleared, so at no point are both overlays
        // null and the shell never flashes into view in between. The timer factory, if any, is
        // invoked once for this match.
        ActiveLiveMatch = new LiveMatchViewModel(_sessionService, launch, RefreshCareerState, ExitLiveMatchToSection, _liveMatchTimerFactory?.Invoke());
        ActivePreMatch = null;
        StatusFeedback = null;
    }

    [RelayCommand]
    private void OpenSeasonTransition()
    {
        // This check repeats the one in PlayRound, because the command can also be invoked
        // directly.
        if (Context.Summary.Phase != CareerPhase.SeasonTransition)
        {
            StatusFeedback = "A virada de temporada fica disponível após a conclusão da 38ª rodada.";
            return;
        }

        try
        {
            // If the preview fails to load, no overlay is created and the shell stays visible with
            // the error message.
            var preview = _sessionService.LoadSeasonTransitionPreview(SaveId);
            ActiveSeasonTransition = new SeasonTransitionViewModel(
                _sessionService,
                SaveId,
                preview,
                onTransitionCompleted: OnSeasonTransitionCompleted,
                onReturnToShell: CloseSeasonTransition);
            StatusFeedback = null;
        }
        catch (Exception ex)
        {
            StatusFeedback = $"Não foi possível abrir a virada de temporada: {ex.Message}";
        }
    }

    private void OnSeasonTransitionCompleted(FenlaNia.Persistence.Orchestration.SeasonTransitionResult result)
    {
        // The overlay is cleared before reloading, so the shell becomes visible again with fresh
        // state.
        ActiveSeasonTransition = null;
        RefreshCareerState();
        // NavigateTo clears StatusFeedback, so the success message must be assigned after it.
        NavigateTo(ShellSection.Painel);
        StatusFeedback =
            $"Temporada {result.NewSeasonYearLabel} iniciada! {result.PlayerClubYouthPromotedCount} jovem(ns) promovido(s), " +
            $"novas cotas de TV/patrocínio aplicadas e janela de transferências aberta (R1–R18).";
    }

    /// <summary>
    /// Used when the player leaves the turnover screen without completing it.
    /// </summary>
    private void CloseSeasonTransition()
    {
        ActiveSeasonTransition = null;
        // Recarrega o estado exibido sem repetir a virada.
        RefreshCareerState();
    }

    /// <summary>
    /// The live match supplies the section to open after it ends. NavigateTo then reloads that
    /// section and the Context.
    /// </summary>
    private void ExitLiveMatchToSection(ShellSection targetSection)
    {
        // O relógio da partida terminada não é mais usado depois de alcançar o fim.
        ActiveLiveMatch?.Dispose();
        // Clearing the overlay makes the shell visible again, unless another overlay is still set.
        ActiveLiveMatch = null;
        NavigateTo(targetSection);
    }

    [RelayCommand]
    private void SaveCareer()
    {
        try
        {
            // The label uses the timestamp returned by the save call, not the one in Context,
            // which is not reloaded here.
            var savedAt = _sessionService.SaveCareer(SaveId);
            LastSavedLabel = $"Salvo em {ClubVisualHelper.FormatLocalTimestamp(savedAt)}";
            StatusFeedback = $"Carreira \"{CareerName}\" salva com sucesso.";
        }
        catch (Exception ex)
        {
            StatusFeedback = $"Erro ao salvar carreira: {ex.Message}";
        }
    }

    /// <summary>Botão deliberado na parte inferior do menu lateral: única maneira de voltar ao Login sem fechar o app.</summary>
    [RelayCommand]
    private void ReturnToMainMenu()
    {
        // Leaving the shell is delegated entirely to the owner that created this view model.
        _onReturnToMainMenu();
    }
}
