/*
 * Backs the live match screen's tactics dialog, its clock and its scoreboard projection. The
 * dialog edits a draft (formation, style, posture, intensity, a queue of substitutions and an
 * 11-slot pitch layout), and nothing reaches the match session until confirmation. Confirmation
 * then replays the draft as session commands in a fixed order. RefreshLiveProjection rebuilds
 * every displayed value from the session, and holds back goals and penalty outcomes that are still
 * in the pending-event list so the screen never runs ahead of the revealed feed. ApplySpeed drives
 * the minute timer and the goal-blink timer, and lets dramatic holds, half time and full time
 * override the chosen speed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Simulation;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Partida ao vivo: ritmo visual de 1 minuto por tick e pausa no intervalo.
/// </summary>
public sealed partial class LiveMatchViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Clicking a bench player works in two modes. If a pitch slot is already selected, the
    /// substitution is queued at once. Otherwise the bench player is toggled as the pending
    /// selection, waiting for a pitch click.
    /// </summary>
    [RelayCommand]
    private void ClickDraftBenchPlayer(LiveTacticsBenchPlayerViewModel bench)
    {
        if (!IsTacticsModalOpen || bench == null)
        {
            return;
        }

        // Blocked players still give feedback, and the message explains which rule blocked them.
        if (!bench.CanSelect)
        {
            TacticsModalError = DescribeBlockedBenchPlayer(bench);
            return;
        }

        TacticsModalError = null;

        if (_selectedDraftPitchSlotIndex is { } slotIndex)
        {
            TryQueueDraftSubstitution(slotIndex, bench.PlayerId);
            return;
        }

        if (_selectedDraftBenchPlayerId == bench.PlayerId)
        {
            _selectedDraftBenchPlayerId = null;
            TacticsModalSelectionHint = "Seleção limpa. Arraste ou clique em dois titulares para trocar de posição, ou selecione um reserva.";
        }
        else
        {
            _selectedDraftBenchPlayerId = bench.PlayerId;
            TacticsModalSelectionHint = $"Reserva selecionado: {bench.ShortName} ({bench.PositionCode}). Clique em um titular no campo para agendar a substituição.";
        }

        RebuildTacticsModalCollections();
    }

    [RelayCommand]
    private void RemovePendingSubstitution(PendingSubstitutionItemViewModel item)
    {
        if (!IsTacticsModalOpen || item == null)
        {
            return;
        }

        // Queue items are matched by the pair of outgoing and incoming ids, not by reference,
        // because the item view model is rebuilt on each collection refresh.
        var index = _pendingDraftSubs.FindIndex(s => s.OutPlayerId == item.OutPlayerId && s.InPlayerId == item.InPlayerId);
        if (index < 0)
        {
            return;
        }

        var removed = _pendingDraftSubs[index];
        _pendingDraftSubs.RemoveAt(index);

        // The incoming player is looked up by id rather than by the slot recorded at queue time,
        // because a later swap in the draft may have moved them to another slot. If they are no
        // longer on the draft pitch, only the queue entry is removed.
        var inSlot = _draftPitchEntries.FindIndex(e => e.PlayerId == removed.InPlayerId);
        if (inSlot >= 0)
        {
            var existing = _draftPitchEntries[inSlot];
            var xiSlotPos = existing.SlotPosition;
            var xiSlotFlank = existing.SlotFlank;
            // The restored starter takes the slot position and flank the incoming player holds
            // now, not the original ones, so any swap made after queueing is kept. This writes
            // into the stored original entry object itself.
            removed.OutOriginalEntry.SlotPosition = xiSlotPos;
            removed.OutOriginalEntry.SlotFlank = xiSlotFlank;
            _draftPitchEntries[inSlot] = removed.OutOriginalEntry;
        }

        TacticsModalError = null;
        _selectedDraftPitchSlotIndex = null;
        _selectedDraftBenchPlayerId = null;
        TacticsModalSelectionHint = $"Substituição de {SquadFormationLayout.FormatShortPlayerName(removed.OutName)} removida da fila.";
        RebuildTacticsModalCollections();
    }

    [RelayCommand]
    private void ConfirmTacticsModal()
    {
        if (!IsTacticsModalOpen || !CanConfirmTacticsModal)
        {
            return;
        }

        // If the match ended while the dialog was open, the draft is thrown away and no commands
        // are sent. The dialog is closed the same way as a successful confirmation.
        if (_session.IsFinished)
        {
            IsTacticsModalOpen = false;
            ClearTacticsModalDraft();
            RefreshLiveProjection();
            if (_resumeSpeedAfterModal is { } resumeFin && !IsMatchFinished && !IsAwaitingHalfTimeResume)
            {
                ApplySpeed(resumeFin);
            }

            _resumeSpeedAfterModal = null;
            return;
        }

        // All commands carry the same minute. Tactic changes go first, then substitutions, then
        // position swaps, because the swaps are computed against the players on the pitch after
        // the substitutions.
        var minute = _session.CurrentMinute;
        var tactics = _session.GetCurrentTactics(PlayerSide);
        // Each tactic is sent only when it differs from the session's current value. On the first
        // failure the method returns and leaves the dialog open with the error shown. Commands
        // that already succeeded stay applied.
        if (DraftFormation != tactics.Formation)
        {
            var r = _session.ApplyCommand(MatchCommandFactory.ChangeFormation(minute, PlayerSide, DraftFormation));
            if (!r.Succeeded)
            {
                TacticsModalError = r.FailureReason ?? "Não foi possível alterar a formação.";
                return;
            }
            RecordCommandEvent(r.GeneratedEvent);
        }

        if (DraftStyle != tactics.Style)
        {
            var r = _session.ApplyCommand(MatchCommandFactory.ChangeStyle(minute, PlayerSide, DraftStyle));
            if (!r.Succeeded)
            {
                TacticsModalError = r.FailureReason ?? "Não foi possível alterar o estilo de jogo.";
                return;
            }
            RecordCommandEvent(r.GeneratedEvent);
        }

        if (DraftPosture != tactics.Posture)
        {
            var r = _session.ApplyCommand(MatchCommandFactory.ChangePosture(minute, PlayerSide, DraftPosture));
            if (!r.Succeeded)
            {
                TacticsModalError = r.FailureReason ?? "Não foi possível alterar a postura.";
                return;
            }
            RecordCommandEvent(r.GeneratedEvent);
        }

        if (DraftIntensity != tactics.Intensity)
        {
            var r = _session.ApplyCommand(MatchCommandFactory.ChangeIntensity(minute, PlayerSide, DraftIntensity));
            if (!r.Succeeded)
            {
                TacticsModalError = r.FailureReason ?? "Não foi possível alterar a intensidade.";
                return;
            }
            RecordCommandEvent(r.GeneratedEvent);
        }

        // Substitutions run in queue order. If one fails, the live projection is refreshed so the
        // ones already applied show up on screen.
        foreach (var sub in _pendingDraftSubs)
        {
            var r = _session.ApplyCommand(MatchCommandFactory.Substitute(minute, PlayerSide, sub.OutPlayerId, sub.InPlayerId));
            if (!r.Succeeded)
            {
                TacticsModalError = r.FailureReason ?? "Não foi possível concluir todas as substituições.";
                RefreshLiveProjection();
                return;
            }
            RecordCommandEvent(r.GeneratedEvent);
        }

        // Positions are reordered only when the draft holds exactly 11 entries. For any other
        // count the formation layout is left as the session arranges it.
        if (_draftPitchEntries.Count == 11)
        {
            for (var slotIndex = 0; slotIndex < 11; slotIndex++)
            {
                // The on-pitch lineup is read again on every pass because each swap changes which
                // player sits in which slot. For example, if slot 3 should hold player 9 but holds
                // player 4, swapping 4 and 9 fixes slot 3, and later slots are then compared
                // against the new layout.
                var formation = _session.GetOnPitchPlayers(PlayerSide);
                var currentSlots = MapOnPitchToFormationSlots(formation, DraftFormation);
                var desiredId = _draftPitchEntries[slotIndex].PlayerId;
                var currentId = currentSlots[slotIndex].PlayerId;
                if (currentId == desiredId)
                {
                    continue;
                }

                var swapResult = _session.ApplyCommand(MatchCommandFactory.SwapPositions(minute, PlayerSide, currentId, desiredId));
                if (!swapResult.Succeeded)
                {
                    TacticsModalError = swapResult.FailureReason ?? "Não foi possível reorganizar as posições.";
                    RefreshLiveProjection();
                    return;
                }

                RecordCommandEvent(swapResult.GeneratedEvent);
            }
        }

        // Feedback from the coach is cleared only after every command has succeeded.
        IsTacticsModalOpen = false;
        ClearTacticsModalDraft();
        RefreshLiveProjection();
        CoachActionFeedback = null;
        // The speed from before the dialog opened is restored only when the match is neither
        // finished nor waiting at half time. The saved value is cleared in every case, so it
        // cannot be reused later.
        if (_resumeSpeedAfterModal is { } resume && !IsMatchFinished && !IsAwaitingHalfTimeResume)
        {
            ApplySpeed(resume);
        }

        _resumeSpeedAfterModal = null;
    }

    [RelayCommand]
    private void CancelTacticsModal()
    {
        // Cancelling discards the draft without sending any command to the session.
        IsTacticsModalOpen = false;
        ClearTacticsModalDraft();
        if (_resumeSpeedAfterModal is { } resume && !IsMatchFinished && !IsAwaitingHalfTimeResume)
        {
            ApplySpeed(resume);
        }

        _resumeSpeedAfterModal = null;
    }

    [RelayCommand]
    private void ContinueToDashboard()
    {
        _onExitToShell(ShellSection.Painel);
    }

    [RelayCommand]
    private void GoToChampionship()
    {
        _onExitToShell(ShellSection.Campeonato);
    }

    public void Dispose()
    {
        // The guard lets Dispose be called more than once. Each timer is stopped and its Tick
        // handler detached before the timer is disposed.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _timer.StopTimer();
        _timer.Tick -= OnTimerTick;
        _timer.Dispose();
        _goalBlinkTimer.StopTimer();
        _goalBlinkTimer.Tick -= OnGoalBlinkTick;
        _goalBlinkTimer.Dispose();
    }

    private void OnTimerTick(object? sender, EventArgs e)
    {
        StepOneMinute();
    }

    private void OnGoalBlinkTick(object? sender, EventArgs e)
    {
        AdvanceGoalBlinkStep();
    }

    /// <summary>
    /// The last non-paused speed is remembered even when half time or full time forces a pause, so
    /// it is available when play resumes.
    /// </summary>
    private void ApplySpeed(LiveMatchSpeed speed)
    {
        if (speed != LiveMatchSpeed.Paused)
        {
            _lastActiveSpeed = speed;
        }

        if (IsAwaitingHalfTimeResume || IsMatchFinished)
        {
            CurrentSpeed = LiveMatchSpeed.Paused;
            _timer.StopTimer();
            _goalBlinkTimer.StopTimer();
            return;
        }

        CurrentSpeed = speed;
        if (speed == LiveMatchSpeed.Paused)
        {
            _timer.StopTimer();
            _goalBlinkTimer.StopTimer();
            return;
        }

        // A dramatic hold replaces the speed-based interval with the hold's own length. The
        // goal-blink timer is restarted only while a goal highlight is active. On the normal speed
        // path the blink timer is not started.
        if (_dramaticHoldKind != DramaticHoldKind.None)
        {
            _timer.Interval = GetDramaticHoldInterval(_dramaticHoldKind);
            _timer.StartTimer();
            if (IsGoalHighlightActive)
            {
                _goalBlinkTimer.StartTimer();
            }
            return;
        }

        _timer.Interval = GetSpeedInterval(speed);
        _timer.StartTimer();
    }

    /// <summary>
    /// One tick is one match minute. 1x waits 900 ms per minute, and each faster step halves that:
    /// 2x is 450 ms and 4x is 225 ms. Unknown values fall back to the 1x interval.
    /// </summary>
    private static TimeSpan GetSpeedInterval(LiveMatchSpeed speed) =>
        speed switch
        {
            LiveMatchSpeed.Speed1x => TimeSpan.FromMilliseconds(900),
            LiveMatchSpeed.Speed2x => TimeSpan.FromMilliseconds(450),
            LiveMatchSpeed.Speed4x => TimeSpan.FromMilliseconds(225),
            _ => TimeSpan.FromMilliseconds(900)
        };

    /// <summary>
    /// Hold lengths are 3000 ms for penalty suspense, 5000 ms for a goal celebration and 1200 ms
    /// for rebound suspense or a penalty outcome. Any other kind uses the 1x interval.
    /// </summary>
    private static TimeSpan GetDramaticHoldInterval(DramaticHoldKind holdKind) =>
        holdKind switch
        {
            DramaticHoldKind.PenaltySuspense => TimeSpan.FromMilliseconds(3000),
            DramaticHoldKind.GoalCelebration => TimeSpan.FromMilliseconds(5000),
            DramaticHoldKind.PenaltyReboundSuspense => TimeSpan.FromMilliseconds(1200),
            DramaticHoldKind.PenaltyOutcomeHold => TimeSpan.FromMilliseconds(1200),
            _ => TimeSpan.FromMilliseconds(900)
        };

    /// <summary>
    /// Sets the handled flag and clears any dramatic hold and goal highlight. It then stops the
    /// minute timer and switches the centre panel to statistics while the match waits to be
    /// resumed.
    /// </summary>
    private void EnterHalfTimePause()
    {
        _halfTimePausedHandled = true;
        _dramaticHoldKind = DramaticHoldKind.None;
        StopGoalHighlight();
        _timer.StopTimer();
        CurrentSpeed = LiveMatchSpeed.Paused;
        IsAwaitingHalfTimeResume = true;
        ActiveCenterTab = LiveCenterTab.Statistics;
    }

    /// <summary>
    /// The match result is consolidated before the post-match summary flag is raised, so the
    /// summary is shown with the consolidated result.
    /// </summary>
    private void EnterFullTimeSummaryWait()
    {
        _dramaticHoldKind = DramaticHoldKind.None;
        StopGoalHighlight();
        IsAwaitingHalfTimeResume = false;
        ConsolidateMatchResult();
        IsAwaitingPostMatchSummary = true;
        ActiveCenterTab = LiveCenterTab.Statistics;
    }

    /// <summary>
    /// Events still in the pending list have already happened in the session but have not been
    /// revealed yet. The projection therefore subtracts their effects so the scoreboard matches the
    /// feed.
    /// </summary>
    private void RefreshLiveProjection()
    {
        var pendingHomeGoals = 0;
        var pendingAwayGoals = 0;
        var hasPenaltyPending = false;
        var hasPenaltyResolutionPending = false;
        foreach (var pending in _pendingEvents)
        {
            if (pending.EventType == MatchEventType.PenaltyAwarded)
            {
                hasPenaltyPending = true;
            }
            else if (pending.EventType is MatchEventType.PenaltyScored or MatchEventType.PenaltySaved or MatchEventType.PenaltyMissed or MatchEventType.PenaltyWoodwork)
            {
                hasPenaltyResolutionPending = true;
            }

            // Shootout goals never count toward the match score, so only goals outside the
            // shootout are held back. For example, if the session home score is 2 and one home
            // goal is pending, the screen shows 1. Math.Max keeps the value at zero or above.
            var shouldRevertGoalCount =
                pending.Phase != MatchPhase.PenaltyShootout &&
                pending.EventType is MatchEventType.Goal
                        or MatchEventType.PenaltyScored
                        or MatchEventType.PenaltyReboundGoal;
            if (shouldRevertGoalCount)
            {
                switch (pending.Side)
                {
                    case TeamSide.Home:
                        pendingHomeGoals++;
                        break;
                    case TeamSide.Away:
                        pendingAwayGoals++;
                        break;
                }
            }
        }

        HomeGoals = Math.Max(0, _session.HomeGoals - pendingHomeGoals);
        AwayGoals = Math.Max(0, _session.AwayGoals - pendingAwayGoals);

        // While a penalty award is pending, the phase is shown as the first half. While only a
        // penalty outcome is pending, the phase comes from the minute: 45 or earlier is the first
        // half, later is the second half. Full time is hidden until any pending penalty outcome
        // has been revealed.
        var displayedPhase = hasPenaltyPending
            ? MatchPhase.FirstHalf
            : hasPenaltyResolutionPending
                ? _session.CurrentMinute <= 45 ? MatchPhase.FirstHalf : MatchPhase.SecondHalf
                : _session.Phase;
        var displayFinished =
            !hasPenaltyResolutionPending &&
            _session.IsFinished;
        var displayedMinute = _session.CurrentMinute;
        var displayedStoppage = _session.StoppageMinute;
        // With a penalty still unrevealed, the clock stays frozen at the minute and stoppage of
        // the last revealed event.
        if ((hasPenaltyPending || hasPenaltyResolutionPending) && _revealedEvents.Count > 0)
        {
            var lastPublicEvent = _revealedEvents[^1];
            displayedMinute = lastPublicEvent.Minute;
            displayedStoppage = lastPublicEvent.StoppageMinute;
        }

        ClockDisplay = FormatMatchClock(displayedPhase, displayedMinute, displayedStoppage);
        PhaseLabel = FormatPhaseLabel(displayedPhase);
        IsMatchFinished = displayFinished;

        var hTactics = _session.GetCurrentTactics(TeamSide.Home);
        var aTactics = _session.GetCurrentTactics(TeamSide.Away);
        HomeFormationLabel = FormationDefinition.GetDisplayName(hTactics.Formation);
        AwayFormationLabel = FormationDefinition.GetDisplayName(aTactics.Formation);
        HomePostureLabel = SquadFormationLayout.GetPostureLabel(hTactics.Posture);
        AwayPostureLabel = SquadFormationLayout.GetPostureLabel(aTactics.Posture);

        var playerTactics = PlayerSide == TeamSide.Home ? hTactics : aTactics;
        CurrentPlayerPosture = playerTactics.Posture;
        foreach (var c in StyleChoices)
        {
            c.IsSelected = c.Value == playerTactics.Style;
        }

        foreach (var c in IntensityChoices)
        {
            c.IsSelected = c.Value == playerTactics.Intensity;
        }

        foreach (var c in PostureChoices)
        {
            c.IsSelected = c.Value == playerTactics.Posture;
        }

        // The flag is raised while the live tactic properties are copied from the session. The
        // finally block lowers it again even if a setter throws.
        _isSyncingLiveTactics = true;
        try
        {
            CurrentPlayerFormation = playerTactics.Formation;
            CurrentPlayerStyle = playerTactics.Style;
            CurrentPlayerIntensity = playerTactics.Intensity;
            SelectedStyleChoice = StyleChoices.FirstOrDefault(c => c.Value == playerTactics.Style);
            SelectedIntensityChoice = IntensityChoices.FirstOrDefault(c => c.Value == playerTactics.Intensity);
            SelectedPostureChoice = PostureChoices.FirstOrDefault(c => c.Value == playerTactics.Posture);
        }
        finally
        {
            _isSyncingLiveTactics = false;
        }

        // Change is raised by hand because CanChangeLiveTactics is not one of the properties set
        // above.
        OnPropertyChanged(nameof(CanChangeLiveTactics));
        SubstitutionsUsed = _session.GetSubstitutionsUsed(PlayerSide);

        RefreshPitchPlayers(TeamSide.Home, HomePitchPlayers);
        RefreshPitchPlayers(TeamSide.Away, AwayPitchPlayers);
        RefreshGoalScorers();
        RefreshFeed();
        RefreshLiveStats();
        RefreshMomentum();
    }

    private void RefreshPitchPlayers(TeamSide side, ObservableCollection<LivePitchPlayerViewModel> target)
    {
        target.Clear();
        foreach (var player in _session.GetOnPitchPlayers(side))
        {
            // A player counts as having entered the match when their id is not in the starting
            // set.
            var entered = !_starterIds.Contains(player.PlayerId);
            target.Add(new LivePitchPlayerViewModel(player, entered));
        }
    }

    private void RefreshGoalScorers()
    {
        HomeGoalScorers.Clear();
        AwayGoalScorers.Clear();

        // Goals are grouped by scorer, and each side keeps the order of each scorer's first goal.
        // For example, a player scoring at 12' and 80' gets one line with both minutes. Events
        // with no side or no player are skipped.
        var homeByPlayer = new Dictionary<int, (string Name, List<string> Minutes)>();
        var awayByPlayer = new Dictionary<int, (string Name, List<string> Minutes)>();
        var homeOrder = new List<int>();
        var awayOrder = new List<int>();

        foreach (var ev in _revealedEvents)
        {
            if (ev.Phase == MatchPhase.PenaltyShootout)
            {
                continue;
            }

            var isGoal = ev.EventType is MatchEventType.Goal or MatchEventType.PenaltyScored
                or MatchEventType.PenaltyReboundGoal;
            if (!isGoal || ev.Side == null || ev.PrimaryPlayerId == null)
            {
                continue;
            }

            var side = ev.Side.Value;
            var pid = ev.PrimaryPlayerId.Value;
            var targetMap = side == TeamSide.Home ? homeByPlayer : awayByPlayer;
            var order = side == TeamSide.Home ? homeOrder : awayOrder;
            if (!targetMap.TryGetValue(pid, out var entry))
            {
                entry = (ResolveShortPlayerName(pid), new List<string>(2));
                targetMap[pid] = entry;
                order.Add(pid);
            }

            entry.Minutes.Add(FormatEventMinute(ev.Minute, ev.StoppageMinute));
        }

        foreach (var pid in homeOrder)
        {
            var (name, minutes) = homeByPlayer[pid];
            HomeGoalScorers.Add(new GoalScorerLineViewModel(pid, name, minutes));
        }

        foreach (var pid in awayOrder)
        {
            var (name, minutes) = awayByPlayer[pid];
            AwayGoalScorers.Add(new GoalScorerLineViewModel(pid, name, minutes));
        }

        HasAnyGoals = HomeGoalScorers.Count > 0 || AwayGoalScorers.Count > 0;
    }

    private void RefreshFeed()
    {
        // The revealed events are copied into a new list. The newest event becomes the headline
        // and the history lists the rest newest first. With nothing revealed yet, a pre-match
        // kick-off message naming the stadium is shown and the history is left empty.
        var feedEvents = _revealedEvents
            .ToList();
        if (feedEvents.Count == 0)
        {
            LatestFeedEvent = new LiveFeedEventViewModel(
                new MatchEvent(0, 0, MatchPhase.PreMatch, null, MatchEventType.KickOff, GoalOrigin.None, null, null,
                    $"Equipes em campo no {_launch.StadiumName}. Tudo pronto para o apito inicial!"),
                HomeAbbreviation,
                AwayAbbreviation);
            FeedHistory.Clear();
            return;
        }

        LatestFeedEvent = new LiveFeedEventViewModel(feedEvents[^1], HomeAbbreviation, AwayAbbreviation);
        FeedHistory.Clear();
        for (var i = feedEvents.Count - 2; i >= 0; i--)
        {
            FeedHistory.Add(new LiveFeedEventViewModel(feedEvents[i], HomeAbbreviation, AwayAbbreviation));
        }
    }

    private void RefreshLiveStats()
    {
        var home = _session.GetCurrentStats(TeamSide.Home);
        var away = _session.GetCurrentStats(TeamSide.Away);

        LiveStatRows.Clear();
        // Possession is passed in as preformatted percentage text plus its raw values. Every other
        // row uses the count overload.
        LiveStatRows.Add(CreateStatRow("Posse de bola", $"{home.PossessionPercent:0}%", $"{away.PossessionPercent:0}%", home.PossessionPercent, away.PossessionPercent));
        LiveStatRows.Add(CreateStatRow("Finalizações", home.Shots, away.Shots));
        LiveStatRows.Add(CreateStatRow("No alvo", home.ShotsOnTarget, away.ShotsOnTarget));
        LiveStatRows.Add(CreateStatRow("Grandes chances", home.BigChances, away.BigChances));
        LiveStatRows.Add(CreateStatRow("Defesas do goleiro", home.Saves, away.Saves));
        LiveStatRows.Add(CreateStatRow("Escanteios", home.Corners, away.Corners));
        LiveStatRows.Add(CreateStatRow("Faltas", home.Fouls, away.Fouls));
        LiveStatRows.Add(CreateStatRow("Cartões amarelos", home.YellowCards, away.YellowCards));
        LiveStatRows.Add(CreateStatRow("Cartões vermelhos", home.RedCards, away.RedCards));
    }

    private void RefreshMomentum()
    {
        // The momentum bar is clamped to the range 12 to 88 so neither side ever fills it. For
        // example, a home momentum of 0.95 gives 88.
        HomeMomentumPercent = Math.Clamp(_session.HomeMomentum * 100, 12, 88);
        // Home momentum of 0.58 or more reads as home pressure, 0.42 or less reads as away
        // pressure, and anything between reads as balanced.
        MomentumSummaryText = _session.HomeMomentum switch
        {
            >= 0.58 => $"Pressão do {HomeShortName} nos últimos minutos",
            <= 0.42 => $"Pressão do {AwayShortName} nos últimos minutos",
            _ => "Partida equilibrada no meio-campo"
        };
    }

    /// <summary>
    /// The checks run in order of precedence. Any blocked player who is neither already substituted
    /// out nor already queued is reported as blocked by the limit of 5 substitutions.
    /// </summary>
    private static string DescribeBlockedBenchPlayer(LiveTacticsBenchPlayerViewModel bench)
    {
        if (bench.IsAlreadySubstitutedOut)
        {
            return $"{bench.ShortName} já foi substituído nesta partida e não pode retornar.";
        }

        if (bench.IsQueuedToEnter)
        {
            return $"{bench.ShortName} já está na fila de substituições.";
        }

        return $"Limite de {5} substituições atingido. Remova um item da fila para trocar.";
    }

    /// <summary>
    /// Enfileira substituição com atleta do banco, aplicada ao confirmar as táticas.
    /// </summary>
    private bool TryQueueDraftSubstitution(int pitchSlotIndex, int benchPlayerId)
    {
        // Every check runs before the draft is touched, so a rejected substitution leaves the
        // queue and the pitch unchanged and only sets the error text.
        if (SubstitutionsRemainingAfterDraft <= 0)
        {
            TacticsModalError = $"Limite de {5} substituições atingido. Remova um item da fila antes de adicionar outro.";
            return false;
        }

        var outEntry = _draftPitchEntries[pitchSlotIndex];
        if (outEntry.IsSentOff)
        {
            TacticsModalError = $"{SquadFormationLayout.FormatShortPlayerName(outEntry.Name)} foi expulso e não pode ser substituído.";
            return false;
        }

        // A player who is themselves queued to come on cannot be swapped out. That substitution
        // must be removed from the queue first.
        if (outEntry.IsPendingSubIn)
        {
            TacticsModalError = $"{SquadFormationLayout.FormatShortPlayerName(outEntry.Name)} já está entrando nesta janela. Remova a substituição da fila para alterar.";
            return false;
        }

        // Each player may appear in at most one queued substitution, either as the incoming player
        // or as the outgoing one.
        if (_pendingDraftSubs.Any(s => s.InPlayerId == benchPlayerId || s.OutPlayerId == outEntry.PlayerId))
        {
            TacticsModalError = "Este atleta já faz parte de uma substituição na fila.";
            return false;
        }

        // The bench player's presence is checked against the session's live bench, not the draft.
        var benchPlayer = _session.GetBenchPlayers(PlayerSide).FirstOrDefault(p => p.PlayerId == benchPlayerId);
        if (benchPlayer == null)
        {
            TacticsModalError = "Este atleta já foi substituído ou não está disponível no banco.";
            return false;
        }

        _playerSnapshotsById.TryGetValue(benchPlayer.PlayerId, out var benchSnapshot);
        var naturalOverall = ResolveNaturalOverall(benchPlayer.PlayerId);
        // Energy is clamped to the range 0 to 100 and rounded half away from zero, so 67.5 becomes
        // 68.
        var energyIn = (int)Math.Round(Math.Clamp(benchPlayer.CurrentEnergy, 0, 100), MidpointRounding.AwayFromZero);

        // The outgoing player's full pitch entry is stored with the queue item so that
        // RemovePendingSubstitution can put it back.
        _pendingDraftSubs.Add(new DraftSubEntry(
            outEntry.PlayerId,
            outEntry.Name,
            outEntry.SlotPosition,
            outEntry.EnergyPercent,
            benchPlayer.PlayerId,
            benchPlayer.Name,
            benchPlayer.PrimaryPosition,
            naturalOverall,
            energyIn,
            outEntry));

        // The incoming player takes over the outgoing player's slot position and flank. They are
        // marked as pending rather than as having entered, and start with no cards, no injury and
        // no rating.
        _draftPitchEntries[pitchSlotIndex] = new DraftPitchEntry
        {
            PlayerId = benchPlayer.PlayerId,
            Name = benchPlayer.Name,
            PrimaryPosition = benchPlayer.PrimaryPosition,
            SecondaryPosition = benchSnapshot?.SecondaryPosition,
            Overall = naturalOverall,
            EnergyPercent = energyIn,
            LiveRating = null,
            IsSentOff = false,
            IsInjured = false,
            HasYellowCard = false,
            EnteredAsSubstitute = false,
            IsPendingSubIn = true,
            SlotPosition = outEntry.SlotPosition,
            SlotFlank = outEntry.SlotFlank
        };

        _selectedDraftPitchSlotIndex = null;
        _selectedDraftBenchPlayerId = null;
        TacticsModalError = null;
        TacticsModalSelectionHint = $"Substituição na fila: entra {SquadFormationLayout.FormatShortPlayerName(benchPlayer.Name)} no lugar de {SquadFormationLayout.FormatShortPlayerName(outEntry.Name)}.";
        RebuildTacticsModalCollections();
        return true;
    }

    /// <summary>
    /// Drop point of the modal; returns whether the drag produced a valid swap/substitution.
    /// </summary>
    public bool HandleDraftDragDrop(string sourceKey, string targetKey)
    {
        // Any source key that does not parse as a bench key is treated as a pitch slot, so the
        // drop becomes a position swap. A bench source queues a substitution instead.
        if (!TryParseDraftBenchDragKey(sourceKey, out _))
        {
            return SwapDraftPitchSlotsByDragKey(sourceKey, targetKey);
        }

        return TryQueueDraftSubstitutionByDragKey(sourceKey, targetKey);
    }

    public bool CanDropDraftDrag(string sourceKey, string targetKey)
    {
        // A drop is accepted only while the dialog is open and the target is a pitch slot. A bench
        // source may drop onto any slot, and a slot source only onto a different slot.
        if (!IsTacticsModalOpen || !TryParseDraftSlotDragKey(targetKey, out var toSlot))
        {
            return false;
        }

        if (TryParseDraftBenchDragKey(sourceKey, out _))
        {
            return true;
        }

        return TryParseDraftSlotDragKey(sourceKey, out var fromSlot) && fromSlot != toSlot;
    }
}
