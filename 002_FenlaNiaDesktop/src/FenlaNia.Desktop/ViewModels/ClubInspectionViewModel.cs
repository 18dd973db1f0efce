/*
 * Turns one club snapshot into the display state of the club inspection modal: header texts,
 * tactic labels, pitch slots, position filter chips and a sorted squad list. The constructor
 * checks its arguments and calls Refresh, which copies the snapshot fields, recomputes the set of
 * last-match starters and then rebuilds the pitch slots, chips and filtered list. The position
 * filter command rebuilds only the chips and the list. Player details come from the session
 * service by save id and player id, and an optional offer callback receives the chosen player's
 * id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Calculations;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel for the club inspection modal.
/// Shows club identity, tactics, stadium info, and a filterable squad list.
/// </summary>
public sealed partial class ClubInspectionViewModel : ObservableObject
{
    /// <summary>
    /// Supplies the pack directory and loads player details for the detail modal.
    /// </summary>
    private readonly CareerSessionService _sessionService;
    private readonly string _saveId;
    private readonly Action _onBack;
    private readonly Action<int>? _onMakeOffer;
    /// <summary>
    /// Replaced on every Refresh; all rebuild helpers read this field, not a parameter, so it must
    /// be assigned before they run.
    /// </summary>
    private ClubInspectionSnapshot _snapshot;

    // ---- Line-up cache (starters listed first in filtered list) ----
    private HashSet<int> _lastMatchStarterIds = new();

    // ---- Observable properties ----

    [ObservableProperty] private string _clubName = string.Empty;
    [ObservableProperty] private string _clubShortName = string.Empty;
    [ObservableProperty] private string _abbreviation = string.Empty;
    [ObservableProperty] private string _primaryColor = "#10B981";
    [ObservableProperty] private string _secondaryColor = "#FFFFFF";
    [ObservableProperty] private string? _crestFile;
    [ObservableProperty] private bool _isPlayerClub;
    [ObservableProperty] private string _competitionName = string.Empty;
    [ObservableProperty] private string _standingBadgeText = string.Empty;
    [ObservableProperty] private string _reputationBadgeText = string.Empty;
    [ObservableProperty] private string _stadiumSummaryText = string.Empty;
    [ObservableProperty] private string _squadCountBadge = string.Empty;
    [ObservableProperty] private string _formationLabel = "4-4-2";
    [ObservableProperty] private string _tacticalContextLabel = string.Empty;
    [ObservableProperty] private string _styleLabel = string.Empty;
    [ObservableProperty] private string _postureLabel = string.Empty;
    [ObservableProperty] private bool _showPosture;
    [ObservableProperty] private string _filteredSquadSubtitle = string.Empty;
    /// <summary>
    /// Refresh never resets this, so a new snapshot is shown under the filter that was already
    /// chosen.
    /// </summary>
    [ObservableProperty] private SquadPositionFilter _activePositionFilter = SquadPositionFilter.Todos;

    // Player detail modal
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedPlayerDetail))]
    private PlayerDetailModalViewModel? _selectedPlayerDetail;

    /// <summary>Initializes the ViewModel with a session, save, pre-loaded snapshot, and back callback.</summary>
    public ClubInspectionViewModel(
        CareerSessionService sessionService,
        string saveId,
        ClubInspectionSnapshot initialSnapshot,
        Action onBack,
        Action<int>? onMakeOffer = null)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        // A blank or whitespace save id is rejected because every player detail lookup needs it.
        if (string.IsNullOrWhiteSpace(saveId)) throw new ArgumentException("Identificador de carreira é obrigatório.", nameof(saveId));
        _saveId = saveId;
        _snapshot = initialSnapshot ?? throw new ArgumentNullException(nameof(initialSnapshot));
        _onBack = onBack ?? throw new ArgumentNullException(nameof(onBack));
        // May stay null, in which case detail modals get no offer action.
        _onMakeOffer = onMakeOffer;

        // The collections are created once and then cleared and refilled, so bound views keep the
        // same instances.
        PositionFilterChips = new ObservableCollection<PositionFilterChipViewModel>();
        FilteredPlayers = new ObservableCollection<ClubInspectionPlayerItemViewModel>();
        PitchSlots = new ObservableCollection<ClubInspectionPitchSlotViewModel>();

        // Refresh checks and stores the same snapshot again, then fills every observable property
        // and collection.
        Refresh(initialSnapshot);
    }

    /// <summary>Gets the club ID.</summary>
    public int ClubId => _snapshot.ClubId;

    /// <summary>Gets the active content-pack directory.</summary>
    public string PackDirectory => _sessionService.PackDirectory;

    /// <summary>Gets the title for the tactics section.</summary>
    public string TacticsTitle =>
        _snapshot.HasPlayedLastMatch ? "Tática do último jogo" : "Escalação atual";

    /// <summary>Indicates whether a player detail modal is currently open.</summary>
    public bool HasSelectedPlayerDetail => SelectedPlayerDetail is not null;

    /// <summary>Available position filter chips.</summary>
    public ObservableCollection<PositionFilterChipViewModel> PositionFilterChips { get; }

    /// <summary>Players matching the currently selected position filter.</summary>
    public ObservableCollection<ClubInspectionPlayerItemViewModel> FilteredPlayers { get; }

    /// <summary>Pitch slots for the pitch visualization.</summary>
    public ObservableCollection<ClubInspectionPitchSlotViewModel> PitchSlots { get; }

    /// <summary>Replaces inspected club data with a fresh snapshot.</summary>
    public void Refresh(ClubInspectionSnapshot snapshot)
    {
        _snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));

        ClubName = snapshot.Name;
        ClubShortName = snapshot.ShortName;
        Abbreviation = snapshot.Abbreviation;
        PrimaryColor = snapshot.PrimaryColor;
        SecondaryColor = snapshot.SecondaryColor;
        CrestFile = snapshot.CrestFile;
        IsPlayerClub = snapshot.IsPlayerClub;

        CompetitionName = snapshot.CompetitionName;
        // For example, position 3, 45 points and 20 games played give "3º lugar • 45 pts (20J)".
        StandingBadgeText = $"{snapshot.LeaguePosition}º lugar • {snapshot.LeaguePoints} pts ({snapshot.LeaguePlayed}J)";
        ReputationBadgeText = $"Reputação {snapshot.Reputation}/100";

        // N0 adds digit grouping with the current culture's separator, so 45000 becomes "45,000"
        // or "45.000".
        StadiumSummaryText = $"{snapshot.StadiumName} ({snapshot.StadiumCapacity:N0} lugares)";
        SquadCountBadge = $"{snapshot.Players.Count} atletas";

        FormationLabel = FormationDefinition.GetDisplayName(snapshot.LastMatchFormation);
        TacticalContextLabel = snapshot.TacticalContextLabel;

        StyleLabel = "Estilo: " + SquadFormationLayout.GetStyleLabel(snapshot.LastMatchStyle);
        PostureLabel = "Postura: " + SquadFormationLayout.GetPostureLabel(snapshot.LastMatchPosture);
        // Posture is shown only for the player's own club or on Easy difficulty, but its label is
        // still computed in every case.
        ShowPosture = snapshot.IsPlayerClub || snapshot.Difficulty == DifficultyLevel.Easy;

        // Empty slots are skipped, and a player id that appears twice collapses into one entry.
        _lastMatchStarterIds = snapshot.LastMatchPitchSlots
            .Where(s => s.Player is not null)
            .Select(s => s.Player!.PlayerId)
            .ToHashSet();

        // The list rebuild depends on _lastMatchStarterIds, so the set has to be rebuilt before
        // this call.
        RebuildPitchSlots();
        RebuildPositionFilterChips();
        RebuildFilteredPlayers();
    }

    // ---- Commands ----

    [RelayCommand]
    private void Back() => _onBack();

    [RelayCommand]
    private void SelectPositionFilter(SquadPositionFilter filter)
    {
        // Picking the filter that is already active does nothing and skips both rebuilds.
        if (ActivePositionFilter == filter) return;
        ActivePositionFilter = filter;
        RebuildPositionFilterChips();
        RebuildFilteredPlayers();
    }

    [RelayCommand]
    private void OpenPlayerDetail(ClubInspectionPlayerItemViewModel item)
    {
        // A null command parameter from a binding is ignored.
        if (item is null) return;
        OpenPlayerDetailById(item.PlayerId);
    }

    [RelayCommand]
    private void OpenPitchPlayerDetail(ClubInspectionPitchSlotViewModel slot)
    {
        // Continues only when the slot is non-null and its PlayerId has a value, so clicks on
        // empty slots are ignored.
        if (slot?.PlayerId is not { } pid) return;
        OpenPlayerDetailById(pid);
    }

    [RelayCommand]
    private void ClosePlayerDetail()
    {
        SelectedPlayerDetail = null;
    }

    private void OpenPlayerDetailById(int playerId)
    {
        PlayerDetailSnapshot? detail =
            _sessionService.LoadPlayerDetail(_saveId, playerId);

        // When no detail is found, nothing opens and any open detail stays as it is.
        if (detail is null) return;

        // The close callback clears the property, which also updates HasSelectedPlayerDetail. The
        // offer action binds this playerId and is null when no offer callback was given. Offers
        // are disabled for the player's own club or a retired player.
        SelectedPlayerDetail = new PlayerDetailModalViewModel(
            detail,
            _sessionService.PackDirectory,
            onClose: () => { SelectedPlayerDetail = null; },
            onMakeOffer: _onMakeOffer is null ? null : () => _onMakeOffer(playerId),
            canMakeOffer: !detail.IsPlayerClub && !detail.IsRetired);
    }

    // ---- Rebuild helpers ----

    private void RebuildPitchSlots()
    {
        PitchSlots.Clear();
        // The formation's layout decides how many slots appear, not the snapshot's slot count.
        IReadOnlyList<PitchSlotCoordinate> slots =
            SquadFormationLayout.GetSlotCoordinates(_snapshot.LastMatchFormation);

        for (int i = 0; i < slots.Count; i++)
        {
            // Snapshot slots beyond the layout are dropped, and missing ones become empty slots.
            // For example, 11 coordinates and 9 snapshot slots give 2 trailing slots with a null
            // player.
            ClubInspectionPitchSlotSnapshot? pitchSlot =
                i < _snapshot.LastMatchPitchSlots.Count
                    ? _snapshot.LastMatchPitchSlots[i]
                    : null;

            PitchSlots.Add(new ClubInspectionPitchSlotViewModel(
                slots[i],
                pitchSlot?.Player,
                _snapshot.PrimaryColor,
                _snapshot.SecondaryColor));
        }
    }

    private void RebuildPositionFilterChips()
    {
        PositionFilterChips.Clear();
        var all = _snapshot.Players;

        AddChip(SquadPositionFilter.Todos, "Todos", all.Count);
        AddChip(SquadPositionFilter.GOL, "GOL", all.Count(p => p.PrimaryPosition == Position.GOL));
        AddChip(SquadPositionFilter.ZAG, "ZAG", all.Count(p => p.PrimaryPosition == Position.ZAG));
        AddChip(SquadPositionFilter.LD, "LD", all.Count(p => p.PrimaryPosition == Position.LD));
        AddChip(SquadPositionFilter.LE, "LE", all.Count(p => p.PrimaryPosition == Position.LE));
        AddChip(SquadPositionFilter.VOL, "VOL", all.Count(p => p.PrimaryPosition == Position.VOL));
        AddChip(SquadPositionFilter.MEI, "MEI", all.Count(p => p.PrimaryPosition == Position.MEI));
        AddChip(SquadPositionFilter.PON, "PON", all.Count(p => p.PrimaryPosition == Position.PON));
        AddChip(SquadPositionFilter.CA, "CA", all.Count(p => p.PrimaryPosition == Position.CA));

        void AddChip(SquadPositionFilter filter, string label, int count)
        {
            // The chip that matches ActivePositionFilter is created as selected, which is why a
            // filter change must rebuild the chips.
            PositionFilterChips.Add(new PositionFilterChipViewModel(
                filter, label, count, ActivePositionFilter == filter));
        }
    }

    private void RebuildFilteredPlayers()
    {
        FilteredPlayers.Clear();

        // The first sort key puts starters at 0. Other players sort by LineupSlot, or by
        // int.MaxValue when it is null. For example, a starter gets 0, a bench player in slot 14
        // gets 14, and an unslotted player goes last. Ties are broken by Overall from highest,
        // then by position, then by name in current-culture order ignoring case.
        var filtered = _snapshot.Players
            .Where(p => MatchesPositionFilter(p.PrimaryPosition, ActivePositionFilter))
            .OrderBy(p => _lastMatchStarterIds.Contains(p.PlayerId) ? 0 : p.LineupSlot ?? int.MaxValue)
            .ThenByDescending(p => p.Overall)
            .ThenBy(p => p.PrimaryPosition)
            .ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase);

        foreach (var player in filtered)
        {
            // The starter flag comes from the same set as the sort, so flagged players appear at
            // the top.
            FilteredPlayers.Add(new ClubInspectionPlayerItemViewModel(
                player, isLastMatchStarter: _lastMatchStarterIds.Contains(player.PlayerId)));
        }

        FilteredSquadSubtitle = ActivePositionFilter == SquadPositionFilter.Todos
            ? $"Mostrando {FilteredPlayers.Count} de {_snapshot.Players.Count} atletas"
            : $"Posição {ActivePositionFilter}: {FilteredPlayers.Count} atleta(s)";
    }

    /// <summary>
    /// Each specific filter matches exactly one Position value. Any filter value not listed falls
    /// through to true and shows the whole squad.
    /// </summary>
    private static bool MatchesPositionFilter(Position pos, SquadPositionFilter filter) =>
        filter switch
        {
            SquadPositionFilter.Todos => true,
            SquadPositionFilter.GOL => pos == Position.GOL,
            SquadPositionFilter.ZAG => pos == Position.ZAG,
            SquadPositionFilter.LD => pos == Position.LD,
            SquadPositionFilter.LE => pos == Position.LE,
            SquadPositionFilter.VOL => pos == Position.VOL,
            SquadPositionFilter.MEI => pos == Position.MEI,
            SquadPositionFilter.PON => pos == Position.PON,
            SquadPositionFilter.CA => pos == Position.CA,
            _ => true,
        };
}
