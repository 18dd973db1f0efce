/*
 * Holds the club dashboard screen's state and rebuilds it from a ClubDashboardSnapshot. The
 * constructor checks its arguments, creates the bound collections and then calls Refresh. Refresh
 * passes the snapshot to five private methods: next match, league position and form, finances and
 * transfer market, news headlines, and board status. Each method clears its own collections and
 * rewrites its labels, flags and brushes, so Refresh can run again whenever a new snapshot
 * arrives. Commands built from the private methods either forward a job-offer decision to the
 * optional callbacks or ask the shell to switch section through the navigation delegate.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class ClubDashboardViewModel : ObservableObject
{
    /// <summary>
    /// Stored unchanged, exposed through PackDirectory and handed to every standings row built in
    /// RefreshLeagueMoment.
    /// </summary>
    private readonly string _packDirectory;
    /// <summary>
    /// Required; every GoTo command calls it with exactly one ShellSection value.
    /// </summary>
    private readonly Action<ShellSection> _navigateTo;
    /// <summary>
    /// Optional; when null, the accept command does nothing. It receives the club id passed as the
    /// command parameter.
    /// </summary>
    private readonly Action<int>? _onAcceptJobOffer;
    private readonly Action? _onDismissJobOffers;

    /// <summary>
    /// Rejects a null, empty or whitespace pack directory with ArgumentException and a null
    /// navigation delegate with ArgumentNullException. The two job-offer callbacks may be left out.
    /// </summary>
    public ClubDashboardViewModel(
        string packDirectory,
        ClubDashboardSnapshot initialSnapshot,
        Action<ShellSection> navigateTo,
        Action<int>? onAcceptJobOffer = null,
        Action? onDismissJobOffers = null)
    {
        if (string.IsNullOrWhiteSpace(packDirectory))
        {
            throw new ArgumentException("Diretório do pacote é obrigatório.", nameof(packDirectory));
        }

        _packDirectory = packDirectory;
        _navigateTo = navigateTo ?? throw new ArgumentNullException(nameof(navigateTo));
        _onAcceptJobOffer = onAcceptJobOffer;
        _onDismissJobOffers = onDismissJobOffers;
        // The collections must exist before Refresh runs, because each refresh step begins by
        // clearing one of them. Calling Refresh earlier would dereference null collections.
        SectorComparisons = new ObservableCollection<SectorComparisonRowViewModel>();
        LineupAlerts = new ObservableCollection<DashboardAlertItemViewModel>();
        MiniStandings = new ObservableCollection<StandingsMiniRowViewModel>();
        RecentForm = new ObservableCollection<FormBadgeViewModel>();
        RecentNews = new ObservableCollection<DashboardHeadlineItemViewModel>();
        PendingJobOffers = new ObservableCollection<JobOfferItemViewModel>();
        // Fills every property from the first snapshot. The initial values of the fields below
        // only stay visible where a refresh branch leaves a property untouched.
        Refresh(initialSnapshot);
    }

    // ----- Próximo desafio -----

    [ObservableProperty]
    private bool _hasNextMatch;

    [ObservableProperty]
    private string _nextMatchHeaderLabel = string.Empty;

    [ObservableProperty]
    private string _nextMatchVenueLabel = string.Empty;

    [ObservableProperty]
    private bool _isNextMatchDerby;

    [ObservableProperty]
    private string _playerClubShortName = string.Empty;

    [ObservableProperty]
    private string _playerClubAbbreviation = string.Empty;

    [ObservableProperty]
    private string _playerClubPrimaryColor = "#10B981";

    [ObservableProperty]
    private string _playerClubSecondaryColor = "#FFFFFF";

    [ObservableProperty]
    private string? _playerClubCrestFile;

    /// <summary>
    /// Written only when a next match exists. With no match it keeps the value from the last
    /// snapshot that had one, or this default.
    /// </summary>
    [ObservableProperty]
    private string _playerFormationLabel = "4-4-2";

    [ObservableProperty]
    private string _opponentClubShortName = string.Empty;

    [ObservableProperty]
    private string _opponentClubAbbreviation = string.Empty;

    /// <summary>
    /// The opponent properties are set only in the next-match branch. When there is no match they
    /// keep their previous values or these defaults.
    /// </summary>
    [ObservableProperty]
    private string _opponentClubPrimaryColor = "#1E293B";

    [ObservableProperty]
    private string _opponentClubSecondaryColor = "#FFFFFF";

    [ObservableProperty]
    private string? _opponentClubCrestFile;

    [ObservableProperty]
    private string _opponentFormationLabel = "4-4-2";

    [ObservableProperty]
    private bool _hasLineupAlerts;

    /// <summary>
    /// Always the negation of HasLineupAlerts after a refresh, so the view can bind the empty state
    /// directly.
    /// </summary>
    [ObservableProperty]
    private bool _hasNoLineupAlerts;

    [ObservableProperty]
    private bool _hasUnavailableStarter;

    [ObservableProperty]
    private string _lineupReadinessSummary = string.Empty;

    // ----- Momento da temporada -----

    [ObservableProperty]
    private string _leaguePositionBadge = "1º";

    [ObservableProperty]
    private string _leagueMomentSummary = string.Empty;

    [ObservableProperty]
    private bool _hasRecentForm;

    [ObservableProperty]
    private bool _hasNoRecentForm;

    // ----- Finanças e mercado -----

    [ObservableProperty]
    private string _balanceDisplay = "R$ 0";

    [ObservableProperty]
    private bool _isBalanceNegative;

    /// <summary>
    /// The initial green is the same colour RefreshFinanceAndMarket uses for a non-negative
    /// balance.
    /// </summary>
    [ObservableProperty]
    private IBrush _balanceBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#34D399"));

    [ObservableProperty]
    private string _closingCountdownTitle = string.Empty;

    [ObservableProperty]
    private string _closingCountdownDetail = string.Empty;

    [ObservableProperty]
    private string _monthlyProjectionLabel = string.Empty;

    [ObservableProperty]
    private IBrush _monthlyProjectionBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#CBD5E1"));

    [ObservableProperty]
    private string _marketStatusBadge = string.Empty;

    [ObservableProperty]
    private string _marketStatusDetail = string.Empty;

    /// <summary>
    /// These initial badge colours match the Open case in RefreshFinanceAndMarket's switch.
    /// </summary>
    [ObservableProperty]
    private IBrush _marketBadgeBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#11382D"));

    [ObservableProperty]
    private IBrush _marketBadgeBorderBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#10B981"));

    [ObservableProperty]
    private IBrush _marketBadgeTextBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#6EE7B7"));

    // ----- Notícias em destaque -----

    [ObservableProperty]
    private bool _hasRecentNews;

    [ObservableProperty]
    private bool _hasNoRecentNews;

    // ----- Diretoria -----

    [ObservableProperty]
    private string _boardObjectiveTitle = "Objetivo da temporada";

    [ObservableProperty]
    private string _boardObjectiveDescription = string.Empty;

    /// <summary>
    /// These defaults stay visible when a snapshot has no board status, because RefreshBoardStatus
    /// returns early without writing them.
    /// </summary>
    [ObservableProperty]
    private string _boardConfidenceLabel = "Confiantes (75%)";

    [ObservableProperty]
    private bool _isSackingProtected;

    [ObservableProperty]
    private bool _isBoardSacked;

    [ObservableProperty]
    private bool _hasPendingJobOffers;

    /// <summary>
    /// True when the manager has been sacked or at least one job offer is pending. The banner title
    /// and message only matter while this is true.
    /// </summary>
    [ObservableProperty]
    private bool _showBoardOffersBanner;

    [ObservableProperty]
    private string _boardBannerTitle = string.Empty;

    [ObservableProperty]
    private string _boardBannerMessage = string.Empty;

    public string PackDirectory => _packDirectory;

    public ObservableCollection<SectorComparisonRowViewModel> SectorComparisons { get; }

    public ObservableCollection<DashboardAlertItemViewModel> LineupAlerts { get; }

    public ObservableCollection<StandingsMiniRowViewModel> MiniStandings { get; }

    public ObservableCollection<FormBadgeViewModel> RecentForm { get; }

    public ObservableCollection<DashboardHeadlineItemViewModel> RecentNews { get; }

    public ObservableCollection<JobOfferItemViewModel> PendingJobOffers { get; }

    /// <summary>
    /// The null check runs before any sub-refresh, so a null snapshot leaves the dashboard exactly
    /// as it was. The five steps do not read each other's output, and each one replaces only its
    /// own properties and collections.
    /// </summary>
    public void Refresh(ClubDashboardSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        RefreshNextChallenge(snapshot);
        RefreshLeagueMoment(snapshot);
        RefreshFinanceAndMarket(snapshot.FinanceAndMarket);
        RefreshRecentNews(snapshot.RecentNews);
        RefreshBoardStatus(snapshot.BoardStatus);
    }

    /// <summary>
    /// The toolkit generates AcceptJobOfferCommand with an int parameter. Without a callback the
    /// command runs but has no effect.
    /// </summary>
    [RelayCommand]
    private void AcceptJobOffer(int clubId) =>
        _onAcceptJobOffer?.Invoke(clubId);

    [RelayCommand]
    private void DismissJobOffers() => _onDismissJobOffers?.Invoke();

    /// <summary>
    /// The navigation commands differ only in the section they pass to the shell delegate.
    /// </summary>
    [RelayCommand]
    private void GoToSquadAndTactics() => _navigateTo(ShellSection.ElencoETatica);

    [RelayCommand]
    private void GoToChampionship() => _navigateTo(ShellSection.Campeonato);

    [RelayCommand]
    private void GoToFinance() => _navigateTo(ShellSection.Financas);

    [RelayCommand]
    private void GoToMarket() => _navigateTo(ShellSection.Mercado);

    [RelayCommand]
    private void GoToNews() => _navigateTo(ShellSection.Noticias);

    private void RefreshNextChallenge(ClubDashboardSnapshot snapshot)
    {
        // Both lists are cleared before the branch, so neither the no-match path nor the match
        // path shows rows from the previous snapshot.
        SectorComparisons.Clear();
        LineupAlerts.Clear();

        var challenge = snapshot.NextChallenge;
        if (challenge is null)
        {
            HasNextMatch = false;
            IsNextMatchDerby = false;
            // If there is no next challenge and the phase is still InSeason, the club is sitting
            // out a cup stage. Any other phase is treated as the season being over. Example:
            // InSeason with stage label "Oitavas" gives "Copa • Oitavas", and a blank stage label
            // gives "Copa do Brasil".
            var isCupDayOff = snapshot.Context.Summary.Phase == CareerPhase.InSeason;
            NextMatchHeaderLabel = isCupDayOff
                ? string.IsNullOrWhiteSpace(snapshot.Context.CurrentCupStageLabel)
                    ? "Copa do Brasil"
                    : $"Copa • {snapshot.Context.CurrentCupStageLabel}"
                : $"Temporada {snapshot.Context.Summary.CurrentSeasonYearLabel} concluída";
            NextMatchVenueLabel = isCupDayOff
                ? "Seu clube não entra em campo nesta fase da Copa. Clique em Próximo Jogo para avançar."
                : "Todas as rodadas do campeonato foram disputadas.";
            // With no fixture, the player club's identity comes from the context summary. The
            // formation and opponent properties are not updated on this path.
            PlayerClubShortName = snapshot.Context.ClubShortName;
            PlayerClubAbbreviation = snapshot.Context.Summary.PlayerClubAbbreviation;
            PlayerClubPrimaryColor = snapshot.Context.Summary.PlayerClubPrimaryColor;
            PlayerClubSecondaryColor = snapshot.Context.Summary.PlayerClubSecondaryColor;
            PlayerClubCrestFile = snapshot.Context.Summary.PlayerClubCrestFile;
            HasLineupAlerts = false;
            HasNoLineupAlerts = true;
            HasUnavailableStarter = false;
            LineupReadinessSummary = isCupDayOff
                ? "Elenco descansando nesta rodada da Copa."
                : "Sem partida pendente nesta temporada.";
            return;
        }

        HasNextMatch = true;
        IsNextMatchDerby = challenge.IsDerby;
        // The header is chosen in this order. A cup match with a stage gives "Copa • stage". A cup
        // match without a stage gives the competition label, or "Copa" if that is blank too. A
        // league match gives "Rodada 12 de 38", prefixed by the competition label and a bullet
        // when that label is present.
        NextMatchHeaderLabel = challenge.IsCup
            ? string.IsNullOrWhiteSpace(challenge.StageLabel)
                ? string.IsNullOrWhiteSpace(challenge.CompetitionLabel)
                    ? "Copa"
                    : challenge.CompetitionLabel
                : $"Copa • {challenge.StageLabel}"
            : string.IsNullOrWhiteSpace(challenge.CompetitionLabel)
                ? $"Rodada {challenge.RoundNumber} de {challenge.TotalRounds}"
                : $"{challenge.CompetitionLabel} • Rodada {challenge.RoundNumber} de {challenge.TotalRounds}";
        NextMatchVenueLabel = challenge.StadiumName;

        PlayerClubShortName = challenge.PlayerClub.ShortName;
        PlayerClubAbbreviation = challenge.PlayerClub.Abbreviation;
        PlayerClubPrimaryColor = challenge.PlayerClub.PrimaryColor;
        PlayerClubSecondaryColor = challenge.PlayerClub.SecondaryColor;
        PlayerClubCrestFile = challenge.PlayerClub.CrestFile;
        PlayerFormationLabel = challenge.PlayerFormation;

        OpponentClubShortName = challenge.OpponentClub.ShortName;
        OpponentClubAbbreviation = challenge.OpponentClub.Abbreviation;
        OpponentClubPrimaryColor = challenge.OpponentClub.PrimaryColor;
        OpponentClubSecondaryColor = challenge.OpponentClub.SecondaryColor;
        OpponentClubCrestFile = challenge.OpponentClub.CrestFile;
        OpponentFormationLabel = challenge.OpponentFormation;

        // Exactly three rows, always in the order DEF, MEI, ATA, each pairing the player's sector
        // strength with the opponent's.
        SectorComparisons.Add(new SectorComparisonRowViewModel("DEF", challenge.PlayerDefense, challenge.OpponentDefense));
        SectorComparisons.Add(new SectorComparisonRowViewModel("MEI", challenge.PlayerMidfield, challenge.OpponentMidfield));
        SectorComparisons.Add(new SectorComparisonRowViewModel("ATA", challenge.PlayerAttack, challenge.OpponentAttack));

        // Taken directly from the snapshot, not derived from the alert lists below. It takes
        // priority in the readiness summary.
        HasUnavailableStarter = challenge.HasUnavailableStarter;

        if (challenge.SuspendedPlayers.Count > 0)
        {
            // Shows up to three "Name (Pos)" entries and counts the rest. Example: five suspended
            // players give three names followed by " +2". The alert is flagged, with the "Titular
            // afetado" prefix, when any suspended player is a starter, even one not among the
            // three names shown.
            var names = string.Join(", ", challenge.SuspendedPlayers.Take(3).Select(p => $"{p.PlayerName} ({p.Position})"));
            var extra = challenge.SuspendedPlayers.Count > 3 ? $" +{challenge.SuspendedPlayers.Count - 3}" : string.Empty;
            var affectsStarting = challenge.SuspendedPlayers.Any(p => p.IsInStartingEleven);
            LineupAlerts.Add(new DashboardAlertItemViewModel(
                "SUSPENSO",
                $"{challenge.SuspendedPlayers.Count} {(challenge.SuspendedPlayers.Count == 1 ? "suspenso" : "suspensos")}",
                affectsStarting ? $"Titular afetado: {names}{extra}" : $"{names}{extra}",
                affectsStarting));
        }

        if (challenge.InjuredPlayers.Count > 0)
        {
            // Built the same way as the suspension alert: three names, a "+N" remainder, and a
            // starter flag from any injured player in the starting eleven. The label switches
            // between singular and plural at a count of exactly 1.
            var names = string.Join(", ", challenge.InjuredPlayers.Take(3).Select(p => $"{p.PlayerName} ({p.Position})"));
            var extra = challenge.InjuredPlayers.Count > 3 ? $" +{challenge.InjuredPlayers.Count - 3}" : string.Empty;
            var affectsStarting = challenge.InjuredPlayers.Any(p => p.IsInStartingEleven);
            LineupAlerts.Add(new DashboardAlertItemViewModel(
                "LESIONADO",
                $"{challenge.InjuredPlayers.Count} {(challenge.InjuredPlayers.Count == 1 ? "lesionado" : "lesionados")}",
                affectsStarting ? $"Titular afetado: {names}{extra}" : $"{names}{extra}",
                affectsStarting));
        }

        if (challenge.TiredPlayers.Count > 0)
        {
            // Energy is rounded and printed without decimals, so 38.6 shows as "39%". The
            // tiredness alert is never flagged as affecting starters.
            var names = string.Join(", ", challenge.TiredPlayers.Take(3).Select(p => $"{p.PlayerName} ({Math.Round(p.Energy):0}%)"));
            var extra = challenge.TiredPlayers.Count > 3 ? $" +{challenge.TiredPlayers.Count - 3}" : string.Empty;
            LineupAlerts.Add(new DashboardAlertItemViewModel(
                "CANSAÇO",
                $"{challenge.TiredPlayers.Count} com energia baixa",
                $"{names}{extra}",
                false));
        }

        // Alerts always appear in the order suspended, injured, tired, and only non-empty
        // categories are added, so the list holds zero to three items.
        HasLineupAlerts = LineupAlerts.Count > 0;
        HasNoLineupAlerts = !HasLineupAlerts;

        // An unavailable starter takes priority, then any alert (including tiredness alone), then
        // the all-clear message.
        LineupReadinessSummary = HasUnavailableStarter
            ? "Atenção: há jogador suspenso ou lesionado entre os 11 titulares."
            : HasLineupAlerts
                ? "Fique de olho nos desfalques e na condição física antes do jogo."
                : "Elenco pronto: todos os titulares disponíveis e com boa energia.";
    }

    private void RefreshLeagueMoment(ClubDashboardSnapshot snapshot)
    {
        // Both collections are rebuilt from scratch on every refresh, in the order the snapshot
        // lists them.
        MiniStandings.Clear();
        RecentForm.Clear();

        // Example: PlayerPosition 3 gives "3º lugar". This replaces the field's "1º" default
        // during the constructor's first Refresh.
        LeaguePositionBadge = $"{snapshot.PlayerPosition}º lugar";
        // Zero games played gets a fixed pre-season text. Otherwise "jogo" is used only for
        // exactly one game, for example "10 pts em 4 jogos".
        LeagueMomentSummary = snapshot.PlayerPlayed == 0
            ? "Temporada pronta para começar • 0 jogos disputados"
            : $"{snapshot.PlayerPoints} pts em {snapshot.PlayerPlayed} {(snapshot.PlayerPlayed == 1 ? "jogo" : "jogos")}";

        foreach (var row in snapshot.MiniStandings)
        {
            MiniStandings.Add(new StandingsMiniRowViewModel(row, _packDirectory));
        }

        foreach (var outcome in snapshot.PlayerRecentForm)
        {
            RecentForm.Add(new FormBadgeViewModel(outcome));
        }

        HasRecentForm = RecentForm.Count > 0;
        HasNoRecentForm = !HasRecentForm;
    }

    private void RefreshFinanceAndMarket(FinanceMarketSnapshot fm)
    {
        // A balance below zero switches both IsBalanceNegative and the brush to red. Zero counts
        // as non-negative and stays green.
        BalanceDisplay = FinancialEngine.FormatCurrency(fm.Balance);
        IsBalanceNegative = fm.Balance < 0;
        BalanceBrush = new SolidColorBrush(Avalonia.Media.Color.Parse(IsBalanceNegative ? "#F87171" : "#34D399"));

        // The pattern binds closingRound only when NextClosingRound has a value. If either it or
        // RoundsUntilClosing is missing, the season's closings are treated as finished.
        if (fm.NextClosingRound is not { } closingRound || fm.RoundsUntilClosing is null)
        {
            ClosingCountdownTitle = "Ciclo mensal concluído";
            ClosingCountdownDetail = "Todos os fechamentos desta temporada já foram processados.";
        }
        else
        {
            var roundsLeft = fm.RoundsUntilClosing.Value;
            // Zero means the closing happens in the round about to be played. The final
            // proportional closing uses its own wording for title and detail.
            if (fm.RoundsUntilClosing == 0)
            {
                ClosingCountdownTitle = fm.IsFinalProportionalClosing
                    ? $"Acerto final nesta rodada (R{closingRound})"
                    : $"Fechamento mensal nesta rodada (R{closingRound})";
                ClosingCountdownDetail = fm.IsFinalProportionalClosing
                    ? "Ao jogar esta rodada entram patrocínio, TV proporcional (50%) e salários."
                    : "Ao jogar esta rodada entram patrocínio + TV e saem salários + manutenção.";
            }
            else
            {
                // Example: RoundsUntilClosing 3 with closingRound 12 gives "Faltam 3 rodadas para
                // o fechamento (R12)". A value of 1 uses the singular form. The detail text is
                // fixed and does not come from the snapshot.
                ClosingCountdownTitle = roundsLeft == 1
                    ? $"Falta 1 rodada para o fechamento (R{closingRound})"
                    : $"Faltam {roundsLeft} rodadas para o fechamento (R{closingRound})";
                ClosingCountdownDetail = "O fechamento mensal ocorre a cada 4 rodadas (R4, R8, ..., R36) com acerto na R38.";
            }
        }

        // Example: revenue 800000 minus expenses 650000 gives 150000, shown with a "+" and in
        // green. A negative projection gets no sign added here and turns amber. Zero counts as
        // non-negative.
        var projection = fm.EstimatedMonthlyRevenue - fm.EstimatedMonthlyExpenses;
        var sign = projection >= 0 ? "+" : string.Empty;
        MonthlyProjectionLabel = $"Previsão mensal (sem bilheteria): {sign}{FinancialEngine.FormatCurrency(projection)}";
        MonthlyProjectionBrush = new SolidColorBrush(Avalonia.Media.Color.Parse(projection >= 0 ? "#6EE7B7" : "#FCD34D"));

        // The badge and detail texts come from the snapshot as they are; only the colours are
        // chosen here.
        MarketStatusBadge = fm.WindowBadgeText;
        MarketStatusDetail = fm.WindowDetailText;

        // Open is green and FreeAgentsOnly is amber. Every other window kind falls to the neutral
        // slate default.
        switch (fm.WindowKind)
        {
            case TransferWindowStatusKind.Open:
                MarketBadgeBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#11382D"));
                MarketBadgeBorderBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#10B981"));
                MarketBadgeTextBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#6EE7B7"));
                break;
            case TransferWindowStatusKind.FreeAgentsOnly:
                MarketBadgeBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#3A280A"));
                MarketBadgeBorderBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#F59E0B"));
                MarketBadgeTextBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#FCD34D"));
                break;
            default:
                MarketBadgeBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#1E293B"));
                MarketBadgeBorderBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#475569"));
                MarketBadgeTextBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#CBD5E1"));
                break;
        }
    }

    private void RefreshRecentNews(IReadOnlyList<NewsHeadlineSnapshot> news)
    {
        // Rebuilt in snapshot order each time. HasRecentNews and HasNoRecentNews are always
        // opposites afterwards.
        RecentNews.Clear();
        foreach (var item in news)
        {
            RecentNews.Add(new DashboardHeadlineItemViewModel(item));
        }

        HasRecentNews = RecentNews.Count > 0;
        HasNoRecentNews = !HasRecentNews;
    }

    private void RefreshBoardStatus(BoardStatusSnapshot? board)
    {
        // Cleared before the null check, so pending offers never survive into a snapshot without
        // board status.
        PendingJobOffers.Clear();

        // With no board status, only the sacked, offers and banner flags are reset. The objective,
        // confidence, protection and banner texts keep their previous values.
        if (board is null)
        {
            IsBoardSacked = false;
            HasPendingJobOffers = false;
            ShowBoardOffersBanner = false;
            return;
        }

        BoardObjectiveTitle = board.ObjectiveTitle;
        BoardObjectiveDescription = board.ObjectiveDescription;
        // Example: status "Confiantes" with percent 75 gives "Confiantes (75%)".
        BoardConfidenceLabel = $"{board.ConfidenceStatusLabel} ({board.ConfidencePercent}%)";
        // Inverted from the snapshot: protection is on when sacking is not allowed.
        IsSackingProtected = !board.AllowSacking;
        IsBoardSacked = board.IsSacked;

        foreach (var offer in board.PendingJobOffers)
        {
            PendingJobOffers.Add(new JobOfferItemViewModel(offer));
        }

        HasPendingJobOffers = PendingJobOffers.Count > 0;
        ShowBoardOffersBanner = IsBoardSacked || HasPendingJobOffers;

        // Being sacked takes priority over offers. When neither applies, the title and message are
        // left as they were, but the banner is hidden because ShowBoardOffersBanner is false.
        if (IsBoardSacked)
        {
            BoardBannerTitle = "Você foi desligado pela diretoria";
            BoardBannerMessage = "Escolha uma das propostas abaixo para assumir um novo clube e continuar a carreira.";
        }
        else if (HasPendingJobOffers)
        {
            BoardBannerTitle = "Propostas de outros clubes";
            BoardBannerMessage = "Um clube da liga demonstrou interesse no seu trabalho. Você pode aceitar ou recusar.";
        }
    }
}
