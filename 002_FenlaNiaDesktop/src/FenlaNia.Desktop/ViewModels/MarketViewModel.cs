/*
 * Drives the transfer market screen. It keeps a MarketSnapshot, given to the constructor and
 * replaced through Refresh, and turns it into three observable lists (filtered players, incoming
 * offers and league transfers) along with window badge, balance and squad-size properties. Each
 * filter property rebuilds the player list through its generated change hook. Outgoing offers go
 * through a modal whose text inputs are parsed into amounts and sent to CareerSessionService
 * together with a negotiation attempt number; a failed offer can leave a counter-offer pending for
 * another round. Incoming offers can be accepted, dismissed locally or countered in a second
 * modal, and each successful mutation invokes the onMarketMutated callback.
 */
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class MarketViewModel : ObservableObject
{
    /// <summary>
    /// Used only by FormatCurrencyInput. The pt-BR group separator is a period, so 1500000 is shown
    /// as "1.500.000".
    /// </summary>
    private static readonly CultureInfo BrazilianCulture = CultureInfo.GetCultureInfo("pt-BR");

    private readonly CareerSessionService _sessionService;
    private readonly string _saveId;
    /// <summary>
    /// Invoked after each successful purchase, loan, sale or incoming counter. It is not invoked
    /// for local dismissals or for failed submissions.
    /// </summary>
    private readonly Action _onMarketMutated;
    private readonly Action<ShellSection> _navigateTo;
    /// <summary>
    /// Keys of incoming offers the user rejected in this view. RebuildIncomingOffers filters
    /// against this set on every rebuild, so a dismissal survives Refresh for as long as this view
    /// model lives.
    /// </summary>
    private readonly HashSet<string> _dismissedOfferKeys = new(StringComparer.Ordinal);
    /// <summary>
    /// Current snapshot, first assigned through Refresh in the constructor. All window, balance and
    /// squad properties and the three lists read from it.
    /// </summary>
    private MarketSnapshot _snapshot;

    /// <summary>
    /// Changing the tab only flips this value. The three Is*Active flags are notified so the view
    /// can swap panels.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBuscarActive))]
    [NotifyPropertyChangedFor(nameof(IsPropostasActive))]
    [NotifyPropertyChangedFor(nameof(IsMovimentacoesActive))]
    private MarketTab _activeTab;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private MarketFilterOption<Position?> _selectedPositionFilter;

    [ObservableProperty]
    private MarketFilterOption<int> _selectedMinOverallOption;

    [ObservableProperty]
    private MarketFilterOption<int?> _selectedMaxAgeOption;

    [ObservableProperty]
    private MarketFilterOption<long?> _selectedMaxPriceOption;

    [ObservableProperty]
    private bool _onlyFreeAgents;

    [ObservableProperty]
    private bool _onlyListedForSale;

    [ObservableProperty]
    private bool _onlyPlayerClubTransfers;

    /// <summary>
    /// Screen-level message shown outside the modals. IsFeedbackError chooses between error and
    /// success styling.
    /// </summary>
    [ObservableProperty]
    private string _feedbackMessage;

    [ObservableProperty]
    private bool _isFeedbackError;

    [ObservableProperty]
    private bool _isOfferModalOpen;

    /// <summary>
    /// Row targeted by the outgoing offer modal, and null while the modal is closed. The modal
    /// properties derived from it are not linked through attributes, so OpenOfferModal raises their
    /// notifications itself.
    /// </summary>
    [ObservableProperty]
    private MarketPlayerRowSnapshot _selectedOfferPlayer;

    /// <summary>
    /// Chooses between a loan and a permanent transfer for the outgoing offer. SetOfferMode refuses
    /// to change it for free agents, so loan mode only applies to club players.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPermanentOfferMode))]
    [NotifyPropertyChangedFor(nameof(IsLoanFieldsVisible))]
    [NotifyPropertyChangedFor(nameof(IsPermanentFeeVisible))]
    [NotifyPropertyChangedFor(nameof(HasPendingTransferCounter))]
    [NotifyPropertyChangedFor(nameof(ModalTitleText))]
    [NotifyPropertyChangedFor(nameof(SubmitOfferButtonText))]
    [NotifyPropertyChangedFor(nameof(ModalBalanceImpactText))]
    private bool _isLoanOfferMode;

    [ObservableProperty]
    private string _offerFeeText = string.Empty;

    [ObservableProperty]
    private string _offerSalaryText = string.Empty;

    /// <summary>
    /// Default contract length. OpenOfferModal resets it to 3 each time the modal opens.
    /// </summary>
    [ObservableProperty]
    private int _offerContractSeasons = 3;

    [ObservableProperty]
    private string _loanFeeText = string.Empty;

    /// <summary>
    /// Share of the player's monthly salary paid by the borrowing club. ModalBalanceImpactText
    /// turns it into a monthly amount.
    /// </summary>
    [ObservableProperty]
    private int _loanWageSharePercent = 70;

    /// <summary>
    /// Attempt number sent with each outgoing offer. It starts at 1 and grows by one whenever the
    /// service answers with a counter-offer. It returns to 1 when the modal opens, the mode
    /// changes, the modal is cancelled or an offer succeeds.
    /// </summary>
    [ObservableProperty]
    private int _negotiationAttempt = 1;

    /// <summary>
    /// Counter to a permanent offer, taken from the service reply. SubmitOffer clears the loan
    /// counter whenever it sets this one, and the reverse, so the shown paths never leave both set
    /// at once.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingCounterOffer))]
    [NotifyPropertyChangedFor(nameof(HasPendingTransferCounter))]
    [NotifyPropertyChangedFor(nameof(CanAcceptCounterOffer))]
    [NotifyPropertyChangedFor(nameof(CounterOfferMessage))]
    [NotifyPropertyChangedFor(nameof(CounterOfferRoundsLabel))]
    [NotifyPropertyChangedFor(nameof(CounterOfferDisabledReason))]
    private TransferCounterOffer _pendingTransferCounter;

    /// <summary>
    /// Counter to a loan offer. It is paired with PendingTransferCounter under the same
    /// one-at-a-time rule.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingCounterOffer))]
    [NotifyPropertyChangedFor(nameof(CanAcceptCounterOffer))]
    [NotifyPropertyChangedFor(nameof(CounterOfferMessage))]
    [NotifyPropertyChangedFor(nameof(CounterOfferRoundsLabel))]
    [NotifyPropertyChangedFor(nameof(CounterOfferDisabledReason))]
    private LoanCounterOffer _pendingLoanCounter;

    [ObservableProperty]
    private string _modalErrorMessage;

    /// <summary>
    /// Non-null while the player detail modal is shown. The modal's close callback sets it back to
    /// null.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedPlayerDetail))]
    private PlayerDetailModalViewModel _selectedPlayerDetail;

    [ObservableProperty]
    private bool _isIncomingCounterModalOpen;

    [ObservableProperty]
    private IncomingOfferItemViewModel _selectedIncomingOffer;

    [ObservableProperty]
    private string _incomingCounterFeeText = string.Empty;

    /// <summary>
    /// Attempt number for countering an incoming offer. It rises after each AI reply that neither
    /// accepts nor withdraws.
    /// </summary>
    [ObservableProperty]
    private int _incomingCounterAttempt = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasIncomingCounterStatus))]
    private string _incomingCounterStatusMessage;

    /// <summary>
    /// Fee the buying club named in its last reply to the user's counter. It stays null until such
    /// a reply arrives and is cleared when the modal closes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAiFinalCounterOffer))]
    [NotifyPropertyChangedFor(nameof(AiFinalCounterFeeDisplay))]
    private long? _aiFinalCounterFee;

    /// <summary>
    /// Rebuilt wholesale by RebuildFilteredPlayers, which clears and refills it rather than editing
    /// it in place.
    /// </summary>
    public ObservableCollection<MarketPlayerItemViewModel> FilteredPlayers { get; } = [];

    public ObservableCollection<IncomingOfferItemViewModel> IncomingOffers { get; } = [];

    public ObservableCollection<LeagueTransferItemViewModel> LeagueTransfers { get; } = [];

    /// <summary>
    /// Requires the session service and both callbacks and throws ArgumentNullException if any is
    /// null. saveId is only stored and forwarded to service calls.
    /// </summary>
    public MarketViewModel(
        CareerSessionService sessionService,
        string saveId,
        MarketSnapshot initialSnapshot,
        Action onMarketMutated,
        Action<ShellSection> navigateTo)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _saveId = saveId;
        _onMarketMutated = onMarketMutated ?? throw new ArgumentNullException(nameof(onMarketMutated));
        _navigateTo = navigateTo ?? throw new ArgumentNullException(nameof(navigateTo));

        PositionFilterOptions =
        [
            new MarketFilterOption<Position?>(null, "Todas posições"),
            new MarketFilterOption<Position?>(Position.GOL, "GOL — Goleiro"),
            new MarketFilterOption<Position?>(Position.ZAG, "ZAG — Zagueiro"),
            new MarketFilterOption<Position?>(Position.LD, "LD — Lateral Direito"),
            new MarketFilterOption<Position?>(Position.LE, "LE — Lateral Esquerdo"),
            new MarketFilterOption<Position?>(Position.VOL, "VOL — Volante"),
            new MarketFilterOption<Position?>(Position.MEI, "MEI — Meia"),
            new MarketFilterOption<Position?>(Position.PON, "PON — Ponta"),
            new MarketFilterOption<Position?>(Position.CA, "CA — Centroavante")
        ];

        MinOverallOptions =
        [
            new MarketFilterOption<int>(0, "Qualquer OVR"),
            new MarketFilterOption<int>(60, "60+ OVR"),
            new MarketFilterOption<int>(65, "65+ OVR"),
            new MarketFilterOption<int>(70, "70+ OVR"),
            new MarketFilterOption<int>(75, "75+ OVR"),
            new MarketFilterOption<int>(80, "80+ OVR")
        ];

        MaxAgeOptions =
        [
            new MarketFilterOption<int?>(null, "Qualquer idade"),
            new MarketFilterOption<int?>(21, "Até 21 anos (Jovens)"),
            new MarketFilterOption<int?>(25, "Até 25 anos"),
            new MarketFilterOption<int?>(29, "Até 29 anos"),
            new MarketFilterOption<int?>(34, "Até 34 anos")
        ];

        // The -1 entry is a marker value. RebuildFilteredPlayers maps any negative cap to the
        // snapshot's current balance.
        MaxPriceOptions =
        [
            new MarketFilterOption<long?>(null, "Qualquer valor"),
            new MarketFilterOption<long?>(-1L, "Cabe no caixa atual"),
            new MarketFilterOption<long?>(2000000L, "Até R$ 2M"),
            new MarketFilterOption<long?>(5000000L, "Até R$ 5M"),
            new MarketFilterOption<long?>(15000000L, "Até R$ 15M"),
            new MarketFilterOption<long?>(30000000L, "Até R$ 30M")
        ];

        ContractSeasonOptions = [1, 2, 3, 4, 5];
        // The loan wage share options are fixed. OpenOfferModal snaps the suggested percentage to
        // the nearest of them.
        LoanWageShareOptions = [30, 50, 70, 85, 100];

        // These assignments go to the backing fields, which skips the generated change hooks, so
        // no rebuild runs before _snapshot exists. Refresh then builds every list once.
        _selectedPositionFilter = PositionFilterOptions[0];
        _selectedMinOverallOption = MinOverallOptions[0];
        _selectedMaxAgeOption = MaxAgeOptions[0];
        _selectedMaxPriceOption = MaxPriceOptions[0];

        Refresh(initialSnapshot);
    }

    public IReadOnlyList<MarketFilterOption<Position?>> PositionFilterOptions { get; }

    public IReadOnlyList<MarketFilterOption<int>> MinOverallOptions { get; }

    public IReadOnlyList<MarketFilterOption<int?>> MaxAgeOptions { get; }

    public IReadOnlyList<MarketFilterOption<long?>> MaxPriceOptions { get; }

    public IReadOnlyList<int> ContractSeasonOptions { get; }

    public IReadOnlyList<int> LoanWageShareOptions { get; }

    public bool IsBuscarActive => ActiveTab == MarketTab.BuscarJogadores;

    public bool IsPropostasActive => ActiveTab == MarketTab.PropostasRecebidas;

    public bool IsMovimentacoesActive => ActiveTab == MarketTab.MovimentacoesDaLiga;

    public string WindowBadgeText => _snapshot.WindowBadgeText;

    public string WindowDetailText => _snapshot.WindowDetailText;

    /// <summary>
    /// A new brush is created on every read. WindowKind picks one of three palettes, and any kind
    /// other than Open or FreeAgentsOnly uses the last one.
    /// </summary>
    public IBrush WindowBadgeBackgroundBrush => _snapshot.WindowKind switch
    {
        TransferWindowStatusKind.Open => new SolidColorBrush(Color.Parse("#11382D")),
        TransferWindowStatusKind.FreeAgentsOnly => new SolidColorBrush(Color.Parse("#3A280A")),
        _ => new SolidColorBrush(Color.Parse("#3B1822"))
    };

    public IBrush WindowBadgeBorderBrush => _snapshot.WindowKind switch
    {
        TransferWindowStatusKind.Open => new SolidColorBrush(Color.Parse("#10B981")),
        TransferWindowStatusKind.FreeAgentsOnly => new SolidColorBrush(Color.Parse("#F59E0B")),
        _ => new SolidColorBrush(Color.Parse("#EF4444"))
    };

    public IBrush WindowBadgeTextBrush => _snapshot.WindowKind switch
    {
        TransferWindowStatusKind.Open => new SolidColorBrush(Color.Parse("#6EE7B7")),
        TransferWindowStatusKind.FreeAgentsOnly => new SolidColorBrush(Color.Parse("#FCD34D")),
        _ => new SolidColorBrush(Color.Parse("#FCA5A5"))
    };

    public string BalanceDisplay => FinancialEngine.FormatCurrency(_snapshot.Balance);

    /// <summary>
    /// Only a negative balance switches to the warning color. A balance of zero counts as healthy.
    /// </summary>
    public IBrush BalanceBrush => new SolidColorBrush(
        Color.Parse(_snapshot.Balance < 0 ? "#F87171" : "#34D399"));

    public string SquadSlotsDisplay => $"{_snapshot.SquadCount}/{_snapshot.MaxSquadSize}";

    /// <summary>
    /// Uses the same comparison that EvaluateOfferAvailability checks first, so a full squad blocks
    /// every offer.
    /// </summary>
    public bool IsSquadFull => _snapshot.SquadCount >= _snapshot.MaxSquadSize;

    public string SquadSlotsHint => IsSquadFull
        ? "Elenco lotado (venda antes de contratar)"
        : $"Mínimo {_snapshot.MinSquadSize} atletas • {_snapshot.GoalkeeperCount} GOL";

    public string FilteredCountLabel => $"{FilteredPlayers.Count} jogador(es) encontrado(s)";

    public bool HasNoFilteredPlayers => FilteredPlayers.Count == 0;

    public int IncomingOffersCount => IncomingOffers.Count;

    public bool HasIncomingOffers => IncomingOffers.Count > 0;

    public bool HasNoIncomingOffers => IncomingOffers.Count == 0;

    public bool HasNoLeagueTransfers => LeagueTransfers.Count == 0;

    public bool HasFeedbackMessage => !string.IsNullOrWhiteSpace(FeedbackMessage);

    public bool HasSelectedPlayerDetail => SelectedPlayerDetail is not null;

    public bool HasModalError => !string.IsNullOrWhiteSpace(ModalErrorMessage);

    public bool IsOfferPlayerFreeAgent => SelectedOfferPlayer?.IsFreeAgent == true;

    /// <summary>
    /// True for a selected row that is not a free agent. When no player is selected, both this and
    /// IsOfferPlayerFreeAgent are false.
    /// </summary>
    public bool IsOfferPlayerFromClub => SelectedOfferPlayer is not null && !SelectedOfferPlayer.IsFreeAgent;

    public bool IsPermanentOfferMode => !IsLoanOfferMode;

    public bool IsPermanentFeeVisible => IsOfferPlayerFromClub && !IsLoanOfferMode;

    public bool IsLoanFieldsVisible => IsOfferPlayerFromClub && IsLoanOfferMode;

    /// <summary>
    /// In loan mode the title does not depend on the player, because only club players can reach
    /// loan mode.
    /// </summary>
    public string ModalTitleText => !IsLoanOfferMode ? (IsOfferPlayerFreeAgent ? "Contratar Jogador Livre" : "Proposta de Transferência") : "Proposta de Empréstimo (1 temporada)";

    public string SubmitOfferButtonText => !IsLoanOfferMode ? (IsOfferPlayerFreeAgent ? "Assinar Contrato" : "Enviar Oferta") : "Enviar Empréstimo";

    public bool HasPendingCounterOffer => PendingTransferCounter is not null || PendingLoanCounter is not null;

    /// <summary>
    /// A transfer counter is hidden in loan mode even when set. SetOfferMode also clears both
    /// counters when the mode changes.
    /// </summary>
    public bool HasPendingTransferCounter => PendingTransferCounter is not null && IsPermanentOfferMode;

    /// <summary>
    /// The transfer counter is checked first. If it exceeds the buyer's balance, the check moves on
    /// to the loan counter, and if that is null the result is false. An unaffordable transfer
    /// counter therefore disables acceptance and shows the cash message from
    /// CounterOfferDisabledReason.
    /// </summary>
    public bool CanAcceptCounterOffer
    {
        get
        {
            if (PendingTransferCounter is not null && !PendingTransferCounter.ExceedsBuyerBalance)
            {
                return true;
            }

            if (PendingLoanCounter is not null)
            {
                return !PendingLoanCounter.ExceedsBuyerBalance;
            }

            return false;
        }
    }

    public string CounterOfferMessage => PendingTransferCounter?.Message ?? PendingLoanCounter?.Message ?? string.Empty;

    /// <summary>
    /// RemainingRounds of 1 gives the "last round" label, while 3 gives "Restam 3 rodadas de
    /// negociação". With no counter pending, rounds defaults to 0.
    /// </summary>
    public string CounterOfferRoundsLabel
    {
        get
        {
            var rounds = PendingTransferCounter?.RemainingRounds ?? PendingLoanCounter?.RemainingRounds ?? 0;
            return rounds == 1 ? "Última rodada de negociação" : $"Restam {rounds} rodadas de negociação";
        }
    }

    /// <summary>
    /// Null both when the counter can be accepted and when there is no counter. The cash message
    /// therefore appears only for a pending counter the club cannot afford.
    /// </summary>
    public string CounterOfferDisabledReason =>
        CanAcceptCounterOffer
            ? null
            : (HasPendingCounterOffer ? "Valor acima do caixa atual do clube." : null);

    public bool HasIncomingCounterStatus => !string.IsNullOrWhiteSpace(IncomingCounterStatusMessage);

    /// <summary>
    /// A fee of zero is treated as if the AI made no final counter.
    /// </summary>
    public bool HasAiFinalCounterOffer => AiFinalCounterFee.HasValue && AiFinalCounterFee.Value > 0;

    public string AiFinalCounterFeeDisplay => AiFinalCounterFee.HasValue
        ? FinancialEngine.FormatCurrency(AiFinalCounterFee.Value)
        : string.Empty;

    public string IncomingCounterHeader => SelectedIncomingOffer is not null
        ? $"{SelectedIncomingOffer.BuyerClubName} por {SelectedIncomingOffer.PlayerName}"
        : string.Empty;

    public string IncomingCounterSubheader => SelectedIncomingOffer is not null
        ? $"Oferta atual: {SelectedIncomingOffer.OfferedFeeDisplay} • Valor justo: {SelectedIncomingOffer.FairValueDisplay}"
        : string.Empty;

    public string ModalPlayerHeader => SelectedOfferPlayer is not null
        ? $"{SelectedOfferPlayer.Name} ({SelectedOfferPlayer.PrimaryPosition} • OVR {SelectedOfferPlayer.Overall})"
        : string.Empty;

    public string ModalPlayerSubheader => SelectedOfferPlayer is not null
        ? SelectedOfferPlayer.IsFreeAgent
            ? $"Jogador livre • {SelectedOfferPlayer.Age} anos • Salário esperado: {FinancialEngine.FormatCurrency(SelectedOfferPlayer.ExpectedSalary)}/mês"
            : $"{SelectedOfferPlayer.ClubShortName} • {SelectedOfferPlayer.Age} anos • Valor justo: {FinancialEngine.FormatCurrency(SelectedOfferPlayer.FairValue)}"
        : string.Empty;

    /// <summary>
    /// Live preview for the offer modal, recomputed whenever the fee text, loan fee text or wage
    /// share changes. For example, with a balance of 10,000,000 and a loan fee text of "1.500.000",
    /// the fee parses to 1500000 and the remaining balance is 8,500,000.
    /// </summary>
    public string ModalBalanceImpactText
    {
        get
        {
            if (SelectedOfferPlayer is null)
            {
                return string.Empty;
            }

            if (IsLoanOfferMode)
            {
                if (!TryParseCurrencyInput(LoanFeeText, out var fee))
                {
                    return "Informe um valor numérico válido para a taxa de empréstimo.";
                }

                var remaining = _snapshot.Balance - fee;
                // The wage share is rounded half away from zero. A monthly salary of 125,005 at
                // 50% gives 62,502.5, which becomes 62,503.
                var wageShare = (long)Math.Round(
                    SelectedOfferPlayer.MonthlySalary * (LoanWageSharePercent / 100.0),
                    MidpointRounding.AwayFromZero);
                return $"Saldo após taxa: {FinancialEngine.FormatCurrency(remaining)} • " +
                       $"Sua parcela salarial: {FinancialEngine.FormatCurrency(wageShare)}/mês";
            }

            if (!TryParseCurrencyInput(OfferFeeText, out var permanentFee))
            {
                return "Informe um valor numérico válido para o passe.";
            }

            // Free agents are prefilled with a fee of "0", so for them this shows the balance
            // unchanged.
            var remainingAfterBuy = _snapshot.Balance - permanentFee;
            return "Saldo após compra: " + FinancialEngine.FormatCurrency(remainingAfterBuy);
        }
    }

    /// <summary>
    /// Throws on a null snapshot. Filters, dismissed keys and open modals are kept; only the data
    /// that depends on the snapshot is renotified and rebuilt.
    /// </summary>
    public void Refresh(MarketSnapshot snapshot)
    {
        _snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));
        OnPropertyChanged(nameof(WindowBadgeText));
        OnPropertyChanged(nameof(WindowDetailText));
        OnPropertyChanged(nameof(WindowBadgeBackgroundBrush));
        OnPropertyChanged(nameof(WindowBadgeBorderBrush));
        OnPropertyChanged(nameof(WindowBadgeTextBrush));
        OnPropertyChanged(nameof(BalanceDisplay));
        OnPropertyChanged(nameof(BalanceBrush));
        OnPropertyChanged(nameof(SquadSlotsDisplay));
        OnPropertyChanged(nameof(IsSquadFull));
        OnPropertyChanged(nameof(SquadSlotsHint));

        // Rebuilding the player list also re-evaluates offer eligibility against the new squad
        // count, career phase and window status.
        RebuildFilteredPlayers();
        RebuildIncomingOffers();
        RebuildLeagueTransfers();
    }

    [RelayCommand]
    private void SelectTab(MarketTab tab)
    {
        ActiveTab = tab;
    }

    /// <summary>
    /// Each assignment that changes a value fires its own hook, so clearing several filters can
    /// rebuild the list several times. OnlyPlayerClubTransfers is left as it is.
    /// </summary>
    [RelayCommand]
    private void ClearFilters()
    {
        SearchText = string.Empty;
        SelectedPositionFilter = PositionFilterOptions[0];
        SelectedMinOverallOption = MinOverallOptions[0];
        SelectedMaxAgeOption = MaxAgeOptions[0];
        SelectedMaxPriceOption = MaxPriceOptions[0];
        OnlyFreeAgents = false;
        OnlyListedForSale = false;
    }

    [RelayCommand]
    private void OpenPlayerDetail(MarketPlayerItemViewModel item)
    {
        if (item is null)
        {
            return;
        }

        OpenPlayerDetailCore(item.PlayerId, item.Row);
    }

    [RelayCommand]
    private void OpenIncomingOfferPlayerDetail(IncomingOfferItemViewModel item)
    {
        if (item is null)
        {
            return;
        }

        // No market row is passed here, so the detail opened from an incoming offer never has a
        // buy action.
        OpenPlayerDetailCore(item.Offer.PlayerId, null);
    }

    [RelayCommand]
    private void OpenTransferPlayerDetail(LeagueTransferItemViewModel item)
    {
        if (item is null)
        {
            return;
        }

        // An offer action is offered only if the transferred player still appears among the
        // snapshot's available players.
        var marketRow = _snapshot?.AvailablePlayers.FirstOrDefault(p => p.PlayerId == item.Snapshot.PlayerId);
        OpenPlayerDetailCore(item.Snapshot.PlayerId, marketRow);
    }

    [RelayCommand]
    private void ClosePlayerDetail()
    {
        SelectedPlayerDetail = null;
    }

    /// <summary>
    /// Looks up the market row itself. The detail therefore opens with a buy action only when the
    /// player is currently available.
    /// </summary>
    public void ShowPlayerDetail(int playerId) =>
        OpenPlayerDetailCore(playerId, _snapshot?.AvailablePlayers.FirstOrDefault(p => p.PlayerId == playerId));

    /// <summary>
    /// Loads the player's detail through the service and opens the detail modal. An offer action is
    /// attached only when a market row exists and the player is neither from the user's club nor
    /// retired.
    /// </summary>
    private void OpenPlayerDetailCore(int playerId, MarketPlayerRowSnapshot marketRow)
    {
        // If the service returns no detail, the call ends quietly and any detail already open
        // stays as it was.
        var detail = _sessionService.LoadPlayerDetail(_saveId, playerId);
        if (detail is null)
        {
            return;
        }

        var canOpenOffer = false;
        string offerReason = null;
        string actionLabel = null;
        Action onAction = null;

        if (marketRow is not null && !detail.IsPlayerClub && !detail.IsRetired)
        {
            // Eligibility is evaluated when the detail opens, and the action below captures that
            // result.
            var availability = EvaluateOfferAvailability(marketRow);
            canOpenOffer = availability.Eligible;
            offerReason = availability.Reason;
            actionLabel = marketRow.IsFreeAgent ? "Contratar" : "Fazer Oferta";
            // When the player is listed, the action reuses the listed item and its eligibility.
            // Otherwise it builds a fresh item from the captured result, so OpenOfferModal still
            // rejects an ineligible player.
            onAction = () =>
            {
                // Reuse the listed item when present, otherwise build one for the modal
                var offerItem = FilteredPlayers.FirstOrDefault(p => p.PlayerId == marketRow.PlayerId)
                    ?? new MarketPlayerItemViewModel(marketRow, _sessionService.PackDirectory, availability.Eligible, availability.Reason);
                OpenOfferModal(offerItem);
            };
        }

        SelectedPlayerDetail = new PlayerDetailModalViewModel(
            detail,
            _sessionService.PackDirectory,
            () => SelectedPlayerDetail = null,
            onAction,
            canOpenOffer,
            actionLabel,
            offerReason);
    }

    /// <summary>
    /// Ignores null items and items whose CanMakeOffer is false. It closes the player detail first
    /// so that only one modal is shown.
    /// </summary>
    [RelayCommand]
    private void OpenOfferModal(MarketPlayerItemViewModel item)
    {
        if (item is null || !item.CanMakeOffer)
        {
            return;
        }

        // The row drives the fee prefill. Free agents get "0" and rival-club players get fair
        // value plus 20%, rounded to ten thousand, so 1,234,567 becomes 1,481,480.4 and then
        // 1,480,000. Any other club player gets the fair value unchanged.
        var row = item.Row;
        SelectedPlayerDetail = null;
        SelectedOfferPlayer = item.Row;
        // IsLoanOfferMode may already be false, in which case setting it raises no notification.
        // This is one reason the derived properties are notified explicitly below.
        IsLoanOfferMode = false;
        NegotiationAttempt = 1;
        PendingTransferCounter = null;
        PendingLoanCounter = null;

        // Pre-fill default values based on suggested values
        OfferFeeText = row.IsFreeAgent
            ? "0"
            : FormatCurrencyInput(row.IsRivalClub
                ? RoundToTenThousand(row.FairValue * 1.20)
                : row.FairValue);

        OfferSalaryText = FormatCurrencyInput(row.ExpectedSalary);
        OfferContractSeasons = 3;

        // The loan fee is prefilled from the suggested loan fee even for permanent mode, so
        // switching to loan mode starts from it.
        LoanFeeText = FormatCurrencyInput(row.SuggestedLoanFee);
        // Picks the option closest to the suggested share. OrderBy is stable, so a tie goes to the
        // earlier option: a suggestion of 60 is 10 away from both 50 and 70, and 50 is chosen.
        LoanWageSharePercent = LoanWageShareOptions
            .OrderBy(o => Math.Abs(o - row.SuggestedLoanWageSharePercent))
            .First();

        ModalErrorMessage = null;
        IsOfferModalOpen = true;

        // None of these derived properties is linked to SelectedOfferPlayer, so without these
        // calls the modal would keep showing the previous player's header and visibility state.
        OnPropertyChanged(nameof(IsOfferPlayerFreeAgent));
        OnPropertyChanged(nameof(IsOfferPlayerFromClub));
        OnPropertyChanged(nameof(IsPermanentOfferMode));
        OnPropertyChanged(nameof(IsPermanentFeeVisible));
        OnPropertyChanged(nameof(IsLoanFieldsVisible));
        OnPropertyChanged(nameof(ModalTitleText));
        OnPropertyChanged(nameof(SubmitOfferButtonText));
        OnPropertyChanged(nameof(ModalPlayerHeader));
        OnPropertyChanged(nameof(ModalPlayerSubheader));
        OnPropertyChanged(nameof(ModalBalanceImpactText));
    }

    /// <summary>
    /// Any mode string other than "loan" (compared ignoring case) selects a permanent transfer.
    /// Switching mode restarts negotiation, because a counter only applies to the offer type that
    /// produced it.
    /// </summary>
    [RelayCommand]
    private void SetOfferMode(string mode)
    {
        if (SelectedOfferPlayer is null || SelectedOfferPlayer.IsFreeAgent)
        {
            return;
        }

        IsLoanOfferMode = string.Equals(mode, "loan", StringComparison.OrdinalIgnoreCase);
        NegotiationAttempt = 1;
        PendingTransferCounter = null;
        PendingLoanCounter = null;
        ModalErrorMessage = null;
    }

    /// <summary>
    /// Puts the modal state back to what OpenOfferModal expects before the next opening.
    /// </summary>
    [RelayCommand]
    private void CancelOfferModal()
    {
        IsOfferModalOpen = false;
        ModalErrorMessage = null;
        PendingTransferCounter = null;
        PendingLoanCounter = null;
        NegotiationAttempt = 1;
        SelectedOfferPlayer = null;
    }

    /// <summary>
    /// Presets are "zero", "suggested" and "plus15", and any other string falls back to the
    /// suggested fee. For "plus15" with a suggested fee of 0, the floor of 50,000 times 1.15 gives
    /// 57,500, which rounds to 60,000.
    /// </summary>
    [RelayCommand]
    private void SetLoanFeePreset(string preset)
    {
        if (SelectedOfferPlayer is null || SelectedOfferPlayer.IsFreeAgent)
        {
            return;
        }

        var fee = preset switch
        {
            "zero" => 0L,
            "suggested" => SelectedOfferPlayer.SuggestedLoanFee,
            "plus15" => RoundToTenThousand(Math.Max(50000L, SelectedOfferPlayer.SuggestedLoanFee) * 1.15),
            _ => SelectedOfferPlayer.SuggestedLoanFee
        };

        LoanFeeText = FormatCurrencyInput(fee);
    }

    /// <summary>
    /// Copies the counter's requested terms into the inputs and runs SubmitOffer with the attempt
    /// number already advanced. An unaffordable counter does nothing.
    /// </summary>
    [RelayCommand]
    private void AcceptCounterOffer()
    {
        if (SelectedOfferPlayer is null)
        {
            return;
        }

        // The loan counter is checked first here, the reverse of CanAcceptCounterOffer. Since only
        // one counter is set at a time, the order does not change the outcome. Switching mode
        // clears both counters, so a loan counter means loan mode is active and SubmitOffer takes
        // the loan branch.
        if (PendingLoanCounter is not null && !PendingLoanCounter.ExceedsBuyerBalance)
        {
            LoanFeeText = FormatCurrencyInput(PendingLoanCounter.RequestedLoanFee);
            LoanWageSharePercent = PendingLoanCounter.RequestedWageSharePercent;
            SubmitOffer();
        }
        else if (PendingTransferCounter is not null && !PendingTransferCounter.ExceedsBuyerBalance)
        {
            OfferFeeText = FormatCurrencyInput(PendingTransferCounter.RequestedFee);
            OfferSalaryText = FormatCurrencyInput(PendingTransferCounter.RequestedMonthlySalary);
            OfferContractSeasons = PendingTransferCounter.ContractSeasons;
            SubmitOffer();
        }
    }

    [RelayCommand]
    private void AdjustFeeByPercent(string percentStr)
    {
        if (SelectedOfferPlayer is null || SelectedOfferPlayer.IsFreeAgent)
        {
            return;
        }

        // The percent comes from the command parameter as an invariant integer string such as
        // "-10" or "5". Anything else is ignored.
        if (!int.TryParse(percentStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var percent))
        {
            return;
        }

        // An empty, unparsable or zero fee text falls back to the player's fair value, so the
        // buttons always have a base to work from.
        var currentFee = TryParseCurrencyInput(OfferFeeText, out var fee) && fee > 0
            ? fee
            : SelectedOfferPlayer.FairValue;

        // A base of 2,000,000 with "-10" gives 1,800,000. The result is rounded to ten thousand
        // and never drops below 10,000.
        var newFee = Math.Max(10000L, RoundToTenThousand(currentFee * (1 + (percent / 100.0))));
        OfferFeeText = FormatCurrencyInput(newFee);
    }

    [RelayCommand]
    private void ResetFeeToFair()
    {
        if (SelectedOfferPlayer is null || SelectedOfferPlayer.IsFreeAgent)
        {
            return;
        }

        // The fee is set straight to the fair value, without the 20% rival premium that
        // OpenOfferModal applies.
        OfferFeeText = FormatCurrencyInput(SelectedOfferPlayer.FairValue);
    }

    [RelayCommand]
    private void AdjustSalaryByPercent(string percentStr)
    {
        if (SelectedOfferPlayer is null)
        {
            return;
        }

        if (!int.TryParse(percentStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var percent))
        {
            return;
        }

        // An unusable salary text falls back to the expected salary.
        var currentSalary = TryParseCurrencyInput(OfferSalaryText, out var salary) && salary > 0
            ? salary
            : SelectedOfferPlayer.ExpectedSalary;

        // A salary of 48,500 with "10" gives 53,350, which rounds to the nearest thousand as
        // 53,000. The result is never below 15,000.
        var newSalary = Math.Max(15000L, RoundToThousand(currentSalary * (1 + (percent / 100.0))));
        OfferSalaryText = FormatCurrencyInput(newSalary);
    }

    [RelayCommand]
    private void MatchCounterOfferFee()
    {
        // Requires a transfer counter while in permanent mode, because HasPendingTransferCounter
        // is false in loan mode.
        if (SelectedOfferPlayer is null || SelectedOfferPlayer.IsFreeAgent || !HasPendingTransferCounter)
        {
            return;
        }

        OfferFeeText = FormatCurrencyInput(PendingTransferCounter.RequestedFee);
    }

    [RelayCommand]
    private void MatchCounterOfferSalary()
    {
        // Unlike the fee, the salary can be matched for free agents, whose offers carry only a
        // salary.
        if (SelectedOfferPlayer is null || !HasPendingTransferCounter)
        {
            return;
        }

        OfferSalaryText = FormatCurrencyInput(PendingTransferCounter.RequestedMonthlySalary);
    }

    /// <summary>
    /// Validates the modal inputs, builds a loan or transfer offer and sends it with the current
    /// attempt number. A failure keeps the modal open with the service's message and any counter; a
    /// success closes the modal, reports feedback and invokes the mutation callback.
    /// </summary>
    [RelayCommand]
    private void SubmitOffer()
    {
        if (SelectedOfferPlayer is null)
        {
            return;
        }

        // The loan branch runs only in loan mode for a club player. Everything else goes to the
        // permanent path below.
        if (IsLoanOfferMode && !SelectedOfferPlayer.IsFreeAgent)
        {
            if (!TryParseCurrencyInput(LoanFeeText, out var loanFee) || loanFee < 0)
            {
                ModalErrorMessage = "Informe uma taxa de empréstimo válida (0 ou maior).";
                return;
            }

            // ClubId.Value depends on the row having a club, which the free-agent check above
            // guarantees for this branch. The loan ends in the current season number.
            var loanOffer = new LoanOffer(
                BorrowerClubId: _snapshot.PlayerClubId,
                OriginClubId: SelectedOfferPlayer.ClubId.Value,
                PlayerId: SelectedOfferPlayer.PlayerId,
                LoanFee: loanFee,
                WageSharePercent: LoanWageSharePercent,
                LoanEndSeason: _snapshot.CurrentSeasonNumber);

            var loanOutcome = _sessionService.SubmitLoanOffer(_saveId, loanOffer, NegotiationAttempt);
            if (!loanOutcome.Succeeded)
            {
                ModalErrorMessage = loanOutcome.Evaluation.Message;
                PendingLoanCounter = loanOutcome.Evaluation.CounterOffer;
                PendingTransferCounter = null;
                // The attempt number only advances when the service returns a counter, so a plain
                // rejection can be retried under the same round.
                if (loanOutcome.Evaluation.CounterOffer is not null)
                {
                    NegotiationAttempt++;
                }
                return;
            }

            IsOfferModalOpen = false;
            ModalErrorMessage = null;
            PendingLoanCounter = null;
            PendingTransferCounter = null;
            NegotiationAttempt = 1;

            // The name is captured before SelectedOfferPlayer is cleared, because the feedback
            // message needs it afterwards.
            var hiredName = SelectedOfferPlayer.Name;
            SelectedOfferPlayer = null;
            IsFeedbackError = false;
            // LoanWageSharePercent is not reset on success, so it still holds the share that was
            // accepted.
            FeedbackMessage = $"{hiredName} contratado por empréstimo até o fim da temporada ({LoanWageSharePercent}% do salário)!";
            _onMarketMutated();
            return;
        }

        // Free agents skip fee validation and keep a fee of 0. Club players must enter a fee
        // greater than zero.
        long fee = 0;
        if (!SelectedOfferPlayer.IsFreeAgent)
        {
            if (!TryParseCurrencyInput(OfferFeeText, out fee) || fee <= 0)
            {
                ModalErrorMessage = "Informe um valor de transferência válido e maior que zero.";
                return;
            }
        }

        if (!TryParseCurrencyInput(OfferSalaryText, out var salary) || salary <= 0)
        {
            ModalErrorMessage = "Informe um salário mensal válido e maior que zero.";
            return;
        }

        // SellerClubId stays null for free agents, which is what marks the offer as a free-agent
        // signing.
        var offer = new TransferOffer(
            BuyerClubId: _snapshot.PlayerClubId,
            SellerClubId: SelectedOfferPlayer.ClubId, // null if free agent
            PlayerId: SelectedOfferPlayer.PlayerId,
            OfferedFee: fee,
            OfferedMonthlySalary: salary,
            ContractSeasons: OfferContractSeasons);

        var outcome = _sessionService.SubmitMarketOffer(_saveId, offer, NegotiationAttempt);
        if (!outcome.Succeeded)
        {
            ModalErrorMessage = outcome.Evaluation.Message;
            PendingTransferCounter = outcome.Evaluation.CounterOffer;
            PendingLoanCounter = null;
            if (outcome.Evaluation.CounterOffer is not null)
            {
                NegotiationAttempt++;
            }
            return;
        }

        IsOfferModalOpen = false;
        ModalErrorMessage = null;
        PendingTransferCounter = null;
        PendingLoanCounter = null;
        NegotiationAttempt = 1;

        var name = SelectedOfferPlayer.Name;
        SelectedOfferPlayer = null;
        IsFeedbackError = false;
        // A fee of zero, which only happens for free agents, gets the no-cost wording.
        FeedbackMessage = fee > 0
            ? $"{name} contratado por {FinancialEngine.FormatCurrency(fee)} (salário {FinancialEngine.FormatCurrency(salary)}/mês)!"
            : $"{name} contratado sem custos (salário {FinancialEngine.FormatCurrency(salary)}/mês)!";
        _onMarketMutated();
    }

    [RelayCommand]
    private void AcceptIncomingOffer(IncomingOfferItemViewModel item)
    {
        if (item is null)
        {
            return;
        }

        // The service decides the outcome. On failure only the error feedback is shown, and the
        // mutation callback is not invoked.
        var outcome = _sessionService.AcceptIncomingMarketOffer(_saveId, item.Offer);
        if (!outcome.Succeeded)
        {
            IsFeedbackError = true;
            FeedbackMessage = outcome.Evaluation.Message;
            return;
        }

        IsFeedbackError = false;
        FeedbackMessage = outcome.Evaluation.Message;
        _onMarketMutated();
    }

    /// <summary>
    /// Makes no service call and only hides the offer in this view. The offer is not declined
    /// anywhere else.
    /// </summary>
    [RelayCommand]
    private void RejectIncomingOffer(IncomingOfferItemViewModel item)
    {
        if (item is null)
        {
            return;
        }

        // The key includes the round number, so the same buyer's offer for the same player in a
        // later round shows up again.
        _dismissedOfferKeys.Add(item.OfferKey);
        RebuildIncomingOffers();
        IsFeedbackError = false;
        FeedbackMessage = $"Proposta do {item.BuyerClubName} por {item.PlayerName} recusada.";
    }

    /// <summary>
    /// Opens the counter modal with a suggested fee 10% above the offer. For example, 2,345,000
    /// times 1.10 is 2,579,500, which rounds to 2,580,000.
    /// </summary>
    [RelayCommand]
    private void OpenIncomingCounterModal(IncomingOfferItemViewModel item)
    {
        if (item is null)
        {
            return;
        }

        SelectedIncomingOffer = item;
        var suggestedFee = RoundToTenThousand(item.Offer.OfferedFee * 1.10);
        IncomingCounterFeeText = FormatCurrencyInput(suggestedFee);
        IncomingCounterAttempt = 1;
        IncomingCounterStatusMessage = null;
        AiFinalCounterFee = null;
        IsIncomingCounterModalOpen = true;

        // SelectedIncomingOffer has no linked notifications, so the header texts must be raised by
        // hand.
        OnPropertyChanged(nameof(IncomingCounterHeader));
        OnPropertyChanged(nameof(IncomingCounterSubheader));
    }

    [RelayCommand]
    private void CancelIncomingCounterModal()
    {
        IsIncomingCounterModalOpen = false;
        SelectedIncomingOffer = null;
        IncomingCounterStatusMessage = null;
        AiFinalCounterFee = null;
        IncomingCounterAttempt = 1;
    }

    /// <summary>
    /// Works from the buyer's original fee, not from the current text, so pressing the same button
    /// twice gives the same value instead of compounding. For example, 3,000,000 with "20" gives
    /// 3,600,000. The result is never below 100,000.
    /// </summary>
    [RelayCommand]
    private void AdjustIncomingCounterByPercent(string percentStr)
    {
        if (SelectedIncomingOffer is null)
        {
            return;
        }

        if (!int.TryParse(percentStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var percent))
        {
            return;
        }

        var currentFee = SelectedIncomingOffer.Offer.OfferedFee;
        var newFee = Math.Max(100000L, RoundToTenThousand(currentFee * (1 + (percent / 100.0))));
        IncomingCounterFeeText = FormatCurrencyInput(newFee);
    }

    [RelayCommand]
    private void SubmitIncomingCounter()
    {
        if (SelectedIncomingOffer is null)
        {
            return;
        }

        // The same digit-only parsing as the outgoing offer, so "3.600.000" is read as 3600000.
        if (!TryParseCurrencyInput(IncomingCounterFeeText, out var counterFee) || counterFee <= 0)
        {
            IncomingCounterStatusMessage = "Informe um valor de contraproposta válido e maior que zero.";
            return;
        }

        var outcome = _sessionService.CounterIncomingMarketOffer(
            _saveId,
            SelectedIncomingOffer.Offer,
            counterFee,
            IncomingCounterAttempt);

        if (outcome.Succeeded)
        {
            IsIncomingCounterModalOpen = false;
            SelectedIncomingOffer = null;
            AiFinalCounterFee = null;
            IncomingCounterStatusMessage = null;
            IsFeedbackError = false;
            FeedbackMessage = outcome.Evaluation.Message;
            _onMarketMutated();
        }
        else
        {
            // A withdrawn offer is dismissed locally and the list is rebuilt, because the snapshot
            // may still contain it until the next Refresh.
            if (outcome.Evaluation.Withdrawn)
            {
                _dismissedOfferKeys.Add(SelectedIncomingOffer.OfferKey);
                IsIncomingCounterModalOpen = false;
                SelectedIncomingOffer = null;
                AiFinalCounterFee = null;
                IncomingCounterStatusMessage = null;
                RebuildIncomingOffers();
                IsFeedbackError = true;
                FeedbackMessage = outcome.Evaluation.Message;
            }
            else
            {
                // The AI's fee is copied into the input, so the next submission or the accept
                // button starts from that figure. The attempt number grows for the next round.
                IncomingCounterStatusMessage = outcome.Evaluation.Message;
                AiFinalCounterFee = outcome.Evaluation.AcceptedOrCounterFee;
                IncomingCounterFeeText = FormatCurrencyInput(outcome.Evaluation.AcceptedOrCounterFee);
                IncomingCounterAttempt++;
            }
        }
    }

    /// <summary>
    /// Submits the AI's own figure as the user's counter, with the attempt number already advanced
    /// by the previous reply.
    /// </summary>
    [RelayCommand]
    private void AcceptAiFinalCounter()
    {
        if (SelectedIncomingOffer is null || !AiFinalCounterFee.HasValue)
        {
            return;
        }

        IncomingCounterFeeText = FormatCurrencyInput(AiFinalCounterFee.Value);
        SubmitIncomingCounter();
    }

    [RelayCommand]
    private void GoToSquad()
    {
        _navigateTo(ShellSection.ElencoETatica);
    }

    partial void OnSearchTextChanged(string value)
    {
        RebuildFilteredPlayers();
    }

    partial void OnSelectedPositionFilterChanged(MarketFilterOption<Position?> value)
    {
        RebuildFilteredPlayers();
    }

    partial void OnSelectedMinOverallOptionChanged(MarketFilterOption<int> value)
    {
        RebuildFilteredPlayers();
    }

    partial void OnSelectedMaxAgeOptionChanged(MarketFilterOption<int?> value)
    {
        RebuildFilteredPlayers();
    }

    partial void OnSelectedMaxPriceOptionChanged(MarketFilterOption<long?> value)
    {
        RebuildFilteredPlayers();
    }

    /// <summary>
    /// Only-free-agents and only-listed-for-sale exclude each other. Turning one on while the other
    /// is on switches the other off and returns; that second change runs its own hook with false
    /// and performs the single rebuild.
    /// </summary>
    partial void OnOnlyFreeAgentsChanged(bool value)
    {
        if (value && OnlyListedForSale)
        {
            OnlyListedForSale = false;
            return;
        }

        RebuildFilteredPlayers();
    }

    partial void OnOnlyListedForSaleChanged(bool value)
    {
        if (value && OnlyFreeAgents)
        {
            OnlyFreeAgents = false;
            return;
        }

        RebuildFilteredPlayers();
    }

    /// <summary>
    /// This toggle only affects league transfers, so the player list is not rebuilt.
    /// </summary>
    partial void OnOnlyPlayerClubTransfersChanged(bool value)
    {
        RebuildLeagueTransfers();
    }

    partial void OnFeedbackMessageChanged(string value)
    {
        OnPropertyChanged(nameof(HasFeedbackMessage));
    }

    /// <summary>
    /// Only the fee texts and the wage share feed the balance preview. Salary text changes do not
    /// update it.
    /// </summary>
    partial void OnOfferFeeTextChanged(string value)
    {
        OnPropertyChanged(nameof(ModalBalanceImpactText));
    }

    partial void OnLoanFeeTextChanged(string value)
    {
        OnPropertyChanged(nameof(ModalBalanceImpactText));
    }

    partial void OnLoanWageSharePercentChanged(int value)
    {
        OnPropertyChanged(nameof(ModalBalanceImpactText));
    }

    partial void OnModalErrorMessageChanged(string value)
    {
        OnPropertyChanged(nameof(HasModalError));
    }

    private void RebuildFilteredPlayers()
    {
        // The list is cleared before the null check, so a missing snapshot leaves it empty.
        FilteredPlayers.Clear();
        if (_snapshot is null)
        {
            return;
        }

        // The search text is trimmed and a null value becomes empty. An empty search matches every
        // player; otherwise a player matches if the text appears in the name or the club short
        // name, ignoring case.
        var search = SearchText?.Trim() ?? string.Empty;
        var posFilter = SelectedPositionFilter?.Value;
        var minOvr = SelectedMinOverallOption?.Value ?? 0;
        var maxAge = SelectedMaxAgeOption?.Value;
        var maxPriceOption = SelectedMaxPriceOption?.Value;
        // A null cap means no price limit, and a negative cap (the -1 option) becomes the current
        // balance. For example, with a balance of 4,000,000, only players whose market value is at
        // most 4,000,000 remain.
        var allowedMaxValue = maxPriceOption.HasValue
            ? (maxPriceOption.Value < 0 ? _snapshot.Balance : maxPriceOption.Value)
            : (long?)null;

        foreach (var p in _snapshot.AvailablePlayers)
        {
            // Apply free agent filter
            if (OnlyFreeAgents && !p.IsFreeAgent)
            {
                continue;
            }

            // Apply listed for sale filter
            if (OnlyListedForSale && (p.IsFreeAgent || !p.IsListedForSale))
            {
                continue;
            }

            // Apply position filter
            if (posFilter.HasValue && p.PrimaryPosition != posFilter.Value)
            {
                continue;
            }

            // Apply min Overall filter
            if (p.Overall < minOvr)
            {
                continue;
            }

            // Apply max age filter
            if (maxAge.HasValue && p.Age > maxAge.Value)
            {
                continue;
            }

            // Apply max price filter
            if (allowedMaxValue.HasValue)
            {
                // Free agents are priced at 0, so they pass any non-negative cap. When the cap is
                // the balance and the balance is negative, free agents are filtered out too.
                var transferPrice = p.IsFreeAgent ? 0L : p.MarketValue;
                if (transferPrice > allowedMaxValue.Value)
                {
                    continue;
                }
            }

            // Apply name search filter
            if (!string.IsNullOrEmpty(search) &&
                !p.Name.Contains(search, StringComparison.OrdinalIgnoreCase) &&
                !p.ClubShortName.Contains(search, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Players who cannot receive an offer are still listed, along with the reason they are
            // blocked.
            var availability = EvaluateOfferAvailability(p);
            FilteredPlayers.Add(new MarketPlayerItemViewModel(
                p,
                _sessionService.PackDirectory,
                availability.Eligible,
                availability.Reason));
        }

        OnPropertyChanged(nameof(FilteredCountLabel));
        OnPropertyChanged(nameof(HasNoFilteredPlayers));
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure wins: squad limit, career phase, existing
    /// loan, then the free-agent or club window. A full squad during a closed window therefore
    /// reports the squad limit.
    /// </summary>
    private (bool Eligible, string Reason) EvaluateOfferAvailability(MarketPlayerRowSnapshot row)
    {
        if (_snapshot.SquadCount >= _snapshot.MaxSquadSize)
        {
            return (false, $"Elenco no limite ({_snapshot.MaxSquadSize}).");
        }

        if (_snapshot.Context.Summary.Phase != CareerPhase.InSeason)
        {
            return (false, "Temporada encerrada.");
        }

        if (row.IsOnLoan)
        {
            return (false, "Já emprestado nesta temp.");
        }

        if (row.IsFreeAgent)
        {
            return _snapshot.WindowStatus.IsFreeAgentOpen
                ? (true, null)
                : (false, "Prazo de livres encerrado.");
        }

        return _snapshot.WindowStatus.IsClubTransferOpen
            ? (true, null)
            : (false, "Janela de clubes fechada.");
    }

    private void RebuildIncomingOffers()
    {
        IncomingOffers.Clear();
        if (_snapshot is null)
        {
            return;
        }

        foreach (var offer in _snapshot.IncomingOffers)
        {
            // Dismissal only works if IncomingOfferItemViewModel.OfferKey is built in this same
            // buyer:player:round form.
            var offerKey = $"{offer.Offer.BuyerClubId}:{offer.Offer.PlayerId}:{offer.Offer.RoundNumber}";
            if (!_dismissedOfferKeys.Contains(offerKey))
            {
                IncomingOffers.Add(new IncomingOfferItemViewModel(offer, _sessionService.PackDirectory));
            }
        }

        OnPropertyChanged(nameof(IncomingOffersCount));
        OnPropertyChanged(nameof(HasIncomingOffers));
        OnPropertyChanged(nameof(HasNoIncomingOffers));
    }

    private void RebuildLeagueTransfers()
    {
        LeagueTransfers.Clear();
        if (_snapshot is null)
        {
            return;
        }

        foreach (var transfer in _snapshot.LeagueTransfers)
        {
            // When the toggle is off, every transfer in the snapshot is listed.
            if (OnlyPlayerClubTransfers && !transfer.InvolvesPlayerClub)
            {
                continue;
            }

            LeagueTransfers.Add(new LeagueTransferItemViewModel(transfer));
        }

        OnPropertyChanged(nameof(HasNoLeagueTransfers));
    }

    /// <summary>
    /// Returns false with a value of 0 for blank input, for input with no digits, and when the
    /// digits overflow a long.
    /// </summary>
    private static bool TryParseCurrencyInput(string raw, out long value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return false;
        }

        // Every non-digit character is dropped, including group separators, a decimal comma and a
        // minus sign. "1.500.000" parses as 1500000 and "1.234,56" as 123456, so the result is
        // never negative.
        var digits = new string(raw.Where(char.IsDigit).ToArray());
        return !string.IsNullOrEmpty(digits) && long.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    public static string FormatCurrencyInput(long value)
    {
        // Formats with no decimals and pt-BR grouping: 53000 becomes "53.000".
        return value.ToString("N0", BrazilianCulture);
    }

    /// <summary>
    /// Reformats all four amount inputs into grouped form. The fee and loan fee setters also
    /// refresh the balance preview through their hooks.
    /// </summary>
    public void NormalizeCurrencyInputs()
    {
        OfferFeeText = NormalizeCurrencyInput(OfferFeeText);
        OfferSalaryText = NormalizeCurrencyInput(OfferSalaryText);
        LoanFeeText = NormalizeCurrencyInput(LoanFeeText);
        IncomingCounterFeeText = NormalizeCurrencyInput(IncomingCounterFeeText);
    }

    private static string NormalizeCurrencyInput(string input)
    {
        // If the input has no digits or too many for a long, it is returned unchanged, or as an
        // empty string when null.
        if (!long.TryParse(new string((input ?? string.Empty).Where(char.IsDigit).ToArray()), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
        {
            return input ?? string.Empty;
        }

        return FormatCurrencyInput(value);
    }

    /// <summary>
    /// Rounds to the nearest ten thousand, with halves going away from zero: 15,000 becomes 20,000
    /// and 14,999 becomes 10,000.
    /// </summary>
    private static long RoundToTenThousand(double value)
    {
        return (long)(Math.Round(value / 10000.0, MidpointRounding.AwayFromZero) * 10000.0);
    }

    private static long RoundToThousand(double value)
    {
        // Same rule at thousand scale: 53,350 becomes 53,000 and 53,500 becomes 54,000.
        return (long)(Math.Round(value / 1000.0, MidpointRounding.AwayFromZero) * 1000.0);
    }
}
