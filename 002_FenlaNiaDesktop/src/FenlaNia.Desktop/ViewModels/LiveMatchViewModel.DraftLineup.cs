/*
 * Runs the draft lineup inside the tactics modal and closes out the match once it ends. Drag keys
 * from the pitch and bench are parsed into slot indices and player ids, which then queue
 * substitutions or swap slots in _draftPitchEntries. A formation change remaps those entries onto
 * the new slot definitions, and RebuildTacticsModalCollections turns _draftPitchEntries,
 * _pendingDraftSubs and the selection fields into bindable collections, then raises change
 * notifications for the derived properties. Player lookups read _playerSnapshotsById, which
 * RegisterSnapshots fills. ConsolidateMatchResult stops the match, discards the draft, persists
 * the result and fills the post-match view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Simulation;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class LiveMatchViewModel : ObservableObject, IDisposable
{

    /// <summary>
    /// Handles a bench player dropped on a pitch slot. It returns false with no message when the
    /// modal is closed or a key is malformed. It sets TacticsModalError when the player is absent
    /// from DraftBenchPlayers or CanSelect is false. Otherwise it clears the error and leaves the
    /// queueing to TryQueueDraftSubstitution.
    /// </summary>
    public bool TryQueueDraftSubstitutionByDragKey(string benchKey, string slotKey)
    {
        // The modal check comes first, so drag events that arrive after the modal closes are
        // ignored. The slot parse also bounds-checks the index against the draft entries.
        if (!IsTacticsModalOpen ||
            !TryParseDraftBenchDragKey(benchKey, out var benchPlayerId) ||
            !TryParseDraftSlotDragKey(slotKey, out var slotIndex))
        {
            return false;
        }

        // Looks the player up in the displayed collection, so it reflects the last
        // RebuildTacticsModalCollections call. That collection also holds players added as already
        // substituted out, and the CanSelect check below decides whether such an entry can be
        // used.
        var benchPlayer = DraftBenchPlayers.FirstOrDefault(b => b.PlayerId == benchPlayerId);
        if (benchPlayer is null)
        {
            TacticsModalError = "Este atleta já foi substituído ou não está disponível no banco.";
            return false;
        }

        if (!benchPlayer.CanSelect)
        {
            TacticsModalError = DescribeBlockedBenchPlayer(benchPlayer);
            return false;
        }

        TacticsModalError = null;
        return TryQueueDraftSubstitution(slotIndex, benchPlayerId);
    }

    /// <summary>
    /// Expects keys shaped as "bench-player:&lt;id&gt;", so "bench-player:17" yields 17. Invariant
    /// culture keeps parsing the same on every locale. The out value is meaningful only when the
    /// method returns true.
    /// </summary>
    private static bool TryParseDraftBenchDragKey(string? key, out int playerId)
    {
        playerId = -1;
        return !string.IsNullOrWhiteSpace(key)
            && key.StartsWith("bench-player:", StringComparison.Ordinal)
            && int.TryParse(
                key.AsSpan("bench-player:".Length),
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture,
                out playerId);
    }

    /// <summary>
    /// Swaps two pitch slots chosen by drag keys. Dropping a slot onto itself returns false, so no
    /// hint is set and nothing is rebuilt.
    /// </summary>
    public bool SwapDraftPitchSlotsByDragKey(string sourceKey, string targetKey)
    {
        if (!IsTacticsModalOpen ||
            !TryParseDraftSlotDragKey(sourceKey, out var firstIndex) ||
            !TryParseDraftSlotDragKey(targetKey, out var secondIndex))
        {
            return false;
        }

        if (firstIndex == secondIndex)
        {
            return false;
        }

        ApplyDraftPitchSlotSwap(firstIndex, secondIndex);
        return true;
    }

    /// <summary>
    /// Instance method because it bounds-checks against _draftPitchEntries.Count. Casting to uint
    /// turns -1 into 4294967295, so one comparison rejects both negative and too-large indices;
    /// with 11 entries, "draft-slot:11" fails and "draft-slot:10" passes.
    /// </summary>
    private bool TryParseDraftSlotDragKey(string? key, out int slotIndex)
    {
        slotIndex = -1;
        if (string.IsNullOrWhiteSpace(key) || !key.StartsWith("draft-slot:", StringComparison.Ordinal))
        {
            return false;
        }

        return int.TryParse(
                   key.AsSpan("draft-slot:".Length),
                   System.Globalization.NumberStyles.Integer,
                   System.Globalization.CultureInfo.InvariantCulture,
                   out slotIndex)
               && (uint)slotIndex < (uint)_draftPitchEntries.Count;
    }

    /// <summary>
    /// Clears both click selections after the swap, so a half-finished selection cannot point at a
    /// slot whose player just moved. Then it rebuilds the bound collections.
    /// </summary>
    private void ApplyDraftPitchSlotSwap(int firstIndex, int secondIndex)
    {
        SwapDraftPitchSlots(firstIndex, secondIndex);
        _selectedDraftPitchSlotIndex = null;
        _selectedDraftBenchPlayerId = null;
        TacticsModalError = null;
        TacticsModalSelectionHint = "Posições trocadas no campo. Confirme para aplicar.";
        RebuildTacticsModalCollections();
    }

    /// <summary>
    /// Trades SlotPosition and SlotFlank between the two entries before trading their list places,
    /// so each index keeps its formation role while the players move. Example: index 0 holds A at
    /// GOL and index 5 holds B at Centro flank; afterwards index 0 holds B with GOL and index 5
    /// holds A with A's former slot 5 role.
    /// </summary>
    private void SwapDraftPitchSlots(int firstIndex, int secondIndex)
    {
        var firstEntry = _draftPitchEntries[firstIndex];
        var secondEntry = _draftPitchEntries[secondIndex];

        (firstEntry.SlotPosition, secondEntry.SlotPosition) = (secondEntry.SlotPosition, firstEntry.SlotPosition);
        (firstEntry.SlotFlank, secondEntry.SlotFlank) = (secondEntry.SlotFlank, firstEntry.SlotFlank);
        (_draftPitchEntries[firstIndex], _draftPitchEntries[secondIndex]) = (secondEntry, firstEntry);
    }

    /// <summary>
    /// Rewrites the draft entries in place for a new formation. Goalkeepers are placed first on the
    /// remaining GOL slots, and every other entry then takes the best-scoring unfilled slot. Each
    /// slot index is handed out at most once because it is removed from unfilledSlotIndices when
    /// taken.
    /// </summary>
    private void RemapDraftEntriesToFormation(Formation newFormation)
    {
        var slots = FormationDefinition.GetSlotDefinitions(newFormation);
        
        // Track which slots are still unfilled
        var unfilledSlotIndices = new List<int>(slots.Length);
        for (var i = 0; i < slots.Length; i++)
        {
            unfilledSlotIndices.Add(i);
        }

        var newEntries = new DraftPitchEntry[slots.Length];
        var remainingEntries = new List<DraftPitchEntry>(_draftPitchEntries.Count);

        // 1. Exact matches (GK to GK)
        foreach (var entry in _draftPitchEntries)
        {
            // Only entries currently at GOL get an exact match, which is the first unfilled GOL
            // slot. A second GOL entry in a formation with one GOL slot finds none and falls
            // through to the greedy pass with the outfield entries.
            var exactMatchIndex = entry.SlotPosition == PlayerPosition.GOL
                ? unfilledSlotIndices.FindIndex(idx => slots[idx].Position == PlayerPosition.GOL)
                : -1;

            if (exactMatchIndex >= 0)
            {
                var slotIndex = unfilledSlotIndices[exactMatchIndex];
                unfilledSlotIndices.RemoveAt(exactMatchIndex);
                entry.SlotPosition = slots[slotIndex].Position;
                entry.SlotFlank = slots[slotIndex].Flank;
                newEntries[slotIndex] = entry;
            }
            else
            {
                remainingEntries.Add(entry);
            }
        }

        // 2. Greedily assign remaining entries to the most suitable position in the new formation
        // Order: players still in the game first, sent-off players last
        remainingEntries.Sort((a, b) =>
        {
            // bool.CompareTo orders false before true, so entries still in the game pick slots
            // before sent-off ones.
            var compare = a.IsSentOff.CompareTo(b.IsSentOff);
            if (compare == 0)
            {
                // Secondary sort by ID for determinism
                return a.PlayerId.CompareTo(b.PlayerId);
            }
            return compare;
        });

        foreach (var entry in remainingEntries)
        {
            // Once every slot is filled, the surplus entries are left out of the new list.
            if (unfilledSlotIndices.Count == 0)
            {
                break;
            }

            // This index points into unfilledSlotIndices, not into slots. Since bestScore starts
            // at negative infinity, the first finite score replaces it.
            var bestUnfilledMapIndex = 0;
            var bestScore = double.NegativeInfinity;
            var bestPreferredFlank = false;

            // The snapshot stays null for players never registered. In that case the entry's
            // stored Overall is used for every slot instead of a rating computed for each slot.
            _playerSnapshotsById.TryGetValue(entry.PlayerId, out var snapshot);

            for (var unfilledMapIdx = 0; unfilledMapIdx < unfilledSlotIndices.Count; unfilledMapIdx++)
            {
                var slot = slots[unfilledSlotIndices[unfilledMapIdx]];
                var positionFactor = PlayerPerformanceCalculator.CalculatePositionFactor(
                    entry.PrimaryPosition,
                    entry.SecondaryPosition,
                    slot.Position);

                var baseRating = snapshot != null
                    ? PlayerPerformanceCalculator.CalculatePositionBaseRating(
                        snapshot.Attributes,
                        snapshot.HeightCm,
                        slot.Position)
                    : entry.Overall;

                // The 1000 weight lets the position factor dominate. A factor of 1.0 with rating
                // 60 scores 1060, which beats a factor of 0.9 with rating 95 at 995. Rating only
                // decides between slots with close factors.
                var score = (positionFactor * 1000.0) + baseRating;
                // Compares against the entry's old flank, which is overwritten only after a slot
                // is chosen. Centre entries never claim a flank preference.
                var preferredFlank = entry.SlotFlank != FieldFlank.Centro
                    && slot.Flank == entry.SlotFlank;

                // Strict greater-than means the earliest unfilled slot wins on an equal score,
                // unless a later one matches the preferred flank.
                if (score > bestScore || (score == bestScore && preferredFlank && !bestPreferredFlank))
                {
                    bestScore = score;
                    bestUnfilledMapIndex = unfilledMapIdx;
                    bestPreferredFlank = preferredFlank;
                }
            }

            // Converts the map index to the real slot index and removes it, so no later entry can
            // take the same slot.
            var chosenActualIndex = unfilledSlotIndices[bestUnfilledMapIndex];
            unfilledSlotIndices.RemoveAt(bestUnfilledMapIndex);

            entry.SlotPosition = slots[chosenActualIndex].Position;
            entry.SlotFlank = slots[chosenActualIndex].Flank;
            newEntries[chosenActualIndex] = entry;
        }

        // Replaces the contents rather than the list object, so other references to
        // _draftPitchEntries stay valid.
        _draftPitchEntries.Clear();
        _draftPitchEntries.AddRange(newEntries);
    }

    /// <summary>
    /// Orders live on-pitch players by the formation's slots in three passes of falling strictness:
    /// position and flank, then position alone, then any player not yet used. The used array keeps
    /// each player to one slot. Earlier slots choose first in every pass. With 10 players and 11
    /// slots, one slot stays null; players beyond the slot count are left out.
    /// </summary>
    private static LivePlayerState[] MapOnPitchToFormationSlots(
        IReadOnlyList<LivePlayerState> onPitch,
        Formation formation)
    {
        var slots = FormationDefinition.GetSlotDefinitions(formation);
        var result = new LivePlayerState[slots.Length];
        var used = new bool[onPitch.Count];

        // Pass one fills only slots whose position and flank both match exactly.
        for (var i = 0; i < slots.Length; i++)
        {
            for (var j = 0; j < onPitch.Count; j++)
            {
                if (used[j] || onPitch[j].SlotPosition != slots[i].Position)
                {
                    continue;
                }

                if (onPitch[j].SlotFlank != slots[i].Flank)
                {
                    continue;
                }

                result[i] = onPitch[j];
                used[j] = true;
                break;
            }
        }

        // Pass two accepts a matching position on any flank for slots still empty.
        for (var i = 0; i < slots.Length; i++)
        {
            if (result[i] != null)
            {
                continue;
            }

            for (var j = 0; j < onPitch.Count; j++)
            {
                if (used[j] || onPitch[j].SlotPosition != slots[i].Position)
                {
                    continue;
                }

                result[i] = onPitch[j];
                used[j] = true;
                break;
            }
        }

        // Pass three puts the leftover players in the remaining slots in list order, whatever
        // their position.
        for (var i = 0; i < slots.Length; i++)
        {
            if (result[i] != null)
            {
                continue;
            }

            for (var j = 0; j < onPitch.Count; j++)
            {
                if (used[j])
                {
                    continue;
                }

                result[i] = onPitch[j];
                used[j] = true;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Tells whether the draft order differs from the order captured when the modal opened, once
    /// pending substitutions are allowed for. It returns false unless both arrays hold exactly 11,
    /// and true whenever the formation changed.
    /// </summary>
    private bool HasDraftSlotReorganization()
    {
        if (_draftPitchEntries.Count != 11 || _initialModalSlotPlayerIds.Length != 11)
        {
            return false;
        }

        // ToDictionary throws if two pending substitutions share an OutPlayerId, so each outgoing
        // player may be queued only once.
        var draftSubs = _pendingDraftSubs.ToDictionary(s => s.OutPlayerId, s => s.InPlayerId);

        if (DraftFormation == _initialModalFormation)
        {
            for (var i = 0; i < 11; i++)
            {
                var initialPlayerId = _initialModalSlotPlayerIds[i];
                // A queued substitute standing where the player he replaces started counts as
                // unchanged. For example, initial id 8 at slot 3 with pending 8→20 expects id 20
                // at slot 3.
                var expectedPlayerId = draftSubs.TryGetValue(initialPlayerId, out var swappedInId) ? swappedInId : initialPlayerId;

                if (_draftPitchEntries[i].PlayerId != expectedPlayerId)
                {
                    return true;
                }
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears and refills every bound collection of the modal from the draft fields, marking the
    /// current draft choice in each option list. Call it after any change to the draft, since
    /// nothing else refreshes these collections.
    /// </summary>
    private void RebuildTacticsModalCollections()
    {
        DraftFormationChoices.Clear();
        foreach (var formation in Enum.GetValues<Formation>())
        {
            DraftFormationChoices.Add(new FormationChoiceViewModel(
                formation,
                FormationDefinition.GetDisplayName(formation),
                formation == DraftFormation));
        }

        DraftStyleChoices.Clear();
        foreach (var style in StyleChoices)
        {
            DraftStyleChoices.Add(new StyleChoiceViewModel(
                style.Value,
                style.Label,
                style.Value == DraftStyle));
        }

        DraftPostureChoices.Clear();
        foreach (var posture in SquadFormationLayout.OrderedPostures)
        {
            DraftPostureChoices.Add(new PostureChoiceViewModel(
                posture,
                SquadFormationLayout.GetPostureLabel(posture),
                posture == DraftPosture));
        }

        DraftIntensityChoices.Clear();
        foreach (var intensity in Enum.GetValues<TacticalIntensity>())
        {
            DraftIntensityChoices.Add(new IntensityChoiceViewModel(
                intensity,
                SquadFormationLayout.GetIntensityLabel(intensity),
                intensity == DraftIntensity));
        }

        // The kit colours come from whichever side the user controls.
        var primaryColor = PlayerSide == TeamSide.Home ? HomePrimaryColor : AwayPrimaryColor;
        var secondaryColor = PlayerSide == TeamSide.Home ? HomeSecondaryColor : AwaySecondaryColor;
        var coordinates = SquadFormationLayout.GetSlotCoordinates(DraftFormation);

        DraftPitchSlots.Clear();
        DraftStarterLineup.Clear();
        // Pairs coordinate i with entry i and stops at the shorter list. Entry order must
        // therefore follow the formation's slot order, as RemapDraftEntriesToFormation produces.
        for (var i = 0; i < coordinates.Count && i < _draftPitchEntries.Count; i++)
        {
            var entry = _draftPitchEntries[i];
            DraftPitchSlots.Add(new LiveTacticsPitchSlotViewModel(
                coordinates[i],
                entry.PlayerId,
                entry.Name,
                entry.PrimaryPosition,
                entry.SecondaryPosition,
                entry.Overall,
                entry.EnergyPercent,
                entry.IsSentOff,
                entry.IsPendingSubIn,
                _selectedDraftPitchSlotIndex == i,
                primaryColor,
                secondaryColor,
                entry.IsInjured,
                entry.HasYellowCard)
            {
                SlotFlank = entry.SlotFlank
            });

            DraftStarterLineup.Add(new LiveTacticsStarterItemViewModel(
                i,
                coordinates[i].LineupSlot,
                entry.PlayerId,
                entry.Name,
                entry.PrimaryPosition,
                entry.SlotPosition,
                entry.LiveRating,
                entry.EnergyPercent,
                entry.IsSentOff,
                entry.IsInjured,
                entry.EnteredAsSubstitute,
                entry.IsPendingSubIn,
                _selectedDraftPitchSlotIndex == i,
                entry.HasYellowCard));
        }

        // Bench players whose id is an InPlayerId of a pending substitution are flagged as queued
        // to enter.
        var draftInIds = new HashSet<int>(_pendingDraftSubs.Select(s => s.InPlayerId));
        // Once the remaining substitution count after the draft reaches zero, every live bench
        // player is flagged as quota-exhausted.
        var canAddSubstitution = SubstitutionsRemainingAfterDraft > 0;

        // Bench and on-pitch lists come from the live session, not the draft. Both id sets are
        // used to find launch-setup players who are in neither list.
        var teamState = _session.GetBenchPlayers(PlayerSide);
        var onPitchPlayers = _session.GetOnPitchPlayers(PlayerSide);
        var onPitchIds = new HashSet<int>(onPitchPlayers.Select(p => p.PlayerId));
        var benchIds = new HashSet<int>(teamState.Select(p => p.PlayerId));

        DraftBenchPlayers.Clear();
        foreach (var bench in teamState)
        {
            var pendingOut = draftInIds.Contains(bench.PlayerId);
            // Energy is clamped to 0–100 and rounded half away from zero, so 72.5 shows as 73.
            DraftBenchPlayers.Add(new LiveTacticsBenchPlayerViewModel(
                bench.PlayerId,
                bench.Name,
                bench.PrimaryPosition,
                ResolveNaturalOverall(bench.PlayerId),
                (int)Math.Round(Math.Clamp(bench.CurrentEnergy, 0d, 100d), MidpointRounding.AwayFromZero),
                isAlreadySubstitutedOut: false,
                isQueuedToEnter: pendingOut,
                isQuotaExhausted: !canAddSubstitution,
                isSelected: _selectedDraftBenchPlayerId == bench.PlayerId));
        }

        // Include players from the initial lineup who are neither on the pitch nor on the bench
        var initialTeam = PlayerSide == TeamSide.Home
            ? _launch.MatchSetup.Home
            : _launch.MatchSetup.Away;

        // These players are shown with their InitialEnergy from the launch setup. They are never
        // quota-blocked or selected.
        foreach (var p in initialTeam.Starters.Concat(initialTeam.Bench))
        {
            if (!onPitchIds.Contains(p.PlayerId) && !benchIds.Contains(p.PlayerId))
            {
                DraftBenchPlayers.Add(new LiveTacticsBenchPlayerViewModel(
                    p.PlayerId,
                    p.Name,
                    p.PrimaryPosition,
                    ResolveNaturalOverall(p.PlayerId),
                    (int)Math.Round(Math.Clamp(p.InitialEnergy, 0d, 100d), MidpointRounding.AwayFromZero),
                    isAlreadySubstitutedOut: true,
                    isQueuedToEnter: false,
                    isQuotaExhausted: false,
                    isSelected: false));
            }
        }

        PendingSubstitutions.Clear();
        for (var index = 0; index < _pendingDraftSubs.Count; index++)
        {
            var sub = _pendingDraftSubs[index];
            // Shows where the incoming player now stands in the draft, so a later swap or
            // formation change is reflected. It falls back to the outgoing slot when the incoming
            // player is not among the draft entries.
            var outPosition = _draftPitchEntries.FirstOrDefault(e => e.PlayerId == sub.InPlayerId)?.SlotPosition ?? sub.OutSlotPosition;
            var toPosition = outPosition.ToString();

            // Rows are numbered from 1 in queue order.
            PendingSubstitutions.Add(new PendingSubstitutionItemViewModel(
                index + 1,
                sub.OutPlayerId,
                SquadFormationLayout.FormatShortPlayerName(sub.OutName),
                sub.OutSlotPosition.ToString(),
                sub.OutEnergyPercent,
                sub.InPlayerId,
                SquadFormationLayout.FormatShortPlayerName(sub.InName),
                sub.InPrimaryPosition.ToString(),
                sub.InOverall,
                toPosition));
        }

        // These properties are computed from the draft fields and have no setters raising events,
        // so the notifications are raised by hand after each rebuild.
        OnPropertyChanged(nameof(HasPendingSubstitutions));
        OnPropertyChanged(nameof(SubstitutionsRemainingAfterDraft));
        OnPropertyChanged(nameof(TacticsSubstitutionsBadgeText));
        OnPropertyChanged(nameof(HasPendingTacticsChanges));
        OnPropertyChanged(nameof(CanConfirmTacticsModal));
        OnPropertyChanged(nameof(PendingChangesSummaryText));
    }

    /// <summary>
    /// Resets the whole draft. Emptying _initialModalSlotPlayerIds makes HasDraftSlotReorganization
    /// return false until the modal is opened again.
    /// </summary>
    private void ClearTacticsModalDraft()
    {
        _draftPitchEntries.Clear();
        _pendingDraftSubs.Clear();
        _initialModalSlotPlayerIds = Array.Empty<int>();
        _selectedDraftPitchSlotIndex = null;
        _selectedDraftBenchPlayerId = null;
        TacticsModalError = null;
        DraftPitchSlots.Clear();
        DraftStarterLineup.Clear();
        DraftBenchPlayers.Clear();
        PendingSubstitutions.Clear();
        OnPropertyChanged(nameof(HasPendingSubstitutions));
        OnPropertyChanged(nameof(SubstitutionsRemainingAfterDraft));
        OnPropertyChanged(nameof(TacticsSubstitutionsBadgeText));
        OnPropertyChanged(nameof(HasPendingTacticsChanges));
        OnPropertyChanged(nameof(CanConfirmTacticsModal));
        OnPropertyChanged(nameof(PendingChangesSummaryText));
    }

    /// <summary>
    /// Finalises the match once; _isConsolidated is set before any side effect, so a repeated or
    /// re-entrant call returns at once. Timers stop and the modal draft is discarded before the
    /// result is built. The result is persisted through CompletePlayerMatchRound, and
    /// _onRoundConsolidated runs last, after every post-match collection is filled.
    /// </summary>
    private void ConsolidateMatchResult()
    {
        if (_isConsolidated)
        {
            return;
        }

        _isConsolidated = true;
        _timer.StopTimer();
        _goalBlinkTimer.StopTimer();
        CurrentSpeed = LiveMatchSpeed.Paused;
        IsTacticsModalOpen = false;
        ClearTacticsModalDraft();

        var result = _session.BuildResult();
        FinalMatchResult = result;
        var storeSnapshot = _sessionService.CompletePlayerMatchRound(
            _launch.SaveId,
            _launch.FixtureId,
            result,
            _launch.MatchSetup);
        PostMatchSnapshot = storeSnapshot;
        PostMatchAttendanceLabel = $"Público: {storeSnapshot.Attendance:N0} torcedores";
        PostMatchTicketRevenueLabel = $"Bilheteria: {FenlaNia.Core.Finance.FinancialEngine.FormatCurrency(storeSnapshot.TicketRevenue)}";

        // The season-final banner takes precedence over the monthly-closing banner. Neither
        // applies on an ordinary round, which leaves the banner null.
        if (storeSnapshot.WasSeasonFinalRound)
        {
            PostMatchRoundBannerText =
                $"Rodada final ({storeSnapshot.RoundNumber}/{storeSnapshot.TotalRounds}) concluída! Premiação final da liga e acerto financeiro processados.";
        }
        else if (storeSnapshot.WasMonthlyClosing)
        {
            // The cup wording is used only when the snapshot is a cup round and StageLabel is not
            // blank.
            PostMatchRoundBannerText = storeSnapshot.IsCup
                && !string.IsNullOrWhiteSpace(storeSnapshot.StageLabel)
                ? $"Fechamento mensal (Copa • {storeSnapshot.StageLabel}) processado (patrocínio, TV, salários e manutenção)."
                : $"Fechamento mensal da Rodada {storeSnapshot.RoundNumber} processado (patrocínio, TV, salários e manutenção).";
        }
        else
        {
            PostMatchRoundBannerText = null;
        }

        // The report is null when there is no man-of-the-match id or no report matches it. Either
        // case hides the section.
        var motmReport = result.ManOfTheMatchPlayerId is { } motmId
            ? result.PlayerReports.FirstOrDefault(r => r.PlayerId == result.ManOfTheMatchPlayerId.Value)
            : null;

        if (motmReport is not null)
        {
            HasManOfTheMatch = true;
            ManOfTheMatchName = motmReport.Name;
            ManOfTheMatchClubAbbreviation = motmReport.Side == TeamSide.Home ? HomeAbbreviation : AwayAbbreviation;
            ManOfTheMatchPosition = motmReport.Position.ToString();
            // pt-BR formatting uses a decimal comma, so a rating of 6.5 shows as "6,5".
            ManOfTheMatchRatingText = motmReport.Rating.ToString("0.0", System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            ManOfTheMatchStatsSummary = BuildMotmStatsSummary(motmReport);
        }
        else
        {
            HasManOfTheMatch = false;
        }

        HomeFinalRatings.Clear();
        // Ratings sort highest first, and equal ratings sort by minutes played, most first.
        foreach (var report in result.PlayerReports.Where(r => r.Side == TeamSide.Home).OrderByDescending(r => r.Rating).ThenByDescending(r => r.MinutesPlayed))
        {
            HomeFinalRatings.Add(new PostMatchPlayerRatingViewModel(report));
        }

        AwayFinalRatings.Clear();
        foreach (var report in result.PlayerReports.Where(r => r.Side == TeamSide.Away).OrderByDescending(r => r.Rating).ThenByDescending(r => r.MinutesPlayed))
        {
            AwayFinalRatings.Add(new PostMatchPlayerRatingViewModel(report));
        }

        OtherRoundFixtures.Clear();
        foreach (var summary in storeSnapshot.OtherFixtures)
        {
            OtherRoundFixtures.Add(new PostMatchOtherFixtureViewModel(summary, PackDirectory));
        }

        _onRoundConsolidated();
    }

    /// <summary>
    /// A default ImmutableArray is skipped, because enumerating one throws. Registering the same id
    /// again overwrites the earlier snapshot, and starter ids are collected only when isStarter is
    /// true.
    /// </summary>
    private void RegisterSnapshots(System.Collections.Immutable.ImmutableArray<PlayerSnapshot> players, bool isStarter)
    {
        if (players.IsDefault)
        {
            return;
        }

        foreach (var player in players)
        {
            _playerSnapshotsById[player.PlayerId] = player;
            if (isStarter)
            {
                _starterIds.Add(player.PlayerId);
            }
        }
    }

    /// <summary>
    /// Returns "Jogador" for ids with no registered snapshot.
    /// </summary>
    private string ResolveShortPlayerName(int playerId)
    {
        return _playerSnapshotsById.TryGetValue(playerId, out var snapshot)
            ? SquadFormationLayout.FormatShortPlayerName(snapshot.Name)
            : "Jogador";
    }

    /// <summary>
    /// Returns 70 for unknown players. Otherwise it rates the player at his primary position,
    /// rounds half away from zero and clamps to 1–99, so 99.6 becomes 99 and 0.4 becomes 1.
    /// </summary>
    private int ResolveNaturalOverall(int playerId)
    {
        if (!_playerSnapshotsById.TryGetValue(playerId, out var snapshot))
        {
            return 70;
        }

        var rating = PlayerPerformanceCalculator.CalculatePositionBaseRating(
            snapshot.Attributes,
            snapshot.HeightCm,
            snapshot.PrimaryPosition);

        return Math.Clamp((int)Math.Round(rating, MidpointRounding.AwayFromZero), 1, 99);
    }

    /// <summary>
    /// Formats the counts invariantly and uses them as bar weights as well.
    /// </summary>
    private static LiveMatchStatRowViewModel CreateStatRow(string label, int home, int away)
    {
        var invariant = System.Globalization.CultureInfo.InvariantCulture;
        return CreateStatRow(
            label,
            home.ToString(invariant),
            away.ToString(invariant),
            home,
            away);
    }

    /// <summary>
    /// homeFill is the home share of the total, so 6 against 2 gives 0.75. When both weights are
    /// zero, the bar splits evenly at 0.5.
    /// </summary>
    private static LiveMatchStatRowViewModel CreateStatRow(
        string label,
        string homeText,
        string awayText,
        double homeWeight,
        double awayWeight)
    {
        var total = homeWeight + awayWeight;
        var homeFill = total > 0d ? homeWeight / total : 0.5d;
        return new LiveMatchStatRowViewModel(label, homeText, awayText, homeFill);
    }

    /// <summary>
    /// Minutes always come first, and other stats appear only when above zero, with singular
    /// wording for 1. For example, 90 minutes, 2 goals, no assists and 1 save give "90 min • 2 gols
    /// • 1 defesa".
    /// </summary>
    private static string BuildMotmStatsSummary(PlayerMatchReport motm)
    {
        var parts = new List<string>(4) { $"{motm.MinutesPlayed} min" };
        if (motm.Goals > 0)
        {
            parts.Add(motm.Goals == 1 ? "1 gol" : $"{motm.Goals} gols");
        }

        if (motm.Assists > 0)
        {
            parts.Add(motm.Assists == 1 ? "1 assistência" : $"{motm.Assists} assistências");
        }

        if (motm.Saves > 0)
        {
            parts.Add(motm.Saves == 1 ? "1 defesa" : $"{motm.Saves} defesas");
        }

        return string.Join(" • ", parts);
    }
}
