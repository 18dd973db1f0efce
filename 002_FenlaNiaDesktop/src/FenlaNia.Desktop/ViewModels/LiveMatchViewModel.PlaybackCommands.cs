/*
 * Runs live match playback and the coach's in-match controls. Each call to StepOneMinute either
 * reveals the next batch from _pendingEvents or asks the session for another minute of events,
 * then refreshes the projection and stops for half-time or the full-time summary.
 * RevealNextFromPendingQueue adds events to _revealedEvents and merges them into one sound per
 * batch. For goals, penalties and saves it sets _dramaticHoldKind and a longer _timer interval,
 * and the next StepOneMinute call ends that hold before doing anything else. Speed, tactics and
 * modal commands share _lastActiveSpeed and _resumeSpeedAfterModal, and the tactics modal copies
 * the session's current tactics into draft state that the draft commands edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Immutable;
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
    /// In-play phases show the minute padded to two digits, for example "07'", unless stoppage time
    /// is positive: minute 45 with stoppage 2 gives "45+2'", and minute 5 with stoppage 1 gives
    /// "5+1'" with no padding. PenaltyShootout has no case of its own, so it also uses the minute
    /// format.
    /// </summary>
    public static string FormatMatchClock(MatchPhase phase, int minute, int stoppageMinute)
    {
        return phase switch
        {
            MatchPhase.PreMatch => "00'",
            MatchPhase.HalfTime => "INT",
            MatchPhase.FullTime => "FIM",
            _ when stoppageMinute > 0 => $"{minute}+{stoppageMinute}'",
            _ => $"{minute:00}'"
        };
    }

    /// <summary>
    /// Phases without a case here get an empty label.
    /// </summary>
    public static string FormatPhaseLabel(MatchPhase phase)
    {
        return phase switch
        {
            MatchPhase.PreMatch => "Pré-jogo",
            MatchPhase.FirstHalf => "1º Tempo",
            MatchPhase.HalfTime => "Intervalo",
            MatchPhase.SecondHalf => "2º Tempo",
            MatchPhase.PenaltyShootout => "Pênaltis",
            MatchPhase.FullTime => "Fim de jogo",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Advances playback by one step: one reveal from the queue, or one simulated minute when
    /// nothing is queued, followed by any half-time or full-time transition.
    /// </summary>
    public void StepOneMinute()
    {
        // Playback stops while a player detail, the tactics modal, or a half-time or post-match
        // wait is on screen, so a timer firing in the meantime changes nothing.
        if (_disposed || HasSelectedPlayerDetail || IsTacticsModalOpen || IsAwaitingHalfTimeResume || IsAwaitingPostMatchSummary)
        {
            return;
        }

        // A hold set by the previous reveal is released here. If queued events or a phase change
        // are waiting, that work uses up this step. Otherwise the normal speed interval is
        // restored, unless paused, and this same call goes on to simulate a new minute.
        if (_dramaticHoldKind != DramaticHoldKind.None)
        {
            EndCurrentDramaticHold();

            if (_pendingEvents.Count > 0)
            {
                RevealNextFromPendingQueue();
                return;
            }

            // While the flag is false this branch runs on every step that reaches it during
            // HalfTime, which is what makes play stop at the interval.
            if (_session.Phase == MatchPhase.HalfTime && !_halfTimePausedHandled)
            {
                EnterHalfTimePause();
                return;
            }

            if (_session.IsFinished)
            {
                EnterFullTimeSummaryWait();
                return;
            }

            if (CurrentSpeed != LiveMatchSpeed.Paused)
            {
                _timer.Interval = GetSpeedInterval(CurrentSpeed);
            }
        }

        // Events left from an earlier minute are revealed before any new minute is simulated, so
        // the feed never gets ahead of the queue.
        if (_pendingEvents.Count > 0)
        {
            RevealNextFromPendingQueue();
            return;
        }

        if (_session.IsFinished)
        {
            EnterFullTimeSummaryWait();
            return;
        }

        // Every event from the new minute is queued first, and the reveal below then decides how
        // many of them appear now and how many wait for later steps.
        foreach (var generatedEvent in _session.StepMinute())
        {
            _pendingEvents.Enqueue(generatedEvent);
        }

        if (_pendingEvents.Count > 0)
        {
            RevealNextFromPendingQueue();
            return;
        }

        // A minute with no events needs only a projection refresh before the phase checks.
        RefreshLiveProjection();

        if (_session.Phase == MatchPhase.HalfTime && !_halfTimePausedHandled)
        {
            EnterHalfTimePause();
            return;
        }

        if (_session.IsFinished)
        {
            EnterFullTimeSummaryWait();
        }
    }

    /// <summary>
    /// Alterna cores do destaque de gol.
    /// </summary>
    public void AdvanceGoalBlinkStep()
    {
        if (_disposed || !IsGoalHighlightActive)
        {
            return;
        }

        // Each call swaps between the two club brushes chosen in StartGoalHighlight, which gives
        // the blinking border.
        _goalBlinkPhase = !_goalBlinkPhase;
        LatestEventBorderBrush = _goalBlinkPhase ? _goalSecondaryBrush : _goalPrimaryBrush;
    }

    /// <summary>
    /// Returns true only when the key toggled pause. Returning false leaves the key press for other
    /// handlers, for example while the tactics modal is open.
    /// </summary>
    public bool TryHandleSpaceKey()
    {
        if (_disposed || !IsLiveMode || IsTacticsModalOpen || !CanTogglePausePlay)
        {
            return false;
        }

        TogglePausePlay();
        return true;
    }

    private bool ShouldAutoOpenTacticsModal(MatchEvent ev)
    {
        // Red cards open the modal whichever side receives them. Injuries open it only for the
        // player's side, and an injury with no Side never does. Nothing opens during the shootout.
        return ev.Phase != MatchPhase.PenaltyShootout
               && (ev.EventType is MatchEventType.DirectRedCard or MatchEventType.SecondYellowRedCard
                   || (ev.EventType == MatchEventType.Injury && ev.Side is { } injuredSide && injuredSide == PlayerSide));
    }

    /// <summary>
    /// Dequeues events until one of them starts a dramatic hold or opens the modal, and leaves the
    /// rest queued for later steps. Plain events in a row are revealed together as one batch with
    /// one merged sound.
    /// </summary>
    private void RevealNextFromPendingQueue()
    {
        MatchSoundEffect? chosenSound = null;

        while (_pendingEvents.Count > 0)
        {
            var nextEvent = _pendingEvents.Dequeue();

            // Outside the shootout, an awarded penalty pulls in any cards queued right after it.
            // Each card is inserted just before the penalty, so the penalty stays the newest
            // revealed event. Example: queue [PenaltyAwarded, YellowCard, PenaltyScored] reveals
            // [..., YellowCard, PenaltyAwarded] and leaves PenaltyScored queued.
            if (nextEvent.EventType == MatchEventType.PenaltyAwarded && nextEvent.Phase != MatchPhase.PenaltyShootout)
            {
                _revealedEvents.Add(nextEvent);
                chosenSound = MergeSoundPriority(chosenSound, GetSoundEffect(nextEvent.EventType));

                var deferredModalEvent = (MatchEvent?)null;
                while (_pendingEvents.Count > 0 && _pendingEvents.Peek().EventType is MatchEventType.YellowCard or MatchEventType.DirectRedCard or MatchEventType.SecondYellowRedCard)
                {
                    var deferredEvent = _pendingEvents.Dequeue();
                    _revealedEvents.Insert(_revealedEvents.Count - 1, deferredEvent);
                    chosenSound = MergeSoundPriority(chosenSound, GetSoundEffect(deferredEvent.EventType));

                    if (ShouldAutoOpenTacticsModal(deferredEvent))
                    {
                        deferredModalEvent = deferredEvent;
                    }
                }

                // When the kick's outcome is still queued, a 3000 ms suspense hold delays it. The
                // modal opens after the refresh, and opening the modal pauses playback.
                if (_pendingEvents.Count > 0)
                {
                    PlayChosenSound(chosenSound);
                    _dramaticHoldKind = DramaticHoldKind.PenaltySuspense;
                    _timer.Interval = TimeSpan.FromMilliseconds(3000);
                    RefreshLiveProjection();

                    if (deferredModalEvent != null)
                    {
                        OpenTacticsModalWithHint(BuildInterruptionModalHint(deferredModalEvent));
                    }

                    return;
                }

                // With nothing left in the queue, a card that qualifies still opens the modal. If
                // none qualifies, the loop ends and the shared tail below finishes the batch.
                if (deferredModalEvent != null)
                {
                    PlayChosenSound(chosenSound);
                    RefreshLiveProjection();
                    OpenTacticsModalWithHint(BuildInterruptionModalHint(deferredModalEvent));
                    return;
                }
            }
            else if (nextEvent.EventType == MatchEventType.Save && nextEvent.Phase != MatchPhase.PenaltyShootout && _pendingEvents.Count > 0)
            {
                _revealedEvents.Add(nextEvent);
                chosenSound = MergeSoundPriority(chosenSound, GetSoundEffect(nextEvent.EventType));
                PlayChosenSound(chosenSound);
                _dramaticHoldKind = DramaticHoldKind.PenaltyReboundSuspense;
                _timer.Interval = TimeSpan.FromMilliseconds(1200);
                RefreshLiveProjection();
                return;
            }
            else
            {
                // Goals outside the shootout end the batch with a blinking highlight and a 5000 ms
                // hold. Shootout goals are treated as plain events.
                if (nextEvent.EventType is MatchEventType.Goal or MatchEventType.PenaltyReboundGoal or MatchEventType.PenaltyScored
                    && nextEvent.Phase != MatchPhase.PenaltyShootout)
                {
                    _revealedEvents.Add(nextEvent);
                    chosenSound = MergeSoundPriority(chosenSound, GetSoundEffect(nextEvent.EventType));
                    PlayChosenSound(chosenSound);
                    StartGoalHighlight(nextEvent.Side);
                    _dramaticHoldKind = DramaticHoldKind.GoalCelebration;
                    _timer.Interval = TimeSpan.FromMilliseconds(5000);
                    RefreshLiveProjection();
                    return;
                }

                _revealedEvents.Add(nextEvent);
                chosenSound = MergeSoundPriority(chosenSound, GetSoundEffect(nextEvent.EventType));
                // The modal stops the batch here, and whatever is still queued waits for later
                // steps.
                if (ShouldAutoOpenTacticsModal(nextEvent))
                {
                    PlayChosenSound(chosenSound);
                    RefreshLiveProjection();
                    OpenTacticsModalWithHint(BuildInterruptionModalHint(nextEvent));
                    return;
                }

                // A missed or woodwork penalty holds for 1200 ms only when more events follow it.
                // Otherwise the loop keeps going.
                if (nextEvent.EventType is MatchEventType.PenaltyWoodwork or MatchEventType.PenaltyMissed
                    && nextEvent.Phase != MatchPhase.PenaltyShootout
                    && _pendingEvents.Count > 0)
                {
                    PlayChosenSound(chosenSound);
                    _dramaticHoldKind = DramaticHoldKind.PenaltyOutcomeHold;
                    _timer.Interval = TimeSpan.FromMilliseconds(1200);
                    RefreshLiveProjection();
                    return;
                }
            }
        }

        // This tail runs only when the queue has been emptied without a hold or modal. It plays
        // the merged sound once, then handles half-time and full time the same way StepOneMinute
        // does.
        PlayChosenSound(chosenSound);

        RefreshLiveProjection();

        if (_session.Phase == MatchPhase.HalfTime && !_halfTimePausedHandled)
        {
            EnterHalfTimePause();
            return;
        }

        if (_session.IsFinished)
        {
            EnterFullTimeSummaryWait();
        }
    }

    /// <summary>
    /// Ending any hold, not only a goal celebration, also stops the goal highlight and resets the
    /// border.
    /// </summary>
    private void EndCurrentDramaticHold()
    {
        _dramaticHoldKind = DramaticHoldKind.None;
        StopGoalHighlight();
    }

    private void StartGoalHighlight(TeamSide? side)
    {
        // A null side uses the home club's colours. The second argument passed to each parse is
        // its default colour.
        var team = side == TeamSide.Away ? _launch.AwayClub : _launch.HomeClub;
        var primary = ClubVisualHelper.ParseHexColor(team.PrimaryColor, Avalonia.Media.Color.Parse("#10B981"));
        var secondary = ClubVisualHelper.ParseHexColor(team.SecondaryColor, Avalonia.Media.Color.Parse("#FFFFFF"));

        // If both colours are equal the blink would show no change. White on white becomes white
        // and #FCD34D, and any other shared colour is paired with white.
        if (primary == secondary)
        {
            secondary = primary == Avalonia.Media.Color.Parse("#FFFFFF")
                ? Avalonia.Media.Color.Parse("#FCD34D")
                : Avalonia.Media.Color.Parse("#FFFFFF");
        }

        GoalHighlightPrimaryColor = primary;
        GoalHighlightSecondaryColor = secondary;
        GoalHighlightSide = side;

        _goalPrimaryBrush = new ImmutableSolidColorBrush(primary);
        _goalSecondaryBrush = new ImmutableSolidColorBrush(secondary);

        _goalBlinkPhase = false;
        LatestEventBorderBrush = _goalPrimaryBrush;
        LatestEventBorderThickness = GoalHighlightBorderThickness;
        IsGoalHighlightActive = true;

        // The blink runs every 250 ms. While paused the timer is not started, so the border stays
        // fixed on the primary colour.
        _goalBlinkTimer.Interval = TimeSpan.FromMilliseconds(250);
        if (CurrentSpeed != LiveMatchSpeed.Paused)
        {
            _goalBlinkTimer.StartTimer();
        }
    }

    /// <summary>
    /// Puts back the default border brush and thickness and clears the highlighted side.
    /// </summary>
    private void StopGoalHighlight()
    {
        _goalBlinkTimer.StopTimer();
        IsGoalHighlightActive = false;
        GoalHighlightSide = null;
        _goalBlinkPhase = false;
        LatestEventBorderBrush = DefaultLatestEventBorderBrush;
        LatestEventBorderThickness = DefaultLatestEventBorderThickness;
    }

    private static MatchSoundEffect? GetSoundEffect(MatchEventType eventType)
    {
        // Event types not listed here make no sound and return null.
        return eventType switch
        {
            MatchEventType.Goal or MatchEventType.PenaltyReboundGoal or MatchEventType.PenaltyScored => MatchSoundEffect.Goal,
            MatchEventType.ShotWoodwork or MatchEventType.PenaltyWoodwork => MatchSoundEffect.Woodwork,
            MatchEventType.KickOff or MatchEventType.HalfTime or MatchEventType.FullTime => MatchSoundEffect.Whistle,
            MatchEventType.ShotOffTarget or MatchEventType.PenaltyAwarded or MatchEventType.Save
                or MatchEventType.DirectRedCard or MatchEventType.SecondYellowRedCard => MatchSoundEffect.Crowd,
            _ => null
        };
    }

    /// <summary>
    /// The first sound in a batch is kept unless a later Goal or Whistle arrives, and those two
    /// always replace what was chosen. Examples: Crowd then Woodwork keeps Crowd, Crowd then
    /// Whistle gives Whistle, and Goal then Whistle gives Whistle.
    /// </summary>
    private static MatchSoundEffect? MergeSoundPriority(MatchSoundEffect? current, MatchSoundEffect? incoming)
    {
        if (incoming.HasValue && (!current.HasValue || incoming.Value == MatchSoundEffect.Goal || incoming.Value == MatchSoundEffect.Whistle))
        {
            return incoming;
        }

        return current;
    }

    private void PlayChosenSound(MatchSoundEffect? chosen)
    {
        if (chosen is { } s)
        {
            _soundService.Play(s);
        }
    }

    /// <summary>
    /// Adds a command's event to the feed. A null event, which can come from a command that
    /// succeeded, is ignored.
    /// </summary>
    private void RecordCommandEvent(MatchEvent? generatedEvent)
    {
        if (generatedEvent == null)
        {
            return;
        }

        // During a hold the event goes just before the last revealed entry, so the goal or penalty
        // being held stays the newest item in the feed.
        if (_dramaticHoldKind != DramaticHoldKind.None && _revealedEvents.Count > 0)
        {
            _revealedEvents.Insert(_revealedEvents.Count - 1, generatedEvent);
            return;
        }

        _revealedEvents.Add(generatedEvent);
    }

    [RelayCommand]
    private void TogglePausePlay()
    {
        if (!CanTogglePausePlay)
        {
            return;
        }

        // Resuming goes back to the speed that was active before the pause, or 1x if that was also
        // Paused.
        if (CurrentSpeed == LiveMatchSpeed.Paused)
        {
            var resume = _lastActiveSpeed == LiveMatchSpeed.Paused ? LiveMatchSpeed.Speed1x : _lastActiveSpeed;
            ApplySpeed(resume);
            return;
        }

        _lastActiveSpeed = CurrentSpeed;
        ApplySpeed(LiveMatchSpeed.Paused);
    }

    [RelayCommand]
    private void SelectSpeed(LiveMatchSpeed speed)
    {
        // After the match is over, speed selection is ignored.
        if (IsMatchFinished || IsPostMatch)
        {
            return;
        }

        // During the half-time wait or the open modal the speed is only stored, to be used later,
        // and Paused is ignored. _resumeSpeedAfterModal is updated only while the modal is open.
        if (IsAwaitingHalfTimeResume || IsTacticsModalOpen)
        {
            if (speed != LiveMatchSpeed.Paused)
            {
                _lastActiveSpeed = speed;
                if (IsTacticsModalOpen)
                {
                    _resumeSpeedAfterModal = speed;
                }
            }

            return;
        }

        ApplySpeed(speed);
    }

    [RelayCommand]
    private void StartSecondHalf()
    {
        // Works only during the half-time wait of a match that has not finished.
        if (_disposed || !IsAwaitingHalfTimeResume || _session.IsFinished)
        {
            return;
        }

        IsAwaitingHalfTimeResume = false;
        ActiveCenterTab = LiveCenterTab.Feed;

        // The second half resumes at the last active speed, or 1x if none was recorded.
        var resume = _lastActiveSpeed == LiveMatchSpeed.Paused ? LiveMatchSpeed.Speed1x : _lastActiveSpeed;
        ApplySpeed(resume);
    }

    [RelayCommand]
    private void GoToPostMatchSummary()
    {
        if (_disposed || !IsMatchFinished)
        {
            return;
        }

        // Moves from the full-time wait to the post-match view. It requires IsMatchFinished.
        IsAwaitingPostMatchSummary = false;
        IsPostMatch = true;
    }

    [RelayCommand]
    private void BottomRightAction()
    {
        // One button serves both waiting states, and the post-match wait is checked first.
        if (IsAwaitingPostMatchSummary)
        {
            GoToPostMatchSummary();
            return;
        }

        if (IsAwaitingHalfTimeResume)
        {
            StartSecondHalf();
        }
    }

    [RelayCommand]
    private void ToggleSound()
    {
        // The view model's flag and the sound service are kept as opposites: muted means the
        // service is disabled.
        IsSoundMuted = !IsSoundMuted;
        _soundService.IsEnabled = !IsSoundMuted;
    }

    [RelayCommand]
    private void SelectCenterTab(LiveCenterTab tab)
    {
        ActiveCenterTab = tab;
    }

    [RelayCommand]
    private void SelectPostMatchTab(PostMatchTab tab)
    {
        ActivePostMatchTab = tab;
    }

    [RelayCommand]
    private void SkipToEnd()
    {
        // Shuts down live state in order: closes the modal and discards its draft, marks half-time
        // as handled so no interval pause comes up, empties the queue, ends any hold, stops the
        // timer, and sets Paused directly rather than through ApplySpeed.
        if (_disposed)
        {
            return;
        }

        IsTacticsModalOpen = false;
        ClearTacticsModalDraft();
        IsAwaitingHalfTimeResume = false;
        _halfTimePausedHandled = true;
        _pendingEvents.Clear();
        EndCurrentDramaticHold();
        _timer.StopTimer();
        CurrentSpeed = LiveMatchSpeed.Paused;

        // The session is simulated to its end only if it has not finished. The feed is then
        // rebuilt from the full session event log, so events that were queued but never shown
        // still appear.
        if (!_session.IsFinished)
        {
            _session.RunToEnd();
        }

        _revealedEvents.Clear();
        _revealedEvents.AddRange(_session.Events);
        RefreshLiveProjection();
        EnterFullTimeSummaryWait();
    }

    [RelayCommand]
    private void ChangeStyle(TacticalStyle style)
    {
        // Does nothing when live tactics are locked or the style is unchanged, so no command is
        // sent to the session.
        if (!CanChangeLiveTactics)
        {
            return;
        }

        if (CurrentPlayerStyle == style)
        {
            return;
        }

        var result = _session.ApplyCommand(MatchCommandFactory.ChangeStyle(_session.CurrentMinute, PlayerSide, style));
        // On failure the session's reason is shown, or a fixed message if the session gives none.
        // On success the feedback is cleared and any event the command produced goes into the
        // feed.
        if (!result.Succeeded)
        {
            CoachActionFeedback = result.FailureReason ?? "Não foi possível alterar o estilo de jogo.";
            RefreshLiveProjection();
            return;
        }

        RecordCommandEvent(result.GeneratedEvent);
        CoachActionFeedback = null;
        RefreshLiveProjection();
    }

    [RelayCommand]
    private void ChangeIntensity(TacticalIntensity intensity)
    {
        // Same flow as ChangeStyle, but for intensity.
        if (!CanChangeLiveTactics)
        {
            return;
        }

        if (CurrentPlayerIntensity == intensity)
        {
            return;
        }

        var result = _session.ApplyCommand(MatchCommandFactory.ChangeIntensity(_session.CurrentMinute, PlayerSide, intensity));
        if (!result.Succeeded)
        {
            CoachActionFeedback = result.FailureReason ?? "Não foi possível alterar a intensidade.";
            RefreshLiveProjection();
            return;
        }

        RecordCommandEvent(result.GeneratedEvent);
        CoachActionFeedback = null;
        RefreshLiveProjection();
    }

    [RelayCommand]
    private void ChangePosture(TacticalPosture posture)
    {
        // Posture is checked only against a finished match or the shootout, not against
        // CanChangeLiveTactics as style and intensity are. Otherwise it follows the same flow.
        if (IsMatchFinished || _session.Phase == MatchPhase.PenaltyShootout)
        {
            return;
        }

        if (CurrentPlayerPosture == posture)
        {
            return;
        }

        var result = _session.ApplyCommand(MatchCommandFactory.ChangePosture(_session.CurrentMinute, PlayerSide, posture));
        if (!result.Succeeded)
        {
            CoachActionFeedback = result.FailureReason ?? "Não foi possível alterar a postura.";
            RefreshLiveProjection();
            return;
        }

        RecordCommandEvent(result.GeneratedEvent);
        CoachActionFeedback = null;
        RefreshLiveProjection();
    }

    /// <summary>
    /// Abre o modal de tática, pausando a simulação e preparando a prévia com a escalação atual.
    /// </summary>
    [RelayCommand]
    private void OpenTacticsModal()
    {
        OpenTacticsModalWithHint(null);
    }

    private void OpenTacticsModalWithHint(string? customHint)
    {
        // Returns early if the modal is already open or cannot be opened right now, so the saved
        // resume speed is not overwritten.
        if (!CanOpenTacticsModal || IsTacticsModalOpen)
        {
            return;
        }

        // If already paused, no resume speed is stored. Playback is then paused through
        // ApplySpeed.
        _resumeSpeedAfterModal = CurrentSpeed != LiveMatchSpeed.Paused ? CurrentSpeed : null;
        ApplySpeed(LiveMatchSpeed.Paused);

        // The session's current tactics are copied twice: once into the _initialModal fields,
        // which stay fixed, and once into the Draft properties that the draft commands change.
        var tactics = _session.GetCurrentTactics(PlayerSide);
        _initialModalFormation = tactics.Formation;
        _initialModalStyle = tactics.Style;
        _initialModalPosture = tactics.Posture;
        _initialModalIntensity = tactics.Intensity;
        DraftFormation = tactics.Formation;
        DraftStyle = tactics.Style;
        DraftPosture = tactics.Posture;
        DraftIntensity = tactics.Intensity;
        _pendingDraftSubs.Clear();
        _selectedDraftPitchSlotIndex = null;
        _selectedDraftBenchPlayerId = null;
        TacticsModalError = null;
        TacticsModalSelectionHint = customHint ?? string.Empty;
        _draftPitchEntries.Clear();
        // The players on the pitch are ordered to match the formation's slots, so entry i always
        // belongs to slot definition i.
        var orderedOnPitch = MapOnPitchToFormationSlots(_session.GetOnPitchPlayers(PlayerSide), tactics.Formation);
        var slotDefinitions = FormationDefinition.GetSlotDefinitions(tactics.Formation);
        _initialModalSlotPlayerIds = new int[orderedOnPitch.Length];
        for (var i = 0; i < orderedOnPitch.Length; i++)
        {
            var player = orderedOnPitch[i];
            _initialModalSlotPlayerIds[i] = player.PlayerId;
            _playerSnapshotsById.TryGetValue(player.PlayerId, out var snapshot);
            // Energy is clamped to 0 to 100 and rounded half away from zero: 87.5 becomes 88, 102
            // becomes 100 and -3 becomes 0. A yellow card is not shown for a player who has been
            // sent off.
            _draftPitchEntries.Add(new DraftPitchEntry
            {
                PlayerId = player.PlayerId,
                Name = player.Name,
                PrimaryPosition = player.PrimaryPosition,
                SecondaryPosition = snapshot?.SecondaryPosition,
                Overall = ResolveNaturalOverall(player.PlayerId),
                EnergyPercent = (int)Math.Round(Math.Clamp(player.CurrentEnergy, 0d, 100d), MidpointRounding.AwayFromZero),
                LiveRating = player.LiveRating,
                IsSentOff = player.IsSentOff,
                IsInjured = player.InjurySeverity != InjurySeverity.None || player.InjuryRounds > 0,
                HasYellowCard = player.YellowCards > 0 && !player.RedCard && !player.IsSentOff,
                EnteredAsSubstitute = !_starterIds.Contains(player.PlayerId),
                IsPendingSubIn = false,
                SlotPosition = slotDefinitions[i].Position,
                SlotFlank = slotDefinitions[i].Flank
            });
        }

        RebuildTacticsModalCollections();
        IsTacticsModalOpen = true;
    }

    private string BuildInterruptionModalHint(MatchEvent ev)
    {
        // If the event has no primary player, the name falls back to "Atleta".
        var playerName = ev.PrimaryPlayerId is { } id ? ResolveShortPlayerName(id) : "Atleta";

        if (ev.EventType == MatchEventType.Injury)
        {
            // The injury hint changes when no substitutions are left, and then suggests only
            // rearranging the team.
            if (SubstitutionsRemaining <= 0)
            {
                return $"{playerName} sofreu uma lesão (sem substituições disponíveis). Reorganize o time se desejar ou feche para continuar.";
            }

            return $"{playerName} sofreu uma lesão. Selecione um reserva para substituir ou feche para continuar.";
        }

        // Any other case, including a red card with no Side, is described as an opponent
        // sending-off.
        if (ev.Side is { } side && side == PlayerSide)
        {
            return $"{playerName} foi expulso. Reorganize o time no campo ou feche para retomar a partida.";
        }

        return $"Expulsão adversária ({playerName}). Ajuste sua tática se desejar ou feche para retomar a partida.";
    }

    [RelayCommand]
    private void SelectDraftFormation(Formation formation)
    {
        // Changing the formation clears both selections and moves the draft entries onto the new
        // formation's slots. It only affects the preview until the player confirms.
        if (!IsTacticsModalOpen || DraftFormation == formation)
        {
            return;
        }

        TacticsModalError = null;
        _selectedDraftPitchSlotIndex = null;
        _selectedDraftBenchPlayerId = null;
        DraftFormation = formation;
        RemapDraftEntriesToFormation(formation);
        TacticsModalSelectionHint =
            $"Esquema alterado para {FormationDefinition.GetDisplayName(formation)} na prévia. Confirme para aplicar.";
        RebuildTacticsModalCollections();
    }

    [RelayCommand]
    private void SelectDraftStyle(TacticalStyle style)
    {
        if (!IsTacticsModalOpen || DraftStyle == style)
        {
            return;
        }

        TacticsModalError = null;
        DraftStyle = style;
        RebuildTacticsModalCollections();
    }

    [RelayCommand]
    private void SelectDraftPosture(TacticalPosture posture)
    {
        if (!IsTacticsModalOpen || DraftPosture == posture)
        {
            return;
        }

        TacticsModalError = null;
        DraftPosture = posture;
        RebuildTacticsModalCollections();
    }

    [RelayCommand]
    private void SelectDraftIntensity(TacticalIntensity intensity)
    {
        if (!IsTacticsModalOpen || DraftIntensity == intensity)
        {
            return;
        }

        TacticsModalError = null;
        DraftIntensity = intensity;
        RebuildTacticsModalCollections();
    }

    [RelayCommand]
    private void ClickDraftStarterPlayer(LiveTacticsStarterItemViewModel? item)
    {
        // Casting to uint rejects negative and too-large indices in one comparison. For example,
        // -1 becomes 4294967295, which fails the check.
        if (!IsTacticsModalOpen || item is null || (uint)item.SlotIndex >= (uint)DraftPitchSlots.Count)
        {
            return;
        }

        ClickDraftPitchSlot(DraftPitchSlots[item.SlotIndex]);
    }

    /// <summary>
    /// Titulares: selecionar duas vagas troca os atletas entre elas.
    /// Selecionar titular + reserva: enfileira substituição.
    /// </summary>
    [RelayCommand]
    private void ClickDraftPitchSlot(LiveTacticsPitchSlotViewModel? slot)
    {
        // If a bench player is already selected, this click queues a substitution. If another
        // pitch slot is selected, the click swaps the two slots, and clicking the same slot again
        // clears the selection. If nothing is selected, this slot becomes the selection, with a
        // hint that depends on red card, injury and substitutions left in the draft.
        if (!IsTacticsModalOpen || slot is null || (uint)slot.SlotIndex >= (uint)_draftPitchEntries.Count)
        {
            return;
        }

        TacticsModalError = null;
        var entry = _draftPitchEntries[slot.SlotIndex];

        if (_selectedDraftBenchPlayerId is { } benchId)
        {
            TryQueueDraftSubstitution(slot.SlotIndex, benchId);
            return;
        }

        if (_selectedDraftPitchSlotIndex is { } otherSlot)
        {
            if (otherSlot == slot.SlotIndex)
            {
                _selectedDraftPitchSlotIndex = null;
                TacticsModalSelectionHint =
                    "Seleção limpa. Arraste ou clique em dois titulares para trocar de posição, ou selecione um reserva.";
                RebuildTacticsModalCollections();
                return;
            }

            ApplyDraftPitchSlotSwap(otherSlot, slot.SlotIndex);
            return;
        }

        _selectedDraftPitchSlotIndex = slot.SlotIndex;
        TacticsModalSelectionHint = entry.IsSentOff
            ? $"{slot.DisplayName} foi expulso (não pode ser substituído). Clique em outra vaga do campo para reorganizar o time."
            : entry.IsInjured
                ? SubstitutionsRemainingAfterDraft > 0
                    ? $"Selecionado: {slot.DisplayName} ({slot.SlotPositionLabel}, lesionado). Clique em um reserva para substituir ou em outro titular para trocar de posição."
                    : $"Selecionado: {slot.DisplayName} ({slot.SlotPositionLabel}, lesionado). Clique em outro titular para trocar de posição."
                : SubstitutionsRemainingAfterDraft > 0
                    ? $"Selecionado: {slot.DisplayName} ({slot.SlotPositionLabel}). Clique em outro titular para trocar de posição ou em um reserva para substituir."
                    : $"Selecionado: {slot.DisplayName} ({slot.SlotPositionLabel}). Clique em outro titular para trocar de posição.";
        RebuildTacticsModalCollections();
    }
}
