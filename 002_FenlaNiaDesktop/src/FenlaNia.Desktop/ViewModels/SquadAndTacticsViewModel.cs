/*
 * Holds the screen state for a career club's squad list, pitch and bench lineup, tactical choices,
 * set-piece takers, weekly training focus and the player detail card. Every change goes to
 * CareerSessionService, which returns a new SquadAndTacticsSnapshot. Refresh stores that snapshot
 * and rebuilds all bound collections from it, so the UI always reflects the service's view. Lineup
 * swaps come either from two successive clicks, tracked in _pendingSwap, or from one drag-and-drop
 * key pair. Both paths end in ExecuteSwap. After each successful change the owner-supplied
 * callback runs so other views can reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core.Market;
using FenlaNia.Core.Seasons;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using PersistenceMarket = FenlaNia.Persistence.Market;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Estado do tab de Elenco (Squad) e Tática (Formações, Posturas e Cobradores) 
/// no modo Carreira. Implementa ordenação e filtros locais de UI, bem como
/// comandos de edição direta do campo e bancos via swap.
/// </summary>
public sealed partial class SquadAndTacticsViewModel : ObservableObject
{
    /// <summary>
    /// Source of every snapshot; no lineup, tactics or player change is made locally without going
    /// through it.
    /// </summary>
    private readonly CareerSessionService _sessionService;
    private readonly string _saveId;
    /// <summary>
    /// Invoked after each successful mutation (auto lineup, swap, tactics, training, rename, sale
    /// listing, renewal) and never on a failed swap.
    /// </summary>
    private readonly Action _onDataMutated;
    /// <summary>
    /// Latest snapshot from the service; every Rebuild method and lookup reads from it, so it must
    /// be assigned before any of them run.
    /// </summary>
    private SquadAndTacticsSnapshot _snapshot;

    /// <summary>
    /// True only while Refresh copies snapshot values into the selection properties, so the change
    /// handlers for takers and training focus do not save those values back to the service and
    /// re-enter Refresh.
    /// </summary>
    private bool _isSyncingTactics;

    // Estado de troca temporária pendente (primeiro clique selecionado)
    private SwapEndpoint? _pendingSwap;

    // ---------- Sub-tabs state ----------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsElencoTabActive))]
    [NotifyPropertyChangedFor(nameof(IsTaticaTabActive))]
    private SquadSubTab _selectedSubTab;

    /// <summary>
    /// Filter value is a Position value plus one; the chip and list rebuilds convert between the
    /// two enums with that offset.
    /// </summary>
    [ObservableProperty]
    private SquadPositionFilter _selectedPositionFilter;

    [ObservableProperty]
    private SortOptionItemViewModel _selectedSortOption;

    [ObservableProperty]
    private string _clubShortName = string.Empty;

    /// <summary>
    /// Initial text is replaced by the constructor's Refresh call with the real player count.
    /// </summary>
    [ObservableProperty]
    private string _squadCountBadge = "23 atletas";

    [ObservableProperty]
    private string _activeFormationLabel = "4-4-2";

    [ObservableProperty]
    private bool _hasReadinessIssue;

    [ObservableProperty]
    private string _readinessBadgeText = "Time pronto";

    /// <summary>
    /// Raising HasActionFeedback here keeps the computed flag in step with the text; SetFeedback
    /// also maintains HasActionFeedbackFlag separately.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActionFeedback))]
    private string? _actionFeedback;

    [ObservableProperty]
    private bool _hasActionFeedbackFlag;

    [ObservableProperty]
    private bool _isActionError;

    /// <summary>
    /// Mirrors whether _pendingSwap is set, for binding; ClearPendingSwap and HandleEndpointClick
    /// keep the two in step.
    /// </summary>
    [ObservableProperty]
    private bool _hasPendingSwap;

    [ObservableProperty]
    private string _pendingSwapMessage = string.Empty;

    // ---------- Tactics drafts ----------

    [ObservableProperty]
    private Formation _selectedFormation;

    [ObservableProperty]
    private TacticalPosture _selectedPosture = TacticalPosture.Defensiva;

    [ObservableProperty]
    private TacticalStyle _selectedStyle;

    [ObservableProperty]
    private TacticalIntensity _selectedIntensity = TacticalIntensity.Normal;

    [ObservableProperty]
    private TrainingFocusOptionViewModel? _selectedTrainingFocusOption;

    [ObservableProperty]
    private string _activeTrainingHint = string.Empty;

    [ObservableProperty]
    private TakerOptionViewModel? _selectedPenaltyTaker;

    [ObservableProperty]
    private TakerOptionViewModel? _selectedFreeKickTaker;

    [ObservableProperty]
    private TakerOptionViewModel? _selectedCornerTaker;

    [ObservableProperty]
    private bool _hasTacticalWarnings;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedPlayerCard))]
    private PlayerCardViewModel? _selectedPlayerCard;

    /// <summary>
    /// Built once per instance from the engine's focus list; Refresh falls back to index 0, so the
    /// list must not be empty.
    /// </summary>
    public IReadOnlyList<TrainingFocusOptionViewModel> TrainingFocusOptions { get; } =
        TrainingEngine.GetAllFocuses()
            .Select(f => new TrainingFocusOptionViewModel(f))
            .ToList();

    /// <summary>
    /// Validates dependencies, builds the fixed sort options and empty collections, then fills
    /// everything from the initial snapshot.
    /// </summary>
    public SquadAndTacticsViewModel(
        CareerSessionService sessionService,
        string saveId,
        SquadAndTacticsSnapshot initialSnapshot,
        Action onDataMutated)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        // Whitespace-only ids are rejected as well as null and empty ones.
        _saveId = string.IsNullOrWhiteSpace(saveId)
            ? throw new ArgumentException("SaveId é obrigatório.", nameof(saveId))
            : saveId;
        _onDataMutated = onDataMutated ?? throw new ArgumentNullException(nameof(onDataMutated));

        // Order here is the order shown; index 0 (lineup order) is the default selection.
        SortOptions =
        [
            new SortOptionItemViewModel(SquadSortOption.Escalacao, "Escalação (Titular → Fora)"),
            new SortOptionItemViewModel(SquadSortOption.OverallDesc, "OVR (maior)"),
            new SortOptionItemViewModel(SquadSortOption.Posicao, "Posição"),
            new SortOptionItemViewModel(SquadSortOption.EnergiaDesc, "Energia (maior)"),
            new SortOptionItemViewModel(SquadSortOption.IdadeAsc, "Idade (menor)"),
            new SortOptionItemViewModel(SquadSortOption.NomeAsc, "Nome (A–Z)"),
        ];
        // Assigning the backing field skips OnSelectedSortOptionChanged, which would otherwise run
        // before any snapshot exists.
        _selectedSortOption = SortOptions[0];

        // Collections must exist before Refresh, because Refresh clears and refills them in place
        // instead of replacing them.
        PositionFilterChips = new ObservableCollection<PositionFilterChipViewModel>();
        FilteredPlayers = new ObservableCollection<SquadPlayerItemViewModel>();
        PitchSlots = new ObservableCollection<PitchSlotViewModel>();
        BenchSlots = new ObservableCollection<BenchSlotViewModel>();
        FormationChoices = new ObservableCollection<FormationChoiceViewModel>();
        PostureChoices = new ObservableCollection<PostureChoiceViewModel>();
        StyleChoices = new ObservableCollection<StyleChoiceViewModel>();
        IntensityChoices = new ObservableCollection<IntensityChoiceViewModel>();
        PenaltyTakerOptions = new ObservableCollection<TakerOptionViewModel>();
        FreeKickTakerOptions = new ObservableCollection<TakerOptionViewModel>();
        CornerTakerOptions = new ObservableCollection<TakerOptionViewModel>();
        SectorPreviews = new ObservableCollection<SectorPreviewItemViewModel>();
        TacticalWarnings = new ObservableCollection<TacticalWarningItemViewModel>();

        // _snapshot is first assigned here, so the constructor leaves the view model in a fully
        // populated state.
        Refresh(initialSnapshot);
    }

    // ---------- Collections ----------

    public bool IsElencoTabActive => SelectedSubTab == SquadSubTab.Elenco;

    public bool IsTaticaTabActive => SelectedSubTab == SquadSubTab.TaticaECobradores;

    public bool HasActionFeedback => !string.IsNullOrWhiteSpace(ActionFeedback);

    public bool HasSelectedPlayerCard => SelectedPlayerCard is not null;

    public IReadOnlyList<SortOptionItemViewModel> SortOptions { get; }

    public ObservableCollection<PositionFilterChipViewModel> PositionFilterChips { get; }
    public ObservableCollection<SquadPlayerItemViewModel> FilteredPlayers { get; }
    public ObservableCollection<PitchSlotViewModel> PitchSlots { get; }
    public ObservableCollection<BenchSlotViewModel> BenchSlots { get; }
    public ObservableCollection<FormationChoiceViewModel> FormationChoices { get; }
    public ObservableCollection<PostureChoiceViewModel> PostureChoices { get; }
    public ObservableCollection<StyleChoiceViewModel> StyleChoices { get; }
    public ObservableCollection<IntensityChoiceViewModel> IntensityChoices { get; }
    public ObservableCollection<TakerOptionViewModel> PenaltyTakerOptions { get; }
    public ObservableCollection<TakerOptionViewModel> FreeKickTakerOptions { get; }
    public ObservableCollection<TakerOptionViewModel> CornerTakerOptions { get; }
    public ObservableCollection<SectorPreviewItemViewModel> SectorPreviews { get; }
    public ObservableCollection<TacticalWarningItemViewModel> TacticalWarnings { get; }

    // ---------- Refresh ----------

    public void Refresh(SquadAndTacticsSnapshot snapshot)
    {
        // Stores the snapshot before anything else so the rebuilds and taker lookups below read
        // the new data.
        ArgumentNullException.ThrowIfNull(snapshot);
        _snapshot = snapshot;
        ClubShortName = snapshot.ClubShortName;
        // The badge counts every player in the snapshot, not only those in the lineup.
        SquadCountBadge = $"{snapshot.Players.Count} atletas";
        ActiveFormationLabel = FormationDefinition.GetDisplayName(snapshot.Formation);

        // Guards the selection writes below; without it, setting the taker and training selections
        // would call the service again and recurse into Refresh.
        _isSyncingTactics = true;
        try
        {
            SelectedFormation = snapshot.Formation;
            SelectedPosture = snapshot.Posture;
            SelectedStyle = snapshot.Style;
            SelectedIntensity = snapshot.Intensity;
            // An unknown training focus in the snapshot falls back to the first option instead of
            // leaving the selection null.
            SelectedTrainingFocusOption = TrainingFocusOptions.FirstOrDefault(o => o.Focus == snapshot.TrainingFocus)
                                          ?? TrainingFocusOptions[0];
            ActiveTrainingHint = SelectedTrainingFocusOption.ShortEffect + " — " + SelectedTrainingFocusOption.AttributeSummary;
            RebuildTakerDropdowns();
        }
        finally
        {
            // Reset in finally so an exception while syncing cannot leave later user changes
            // silently ignored.
            _isSyncingTactics = false;
        }

        // Runs after the guard is cleared; it only rebuilds collections and does not trigger
        // saves.
        RebuildAllVisualCollections();

        // Atualiza o card de jogador selecionado se ele ainda estiver no snapshot
        if (SelectedPlayerCard is not null)
        {
            // Rebuilds the open card from the new data; if the player is no longer in the squad,
            // the card closes.
            var currentSnap = snapshot.Players.FirstOrDefault(p => p.PlayerId == SelectedPlayerCard.PlayerId);
            SelectedPlayerCard = currentSnap is not null ? CreatePlayerCardViewModel(currentSnap) : null;
        }
    }

    // ---------- Commands ----------

    [RelayCommand]
    private void SelectSubTab(SquadSubTab tab)
    {
        SelectedSubTab = tab;
    }

    [RelayCommand]
    private void SelectPositionFilter(SquadPositionFilter filter)
    {
        // Chips are rebuilt too so the active chip's highlight follows the new filter.
        SelectedPositionFilter = filter;
        RebuildPositionChips();
        RebuildSquadList();
    }

    [RelayCommand]
    private void ApplyAutoLineup()
    {
        // Any half-finished click selection is dropped, since the auto lineup replaces the slots
        // it referred to.
        ClearPendingSwap();

        var result = _sessionService.ApplyAutoLineup(_saveId);
        Refresh(result);
        SetFeedback("Melhor 11 Automático escalado e salvo.", isError: false);
        _onDataMutated();
    }

    [RelayCommand]
    private void CancelSwapSelection()
    {
        ClearPendingSwap();
        // Both rebuilds are needed to remove the selection highlight from the list and from the
        // pitch or bench.
        RebuildSquadList(); // Atualiza o estado visual de seleção na lista de elenco
        RebuildPitchAndBench();
    }

    /// <summary>
    /// Clique num slot do campo a partir do código XAML.
    /// </summary>
    [RelayCommand]
    private void ClickPitchSlot(PitchSlotViewModel? slot)
    {
        if (slot is null) return;
        // A pitch slot endpoint always carries its lineup slot and carries a player id only when
        // someone occupies it.
        HandleEndpointClick(new SwapEndpoint(slot.PlayerId, slot.LineupSlot, $"{slot.DisplayName} ({slot.SlotPositionLabel})"));
    }

    /// <summary>
    /// Clique num slot do banco a partir do código XAML.
    /// </summary>
    [RelayCommand]
    private void ClickBenchSlot(BenchSlotViewModel? slot)
    {
        if (slot is null) return;
        // Empty bench slots get a label from their bench order, e.g. slot 14 is shown as "Vaga
        // reserva 3".
        var label = slot.HasPlayer
            ? $"{slot.DisplayName} ({slot.PositionLabel})"
            : $"Vaga reserva {slot.BenchOrder}";
        HandleEndpointClick(new SwapEndpoint(slot.PlayerId, slot.LineupSlot, label));
    }

    /// <summary>
    /// Clique num cartão de jogador na lista de elenco a partir do código XAML.
    /// </summary>
    [RelayCommand]
    private void ClickSquadSwap(SquadPlayerItemViewModel? player)
    {
        if (player is null) return;
        // A squad entry outside the lineup has no slot, so its endpoint is identified by player id
        // alone.
        HandleEndpointClick(new SwapEndpoint(player.PlayerId, player.LineupSlot, $"{player.ShortName} ({player.PositionCode})"));
    }

    /// <summary>
    /// Troca via arrastar-e-soltar do Avalonia; reusa a mesma lógica de swap.
    /// </summary>
    public bool SwapByDragKey(string? sourceKey, string? targetKey)
    {
        // Both keys must parse; e.g. "slot:12" and "player:305" give a slot-only source and a
        // player-only target.
        if (!TryParseEndpointKey(sourceKey, out var sourcePlayerId, out var sourceSlot) ||
            !TryParseEndpointKey(targetKey, out var targetPlayerId, out var targetSlot))
        {
            return false;
        }

        // Bloqueia troca sem efeito material (jogador pelo si mesmo ou mesmo slot).
        if (sourceSlot.HasValue && targetSlot.HasValue && sourceSlot == targetSlot)
        {
            return false;
        }

        // Dropping onto the same slot or the same player is rejected before any service call, so
        // no feedback or refresh happens.
        if (sourcePlayerId.HasValue && targetPlayerId.HasValue && sourcePlayerId == targetPlayerId)
        {
            return false;
        }

        // A drag replaces any pending click selection rather than combining with it.
        ClearPendingSwap();
        return ExecuteSwap(sourcePlayerId, sourceSlot, targetPlayerId, targetSlot);
    }

    [RelayCommand]
    private void SelectFormation(Formation formation)
    {
        // Reselecting the current value returns early, which avoids a service save and a feedback
        // message.
        if (SelectedFormation == formation)
        {
            return;
        }

        SelectedFormation = formation;
        // The other tactics and the three takers are sent unchanged along with the new formation.
        SaveTacticsAndRefresh($"Formação alterada para {FormationDefinition.GetDisplayName(formation)}.");
    }

    [RelayCommand]
    private void SelectPosture(TacticalPosture posture)
    {
        if (SelectedPosture == posture)
        {
            return;
        }

        SelectedPosture = posture;
        SaveTacticsAndRefresh($"Postura alterada para {SquadFormationLayout.GetPostureLabel(posture)}.");
    }

    [RelayCommand]
    private void SelectStyle(TacticalStyle style)
    {
        if (SelectedStyle == style)
        {
            return;
        }

        SelectedStyle = style;
        SaveTacticsAndRefresh($"Estilo alterado para {SquadFormationLayout.GetStyleLabel(style)}.");
    }

    [RelayCommand]
    private void SelectIntensity(TacticalIntensity intensity)
    {
        if (SelectedIntensity == intensity)
        {
            return;
        }

        SelectedIntensity = intensity;
        SaveTacticsAndRefresh($"Intensidade alterada para {SquadFormationLayout.GetIntensityLabel(intensity)}.");
    }

    [RelayCommand]
    private void OpenPlayerCard(SquadPlayerItemViewModel? player)
    {
        if (player is null) return;
        // Uses the snapshot held by the list item, which comes from the current snapshot because
        // the list is rebuilt on every Refresh.
        SelectedPlayerCard = CreatePlayerCardViewModel(player.Snapshot);
    }

    [RelayCommand]
    private void InspectPitchSlot(PitchSlotViewModel? slot)
    {
        // Returns when the slot is null or empty; only occupied slots open a card.
        if (slot?.PlayerId is not { } id) return;
        var player = _snapshot.Players.FirstOrDefault(p => p.PlayerId == id);
        if (player is not null)
        {
            SelectedPlayerCard = CreatePlayerCardViewModel(player);
        }
    }

    [RelayCommand]
    private void InspectBenchSlot(BenchSlotViewModel? slot)
    {
        if (slot?.PlayerId is not { } id) return;
        var player = _snapshot.Players.FirstOrDefault(p => p.PlayerId == id);
        if (player is not null)
        {
            SelectedPlayerCard = CreatePlayerCardViewModel(player);
        }
    }

    [RelayCommand]
    private void ClosePlayerCard()
    {
        SelectedPlayerCard = null;
    }

    // ---------- Private methods ----------

    private void HandleEndpointClick(SwapEndpoint endpoint)
    {
        // First click stores the endpoint; clicking the same slot or player again cancels; two
        // endpoints both outside the lineup move the selection to the newer one, because there is
        // no slot to exchange; any other pair is swapped.
        if (_pendingSwap is null)
        {
            _pendingSwap = endpoint;
            HasPendingSwap = true;
            PendingSwapMessage = $"Selecionado: {endpoint.DisplayLabel} — clique em outro jogador ou vaga para trocar.";
            RebuildSquadList();
            RebuildPitchAndBench();
            return;
        }

        // Clicar duas vezes no mesmo slot/jogador cancela
        if ((_pendingSwap.Slot.HasValue && endpoint.Slot.HasValue && _pendingSwap.Slot == endpoint.Slot) ||
            (_pendingSwap.PlayerId.HasValue && endpoint.PlayerId.HasValue && _pendingSwap.PlayerId == endpoint.PlayerId))
        {
            CancelSwapSelection();
            return;
        }

        // Dois jogadores fora da escalação: a seleção passa para o novo jogador
        if (!_pendingSwap.Slot.HasValue && !endpoint.Slot.HasValue)
        {
            _pendingSwap = endpoint;
            HasPendingSwap = true;
            PendingSwapMessage = $"Selecionado: {endpoint.DisplayLabel} — clique em um titular ou reserva no campo para escalar.";
            RebuildSquadList();
            RebuildPitchAndBench();
            return;
        }

        // Caso contrário, realiza a troca
        var firstEndpoint = _pendingSwap;
        ClearPendingSwap();
        // The return value is unused here; failures are shown through the error feedback set
        // inside ExecuteSwap.
        ExecuteSwap(firstEndpoint.PlayerId, firstEndpoint.Slot, endpoint.PlayerId, endpoint.Slot);
    }

    /// <summary>
    /// Sends both endpoints to the service, refreshes on success and chooses what feedback to show;
    /// it returns false when the service reports failure or returns no snapshot.
    /// </summary>
    private bool ExecuteSwap(int? sourcePlayerId, int? sourceSlot, int? targetPlayerId, int? targetSlot)
    {
        // Troca entre dois jogadores disponíveis não exibe a mensagem de retorno do serviço.
        var bothEndpointsHasPlayer =
            HasAvailablePlayerAtEndpoint(sourcePlayerId, sourceSlot) &&
            HasAvailablePlayerAtEndpoint(targetPlayerId, targetSlot);

        var outcome = _sessionService.SwapLineupPlayers(
            _saveId,
            sourcePlayerId,
            sourceSlot,
            targetPlayerId,
            targetSlot);

        // On failure the current snapshot is kept and only the visuals are rebuilt, which drops
        // the selection highlight cleared earlier.
        if (!outcome.Succeeded || outcome.Snapshot is null)
        {
            SetFeedback(outcome.Message, isError: true);
            RebuildSquadList();
            RebuildPitchAndBench();
            return false;
        }

        Refresh(outcome.Snapshot);

        // A swap between two available players ends with the feedback cleared. Otherwise, e.g. a
        // move into an empty slot or with a suspended player, a non-empty service message is shown
        // as information.
        if (bothEndpointsHasPlayer || string.IsNullOrWhiteSpace(outcome.Message))
        {
            SetFeedback(string.Empty, isError: false);
        }
        else
        {
            SetFeedback(outcome.Message, isError: false);
        }

        _onDataMutated();
        return true;
    }

    /// <summary>
    /// A player id takes precedence; a slot is used only when the endpoint has no player, and an
    /// empty slot yields false.
    /// </summary>
    private bool HasAvailablePlayerAtEndpoint(int? playerId, int? slot)
    {
        return _snapshot.Players.Any(p =>
        {
            var ok = playerId.HasValue
                ? p.PlayerId == playerId.Value
                : (slot.HasValue && p.LineupSlot == slot.Value);
            // Counts a player only when both suspension and injury counters are exactly zero.
            return ok
                && p.SuspendedRounds == 0
                && p.InjuryRounds == 0;
        });
    }

    /// <summary>
    /// Saves the full tactics set from the current selections, including the three takers, where a
    /// null id stands for the automatic choice.
    /// </summary>
    private void SaveTacticsAndRefresh(string feedbackMessage)
    {
        var updated = _sessionService.UpdateTactics(
            _saveId,
            SelectedFormation,
            SelectedPosture,
            SelectedStyle,
            SelectedIntensity,
            SelectedPenaltyTaker?.PlayerId,
            SelectedFreeKickTaker?.PlayerId,
            SelectedCornerTaker?.PlayerId);

        // Refresh resyncs the selections from the returned snapshot under the guard, so the saved
        // taker values do not fire another save.
        Refresh(updated);
        SetFeedback(feedbackMessage, isError: false);
        _onDataMutated();
    }

    /// <summary>
    /// The card receives the current season, taker ids and difficulty, plus callbacks that route
    /// rename, sale listing, close and renewal back through this view model.
    /// </summary>
    private PlayerCardViewModel CreatePlayerCardViewModel(SquadPlayerSnapshot player)
    {
        return new PlayerCardViewModel(
            player,
            _snapshot.CurrentSeasonNumber,
            _snapshot.SeasonYearLabel,
            _snapshot.PenaltyTakerId,
            _snapshot.FreeKickTakerId,
            _snapshot.CornerTakerId,
            onRename: (id, name) => HandleRenamePlayer(id, name),
            onToggleListForSale: (id, listed) => HandleToggleListedForSale(id, listed),
            onClose: () => SelectedPlayerCard = null,
            difficulty: _snapshot.Context.Summary.Difficulty,
            onSubmitRenewal: (playerId, salary, seasons, attempt) => HandleSubmitContractRenewal(playerId, salary, seasons, attempt));
    }

    /// <summary>
    /// Returns the service outcome to the card in every case; only a successful renewal reloads the
    /// squad, shows the evaluation message and notifies the owner.
    /// </summary>
    private PersistenceMarket.CareerContractRenewalOutcome HandleSubmitContractRenewal(
        int playerId,
        long offeredSalary,
        int newSeasons,
        int attemptNumber)
    {
        var offer = new ContractRenewalOffer(_snapshot.ClubId, playerId, offeredSalary, newSeasons);
        var outcome = _sessionService.SubmitContractRenewal(_saveId, offer, attemptNumber);
        if (outcome.Succeeded)
        {
            // Reloads with LoadSquadAndTactics because the renewal outcome carries no snapshot of
            // its own.
            var refreshed = _sessionService.LoadSquadAndTactics(_saveId);
            Refresh(refreshed);
            SetFeedback(outcome.Evaluation.Message, isError: false);
            _onDataMutated();
        }

        return outcome;
    }

    private void HandleRenamePlayer(int playerId, string newName)
    {
        var updated = _sessionService.RenamePlayer(_saveId, playerId, newName);
        Refresh(updated);
        SetFeedback($"Jogador renomeado para {newName}.", isError: false);
        _onDataMutated();
    }

    private void HandleToggleListedForSale(int playerId, bool listForSale)
    {
        var updated = _sessionService.SetPlayerListedForSale(_saveId, playerId, listForSale);
        Refresh(updated); // Atualiza a coleção de elenco completa

        // The name comes from the refreshed snapshot; if the player is missing there, the message
        // falls back to "Jogador".
        var player = updated.Players.FirstOrDefault(p => p.PlayerId == playerId);
        var message = listForSale 
            ? $"{player?.Name ?? "Jogador"} listado para venda." 
            : $"{player?.Name ?? "Jogador"} removido da lista de venda.";

        SetFeedback(message, isError: false);
        _onDataMutated();
    }

    /// <summary>
    /// Resets the field and both bound properties together; callers rebuild the visuals themselves
    /// when a highlight needs to change.
    /// </summary>
    private void ClearPendingSwap()
    {
        _pendingSwap = null;
        HasPendingSwap = false;
        PendingSwapMessage = string.Empty;
    }

    private void SetFeedback(string? message, bool isError)
    {
        ActionFeedback = message;
        IsActionError = isError;
        // An empty or whitespace message hides the feedback area, which is how a clean swap clears
        // earlier text.
        HasActionFeedbackFlag = !string.IsNullOrWhiteSpace(message);
    }

    // ---------- Collections & Rebuild Logic ----------

    private void RebuildAllVisualCollections()
    {
        // Order matters only in that all five read the same _snapshot; none depends on another's
        // output.
        RebuildPositionChips();
        RebuildSquadList();
        RebuildPitchAndBench();
        RebuildTacticalChoices();
        RebuildSectorPreviewAndWarnings();
    }

    private void RebuildPositionChips()
    {
        PositionFilterChips.Clear();

        // Counts by primary position only; secondary positions do not add to a chip's count.
        var counts = _snapshot.Players
            .GroupBy(p => p.PrimaryPosition)
            .ToDictionary(g => g.Key, g => g.Count());

        PositionFilterChips.Add(new PositionFilterChipViewModel(
            SquadPositionFilter.Todos,
            "Todos",
            _snapshot.Players.Count,
            SelectedPositionFilter == SquadPositionFilter.Todos));

        foreach (var position in Enum.GetValues<FenlaNia.Core.Position>())
        {
            // Maps a position to its filter by adding one; RebuildSquadList subtracts one to go
            // back.
            var filter = (SquadPositionFilter)((int)position + 1);
            PositionFilterChips.Add(new PositionFilterChipViewModel(
                filter,
                position.ToString(),
                counts.GetValueOrDefault(position, 0),
                SelectedPositionFilter == filter));
        }
    }

    private void RebuildSquadList()
    {
        FilteredPlayers.Clear();

        // Filtering and sorting are deferred LINQ over the snapshot list; nothing is copied until
        // the loop below enumerates it.
        var players = _snapshot.Players.AsEnumerable();

        // Filtro por posição primária
        if (SelectedPositionFilter != SquadPositionFilter.Todos)
        {
            // Reverse of the chip mapping: filter value minus one gives the Position it stands
            // for.
            var targetPos = (FenlaNia.Core.Position)((int)SelectedPositionFilter - 1);
            players = players.Where(p => p.PrimaryPosition == targetPos);
        }

        // Opções de ordenação
        var option = SelectedSortOption?.Option ?? SquadSortOption.Escalacao;
        // Players without a lineup slot sort as int.MaxValue, so in the default order starters and
        // reserves come first by slot, e.g. slot 1 before slot 12, and unassigned players come
        // last by overall.
        players = option switch
        {
            SquadSortOption.OverallDesc => players.OrderByDescending(p => p.Overall).ThenBy(p => p.LineupSlot ?? int.MaxValue).ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase),
            SquadSortOption.Posicao => players.OrderBy(p => p.PrimaryPosition).ThenByDescending(p => p.Overall).ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase),
            SquadSortOption.EnergiaDesc => players.OrderByDescending(p => p.Energy).ThenByDescending(p => p.Overall),
            SquadSortOption.IdadeAsc => players.OrderBy(p => p.Age).ThenByDescending(p => p.Overall),
            SquadSortOption.NomeAsc => players.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase),
            _ => players.OrderBy(p => p.LineupSlot ?? int.MaxValue).ThenByDescending(p => p.Overall).ThenBy(p => p.PrimaryPosition).ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase),
        };

        foreach (var snapshot in players)
        {
            // A row is highlighted when it is the pending player, or when it occupies the pending
            // slot, so a slot-based selection marks the player in that slot.
            var isSelected = _pendingSwap is not null &&
                             ((_pendingSwap.PlayerId == snapshot.PlayerId) ||
                              (_pendingSwap.Slot.HasValue && snapshot.LineupSlot == _pendingSwap.Slot.Value));

            FilteredPlayers.Add(new SquadPlayerItemViewModel(
                snapshot,
                _snapshot.PenaltyTakerId,
                _snapshot.FreeKickTakerId,
                _snapshot.CornerTakerId,
                isSelected));
        }
    }

    /// <summary>
    /// Rebuilds the pitch from the formation's slot coordinates and the bench as a fixed row of
    /// seven slots numbered 12 to 18.
    /// </summary>
    private void RebuildPitchAndBench()
    {
        PitchSlots.Clear();
        BenchSlots.Clear();

        // Slots 1 to 18 are indexed; if two players share a slot, only the first in snapshot order
        // is shown.
        var slotLookup = _snapshot.Players
            .Where(p => p.LineupSlot is >= 1 and <= 18)
            .GroupBy(p => p.LineupSlot!.Value)
            .ToDictionary(g => g.Key, g => g.First());

        // Integra as coordenadas dinâmicas de posicionamento da formação tática atual do elenco
        foreach (var coord in SquadFormationLayout.GetSlotCoordinates(_snapshot.Formation))
        {
            // A missing entry leaves player null, which the slot view model receives as an empty
            // position.
            slotLookup.TryGetValue(coord.LineupSlot, out var player);
            var isSelected = _pendingSwap is not null &&
                             ((_pendingSwap.Slot == coord.LineupSlot) ||
                              (_pendingSwap.PlayerId.HasValue && player is not null && player.PlayerId == _pendingSwap.PlayerId.Value));

            PitchSlots.Add(new PitchSlotViewModel(
                coord,
                player,
                _snapshot.PrimaryColor,
                _snapshot.SecondaryColor,
                _snapshot.PenaltyTakerId,
                _snapshot.FreeKickTakerId,
                _snapshot.CornerTakerId,
                isSelected));
        }

        // Banco de reservas (slots 12-18)
        for (var i = 0; i < 7; i++)
        {
            // Loop index 0 to 6 maps to lineup slots 12 to 18 and bench order 1 to 7, e.g. i = 2
            // gives slot 14 and order 3.
            var lineupSlot = 12 + i;
            slotLookup.TryGetValue(lineupSlot, out var player);
            
            var isSelected = _pendingSwap is not null &&
                             ((_pendingSwap.Slot == lineupSlot) ||
                              (_pendingSwap.PlayerId.HasValue && player is not null && player.PlayerId == _pendingSwap.PlayerId.Value));

            BenchSlots.Add(new BenchSlotViewModel(
                lineupSlot,
                i + 1,
                player,
                isSelected));
        }
    }

    /// <summary>
    /// Each choice's active flag comes from the snapshot, not from the Selected* draft properties.
    /// </summary>
    private void RebuildTacticalChoices()
    {
        FormationChoices.Clear();
        foreach (var f in Enum.GetValues<Formation>())
        {
            FormationChoices.Add(new FormationChoiceViewModel(f, FormationDefinition.GetDisplayName(f), f == _snapshot.Formation));
        }

        PostureChoices.Clear();
        // Postures follow the layout helper's ordered list, while formations, styles and
        // intensities follow enum declaration order.
        foreach (var p in SquadFormationLayout.OrderedPostures)
        {
            PostureChoices.Add(new PostureChoiceViewModel(p, SquadFormationLayout.GetPostureLabel(p), p == _snapshot.Posture));
        }

        StyleChoices.Clear();
        foreach (var s in Enum.GetValues<TacticalStyle>())
        {
            StyleChoices.Add(new StyleChoiceViewModel(s, SquadFormationLayout.GetStyleLabel(s), s == _snapshot.Style));
        }

        IntensityChoices.Clear();
        foreach (var i in Enum.GetValues<TacticalIntensity>())
        {
            IntensityChoices.Add(new IntensityChoiceViewModel(i, SquadFormationLayout.GetIntensityLabel(i), i == _snapshot.Intensity));
        }
    }

    /// <summary>
    /// Builds three taker lists, each starting with an automatic option whose PlayerId is null,
    /// then applies them and selects the snapshot's current takers.
    /// </summary>
    private void RebuildTakerDropdowns()
    {
        // Capacity is the squad size plus one for the automatic entry.
        var penalty = new List<TakerOptionViewModel>(_snapshot.Players.Count + 1) { new TakerOptionViewModel(null, "Automático (melhor em campo)") };
        var freeKick = new List<TakerOptionViewModel>(_snapshot.Players.Count + 1) { new TakerOptionViewModel(null, "Automático (melhor em campo)") };
        var corner = new List<TakerOptionViewModel>(_snapshot.Players.Count + 1) { new TakerOptionViewModel(null, "Automático (melhor em campo)") };

        // Sort players by relevant stats for dropdown grouping/ordering
        var ordered = _snapshot.Players
            .OrderByDescending(p => p.LineupSlot is >= 1 and <= 11) // Titulares primeiro
            .ThenByDescending(p => p.Finishing)
            .ThenByDescending(p => p.Overall)
            .ToList();

        foreach (var p in ordered)
        {
            penalty.Add(new TakerOptionViewModel(p.PlayerId, $"{p.Name} • {p.PrimaryPosition} (FIN {p.Finishing} • OVR {p.Overall})"));
        }

        // Free-kick order ranks by the sum of technique and passing, e.g. 75 + 80 = 155 beats 90 +
        // 60 = 150.
        var orderedFK = _snapshot.Players
            .OrderByDescending(p => p.LineupSlot is >= 1 and <= 11)
            .ThenByDescending(p => p.Technique + p.Passing)
            .ThenByDescending(p => p.Overall)
            .ToList();

        foreach (var p in orderedFK)
        {
            freeKick.Add(new TakerOptionViewModel(p.PlayerId, $"{p.Name} • {p.PrimaryPosition} (TEC {p.Technique} / PAS {p.Passing})"));
        }

        // Uses the same sum as the free-kick list, so the order matches it; only the label wording
        // differs.
        var orderedCorner = _snapshot.Players
            .OrderByDescending(p => p.LineupSlot is >= 1 and <= 11)
            .ThenByDescending(p => p.Passing + p.Technique)
            .ThenByDescending(p => p.Overall)
            .ToList();

        foreach (var p in orderedCorner)
        {
            corner.Add(new TakerOptionViewModel(p.PlayerId, $"{p.Name} • {p.PrimaryPosition} (PAS {p.Passing} / TEC {p.Technique})"));
        }

        // Replacing items only when they differ keeps existing option objects, so the selection
        // lookups below find the instances already bound.
        SyncTakerOptions(PenaltyTakerOptions, penalty);
        SyncTakerOptions(FreeKickTakerOptions, freeKick);
        SyncTakerOptions(CornerTakerOptions, corner);

        // An unknown or missing taker id selects the automatic entry at index 0.
        SelectedPenaltyTaker = FindTakerOption(PenaltyTakerOptions, _snapshot.PenaltyTakerId);
        SelectedFreeKickTaker = FindTakerOption(FreeKickTakerOptions, _snapshot.FreeKickTakerId);
        SelectedCornerTaker = FindTakerOption(CornerTakerOptions, _snapshot.CornerTakerId);
    }

    /// <summary>
    /// Leaves the target collection untouched when it has the same count and each position matches
    /// on PlayerId and Label with an ordinal comparison; any difference replaces the whole
    /// contents.
    /// </summary>
    private static void SyncTakerOptions(ObservableCollection<TakerOptionViewModel> target, List<TakerOptionViewModel> desired)
    {
        // Só recria os itens quando a lista desejada difere da atual.
        if (target.Count == desired.Count)
        {
            var identical = true;
            for (var i = 0; i < desired.Count; i++)
            {
                if (target[i].PlayerId != desired[i].PlayerId || !string.Equals(target[i].Label, desired[i].Label, StringComparison.Ordinal))
                {
                    identical = false;
                    break;
                }
            }

            if (identical)
            {
                return;
            }
        }

        // A full Clear and re-add is done instead of per-item edits, so any difference in order is
        // handled the same way as a changed label.
        target.Clear();
        foreach (var o in desired)
        {
            target.Add(o);
        }
    }

    /// <summary>
    /// Compares nullable ids, so a null id matches the automatic entry; index 0 is the fallback,
    /// which requires a non-empty list.
    /// </summary>
    private static TakerOptionViewModel FindTakerOption(ObservableCollection<TakerOptionViewModel> options, int? playerId)
    {
        return options.FirstOrDefault(o => o.PlayerId == playerId) ?? options[0];
    }

    /// <summary>
    /// Turns the starters into engine player states, computes sector strengths, and shows each
    /// sector's rating under the current tactics next to its difference from the same formation
    /// with neutral tactics; it also builds the lineup warnings and the readiness badge.
    /// </summary>
    private void RebuildSectorPreviewAndWarnings()
    {
        SectorPreviews.Clear();
        TacticalWarnings.Clear();

        // Slot positions for the formation are read by index, where index i is lineup slot i + 1.
        var slots = FormationDefinition.GetSlots(_snapshot.Formation);
        var slotLookup = _snapshot.Players
            .Where(p => p.LineupSlot is >= 1 and <= 11)
            .GroupBy(p => p.LineupSlot!.Value)
            .ToDictionary(g => g.Key, g => g.First());

        // Rounds half away from zero and bounds to 0 to 99, e.g. 72.5 gives 73, 104.2 gives 99 and
        // -3 gives 0.
        static int RoundRating(double val) => Math.Clamp((int)Math.Round(val, MidpointRounding.AwayFromZero), 0, 99);

        // Only occupied starting slots add a state, so states.Count is the number of filled slots
        // among 1 to 11.
        var states = new List<PitchPlayerState>(11);
        var missingSuspendedOrInjured = 0;
        var goleiroPresente = false;

        for (var i = 0; i < 11; i++)
        {
            // Empty starting slots are skipped and later reported through the states.Count < 11
            // warning.
            if (!slotLookup.TryGetValue(i + 1, out var player))
            {
                continue;
            }

            // Unavailable starters are still included in the strength calculation; they are only
            // counted for the warning.
            if (player.SuspendedRounds > 0 || player.InjuryRounds > 0)
            {
                missingSuspendedOrInjured++;
            }

            var assignedPosition = slots[i];
            // The goalkeeper check looks only at slot 1 and the primary position; a GOL elsewhere,
            // or a secondary GOL, does not count.
            if (i == 0 && player.PrimaryPosition == FenlaNia.Core.Position.GOL)
            {
                goleiroPresente = true;
            }

            // Only the first parseable secondary position is passed on; the casts between the two
            // position enums map by underlying numeric value.
            var secondary = (PlayerPosition?)ParseFirstSecondaryPosition(player.SecondaryPositions);
            // The player is assigned to the formation's position for this slot, not to their own
            // primary position. Out-of-range values are pinned to the bounds, e.g. height 250
            // becomes 230 and energy -5 becomes 0.
            var snap = new PlayerSnapshot(
                player.PlayerId,
                player.Name,
                (PlayerPosition)player.PrimaryPosition,
                secondary,
                assignedPosition,
                Math.Clamp(player.HeightCm, 140, 230),
                new PlayerAttributes(
                    Math.Clamp(player.Velocity, 0, 100),
                    Math.Clamp(player.Finishing, 0, 100),
                    Math.Clamp(player.Passing, 0, 100),
                    Math.Clamp(player.Technique, 0, 100),
                    Math.Clamp(player.Defense, 0, 100),
                    Math.Clamp(player.Strength, 0, 100),
                    Math.Clamp(player.Stamina, 0, 100),
                    Math.Clamp(player.Goalkeeping, 0, 100)),
                Math.Clamp(player.Energy, 0.0, 100.0),
                Math.Clamp(player.Morale, 0.0, 100.0),
                player.PreferredFoot);

            states.Add(PitchPlayerState.FromSnapshot(snap));
        }

        // The same strengths feed both tactical applications below, so the difference reflects
        // tactics only and not the players.
        var sectorStrengths = SectorStrengthCalculator.Calculate(states, _snapshot.Formation);
        var defaultBaseline = new TacticsSnapshot(Formation.F424, TacticalPosture.Defensiva, TacticalStyle.Equilibrado, TacticalIntensity.Normal);
        var currentTactics = new TacticsSnapshot(_snapshot.Formation, _snapshot.Posture, _snapshot.Style, _snapshot.Intensity);
        // Effective sectors for the snapshot's actual formation, posture, style and intensity.
        var defaultEffectiveSectors = TacticalModifierCalculator.Apply(
            sectorStrengths,
            currentTactics,
            defaultBaseline,
            false,
            false,
            true,
            null,
            false);

        // Same formation with neutral posture, style and intensity, used as the comparison point.
        var baselineEffectiveSectors = TacticalModifierCalculator.Apply(
            sectorStrengths,
            new TacticsSnapshot(_snapshot.Formation, TacticalPosture.Defensiva, TacticalStyle.Equilibrado, TacticalIntensity.Normal),
            defaultBaseline,
            false,
            false,
            true,
            null,
            false);

        var gk = RoundRating(defaultEffectiveSectors.Goalkeeper);
        var def = RoundRating(defaultEffectiveSectors.Defense);
        var mid = RoundRating(defaultEffectiveSectors.Midfield);
        var atk = RoundRating(defaultEffectiveSectors.Attack);

        // Each preview shows the current rating and its difference, e.g. defense 68 against a
        // neutral 65 shows +3.
        SectorPreviews.Add(new SectorPreviewItemViewModel("GOL", gk, gk - RoundRating(baselineEffectiveSectors.Goalkeeper), "#F59E0B"));
        SectorPreviews.Add(new SectorPreviewItemViewModel("DEF", def, def - RoundRating(baselineEffectiveSectors.Defense), "#3B82F6"));
        SectorPreviews.Add(new SectorPreviewItemViewModel("MEI", mid, mid - RoundRating(baselineEffectiveSectors.Midfield), "#10B981"));
        SectorPreviews.Add(new SectorPreviewItemViewModel("ATA", atk, atk - RoundRating(baselineEffectiveSectors.Attack), "#EF4444"));

        // e.g. nine filled starting slots give "Há 2 vaga(s) vazia(s)".
        if (states.Count < 11)
        {
            TacticalWarnings.Add(new TacticalWarningItemViewModel($"Há {11 - states.Count} vaga(s) vazia(s) nos titulares. Use Melhor 11 Automático ou escale jogadores.", isCritical: true));
        }

        if (missingSuspendedOrInjured > 0)
        {
            TacticalWarnings.Add(new TacticalWarningItemViewModel($"{missingSuspendedOrInjured} titular(es) suspenso(s) ou lesionado(s). Troque antes do jogo ou use Melhor 11 Automático.", isCritical: true));
        }

        // Skipped when no starter is present, since the empty-slot warning already covers that
        // case.
        if (!goleiroPresente && states.Count > 0)
        {
            TacticalWarnings.Add(new TacticalWarningItemViewModel("Sem goleiro de ofício no gol.", isCritical: true));
        }

        // Missing defensive or attacking midfielders only produce non-critical warnings and do not
        // affect readiness.
        if (!sectorStrengths.HasActiveVolante)
        {
            TacticalWarnings.Add(new TacticalWarningItemViewModel("Escalação sem Volante (VOL) entre os titulares.", isCritical: false));
        }

        if (!sectorStrengths.HasActiveMeia)
        {
            TacticalWarnings.Add(new TacticalWarningItemViewModel("Escalação sem Meia (MEI) entre os titulares.", isCritical: false));
        }

        HasTacticalWarnings = TacticalWarnings.Count > 0;
        // Readiness ignores the non-critical warnings. With no starters at all it is still flagged
        // because states.Count is below 11.
        HasReadinessIssue = states.Count < 11 || missingSuspendedOrInjured > 0 || !goleiroPresente;
        ReadinessBadgeText = HasReadinessIssue ? "Ajuste necessário na escalação" : "11 titulares prontos";
    }

    /// <summary>
    /// Accepts "slot:N" with N from 1 to 18, or "player:N" with any integer; exactly one out value
    /// is set on success, and both stay null on failure.
    /// </summary>
    private static bool TryParseEndpointKey(string? key, out int? playerId, out int? slot)
    {
        playerId = null;
        slot = null;
        if (string.IsNullOrWhiteSpace(key)) return false;

        // Parsing uses the invariant culture and rejects out-of-range slots, e.g. "slot:25" fails
        // here and then fails the player prefix too.
        if (key.StartsWith("slot:", StringComparison.Ordinal) &&
            int.TryParse(key[5..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var s) &&
            s is >= 1 and <= 18)
        {
            slot = s;
            return true;
        }

        // Player ids are not checked against the squad here; the service decides whether the swap
        // is valid.
        if (key.StartsWith("player:", StringComparison.Ordinal) &&
            int.TryParse(key[7..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
        {
            playerId = id;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first comma-separated token that parses as a Position, ignoring case and empty
    /// entries, e.g. " , zz, gol" gives GOL; null or blank input gives null.
    /// </summary>
    private static FenlaNia.Core.Position? ParseFirstSecondaryPosition(string? secondaryPositions)
    {
        if (string.IsNullOrWhiteSpace(secondaryPositions)) return null;
        // Enum.TryParse also accepts numeric tokens, so a number matching a defined value parses
        // as well.
        foreach (var token in secondaryPositions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Enum.TryParse<FenlaNia.Core.Position>(token, ignoreCase: true, out var p))
            {
                return p;
            }
        }

        return null;
    }

    /// <summary>
    /// True when any comma-separated token parses, ignoring case, as the given PlayerPosition;
    /// blank input gives false.
    /// </summary>
    internal static bool HasSecondaryPosition(string? secondaryPositions, PlayerPosition target)
    {
        if (string.IsNullOrWhiteSpace(secondaryPositions)) return false;
        foreach (var token in secondaryPositions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Enum.TryParse<PlayerPosition>(token, ignoreCase: true, out var p) && p == target)
            {
                return true;
            }
        }

        return false;
    }

    // ---------- Partial Property Changes ----------

    partial void OnSelectedSortOptionChanged(SortOptionItemViewModel? value)
    {
        // Guards against a call before the first snapshot exists and ignores a cleared selection.
        if (_snapshot is not null && value is not null)
        {
            RebuildSquadList();
        }
    }

    partial void OnSelectedTrainingFocusOptionChanged(TrainingFocusOptionViewModel? value)
    {
        // Skips changes made by Refresh itself and changes that happen before the first snapshot
        // exists.
        if (_isSyncingTactics || _snapshot is null || value is null)
        {
            return;
        }

        // Selecting the focus already stored in the snapshot saves nothing.
        if (_snapshot.TrainingFocus == value.Focus)
        {
            return;
        }

        // The hint is set right away; Refresh then resets it from the returned snapshot's focus.
        ActiveTrainingHint = value.ShortEffect + " — " + value.AttributeSummary;

        var updated = _sessionService.SaveTrainingFocus(_saveId, value.Focus);
        Refresh(updated);
        SetFeedback($"Treino semanal alterado para {value.Label}.", isError: false);
        _onDataMutated();
    }

    partial void OnSelectedPenaltyTakerChanged(TakerOptionViewModel? value)
    {
        // A null selection is never saved; the automatic choice is the option whose PlayerId is
        // null, not a null option.
        if (!_isSyncingTactics && value is not null)
        {
            // The service receives all three current taker selections, not just the one that
            // changed.
            SaveTacticsAndRefresh("Cobrador de pênalti atualizado.");
        }
    }

    partial void OnSelectedFreeKickTakerChanged(TakerOptionViewModel? value)
    {
        if (!_isSyncingTactics && value is not null)
        {
            SaveTacticsAndRefresh("Cobrador de falta atualizado.");
        }
    }

    partial void OnSelectedCornerTakerChanged(TakerOptionViewModel? value)
    {
        if (!_isSyncingTactics && value is not null)
        {
            SaveTacticsAndRefresh("Cobrador de escanteio atualizado.");
        }
    }
}
