/*
 * Immutable per-player view of in-match state that RuntimePlayerState.ToLiveState builds;
 * LiveRating holds the configured base rating for players who never participated, and SlotFlank
 * defaults to Centro.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Simulation;

public sealed record LivePlayerState(
    int PlayerId,
    string Name,
    TeamSide Side,
    PlayerPosition PrimaryPosition,
    PlayerPosition SlotPosition,
    bool IsOnPitch,
    bool IsSentOff,
    bool WasSubstitutedOut,
    int MinutesPlayed,
    double CurrentEnergy,
    double Morale,
    int Goals,
    int Assists,
    int ShotsOnTarget,
    int Saves,
    int YellowCards,
    bool RedCard,
    InjurySeverity InjurySeverity,
    int InjuryRounds,
    double LiveRating,
    FieldFlank SlotFlank = FieldFlank.Centro);
