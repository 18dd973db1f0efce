/*
 * Mutable per-player match state that starts from a PlayerSnapshot, is updated during simulation
 * and is then projected outward. ToPitchState feeds the pitch lineup that RuntimeTeamState builds,
 * ToLiveState produces in-progress views and ToFinalReport the end-of-match report. Both reports
 * compute the rating through PlayerRatingCalculator from the counters kept here plus team-level
 * clean sheet and goal difference. Counters such as HardSaves, PenaltiesSaved and GoalsConceded
 * leave this class only through that rating.
 */
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Simulation;

internal sealed class RuntimePlayerState
{
    /// <summary>
    /// Slot position, energy and morale are copied from the snapshot as starting values, and only
    /// these copies change during the match. Bench players are built with isStarter false, so they
    /// start off the pitch.
    /// </summary>
    public RuntimePlayerState(PlayerSnapshot snapshot, TeamSide side, bool isStarter, FieldFlank slotFlank = FieldFlank.Centro)
    {
        Snapshot = snapshot;
        Side = side;
        SlotPosition = snapshot.AssignedSlotPosition;
        SlotFlank = slotFlank;
        IsOnPitch = isStarter;
        StartedMatch = isStarter;
        CurrentEnergy = snapshot.InitialEnergy;
        Morale = snapshot.Morale;
    }

    public PlayerSnapshot Snapshot { get; }

    public TeamSide Side { get; }
    /// <summary>
    /// Fixed at construction, unlike IsOnPitch, so it still marks a starter after that player is
    /// substituted out or sent off.
    /// </summary>
    public bool StartedMatch { get; }
    public PlayerPosition SlotPosition { get; set; }
    public FieldFlank SlotFlank { get; set; }
    public bool IsOnPitch { get; set; }
    public bool IsSentOff { get; set; }
    public bool WasSubstitutedOut { get; set; }
    public bool EnteredAsSubstitute { get; set; }
    public int MinutesPlayed { get; set; }
    public double CurrentEnergy { get; set; }
    public double Morale { get; set; }

    public int Goals { get; set; }
    public int Assists { get; set; }
    public int ShotsOnTarget { get; set; }
    public int Saves { get; set; }
    public int HardSaves { get; set; }
    public int PenaltiesSaved { get; set; }
    public int GoalsConceded { get; set; }
    public int PenaltiesMissed { get; set; }
    public int BuildupErrorsLeadingToGoal { get; set; }
    public int YellowCards { get; set; }
    public bool RedCard { get; set; }
    public InjurySeverity InjurySeverity { get; set; }
    public int InjuryRounds { get; set; }

    /// <summary>
    /// A starter, a substitute who came on, or anyone with minutes counts; a bench player who never
    /// entered has none of these.
    /// </summary>
    public bool Participated => StartedMatch || EnteredAsSubstitute || MinutesPlayed > 0;
    /// <summary>
    /// A sent-off player can still have IsOnPitch set, so this is the flag to use when picking
    /// players who can act.
    /// </summary>
    public bool IsActiveOnPitch => IsOnPitch && !IsSentOff;

    public PitchPlayerState ToPitchState()
    {
        // Uses the current SlotPosition, which can differ from the snapshot's assigned slot once
        // it has been changed.
        return new PitchPlayerState(Snapshot, SlotPosition, CurrentEnergy, Morale, IsSentOff);
    }

    public double CalculateRating(bool teamCleanSheet, int teamGoalDifference, BalanceConfig balance)
    {
        return PlayerRatingCalculator.Calculate(
            new PlayerRatingInput(
                Snapshot.PlayerId,
                Side,
                SlotPosition,
                MinutesPlayed,
                Goals,
                Assists,
                ShotsOnTarget,
                Saves,
                HardSaves,
                PenaltiesSaved,
                PenaltiesMissed,
                GoalsConceded,
                BuildupErrorsLeadingToGoal,
                YellowCards,
                RedCard,
                teamCleanSheet,
                teamGoalDifference),
            balance);
    }

    public LivePlayerState ToLiveState(bool teamCleanSheet, int teamGoalDifference, BalanceConfig balance)
    {
        return new LivePlayerState(
            Snapshot.PlayerId,
            Snapshot.Name,
            Side,
            Snapshot.PrimaryPosition,
            SlotPosition,
            IsOnPitch,
            IsSentOff,
            WasSubstitutedOut,
            MinutesPlayed,
            CurrentEnergy,
            Morale,
            Goals,
            Assists,
            ShotsOnTarget,
            Saves,
            YellowCards,
            RedCard,
            InjurySeverity,
            InjuryRounds,
            Participated ? CalculateRating(teamCleanSheet, teamGoalDifference, balance) : balance.RatingBase,
            SlotFlank);
    }

    public PlayerMatchReport ToFinalReport(bool teamCleanSheet, int teamGoalDifference, BalanceConfig balance, bool isManOfTheMatch)
    {
        return new PlayerMatchReport(
            Snapshot.PlayerId,
            Snapshot.Name,
            Side,
            SlotPosition,
            MinutesPlayed,
            Math.Round(CurrentEnergy, 2, MidpointRounding.AwayFromZero),
            Goals,
            Assists,
            ShotsOnTarget,
            Saves,
            YellowCards,
            RedCard,
            InjurySeverity,
            InjuryRounds,
            CalculateRating(teamCleanSheet, teamGoalDifference, balance),
            isManOfTheMatch);
    }
}
