/*
 * Immutable records hold a finished match's outcome: final score, per-team stats, events,
 * per-player reports, an optional man-of-the-match id, and a replay package of seed, engine
 * version and commands.
 */
using System.Collections.Immutable;

namespace FenlaNia.Engine.Contracts;

/// <summary>
/// The two shootout goal counts default to null, so callers that have no shootout can omit them.
/// </summary>
public sealed record MatchResult(
    int HomeGoals,
    int AwayGoals,
    TeamMatchStats HomeStats,
    TeamMatchStats AwayStats,
    ImmutableArray<MatchEvent> Events,
    ImmutableArray<PlayerMatchReport> PlayerReports,
    int? ManOfTheMatchPlayerId,
    MatchReplayPackage Replay,
    int? HomePenaltyShootoutGoals = null,
    int? AwayPenaltyShootoutGoals = null);

public sealed record PlayerMatchReport(
    int PlayerId,
    string Name,
    TeamSide Side,
    PlayerPosition Position,
    int MinutesPlayed,
    double FinalEnergy,
    int Goals,
    int Assists,
    int ShotsOnTarget,
    int Saves,
    int YellowCards,
    bool RedCard,
    InjurySeverity InjurySeverity,
    int InjuryRounds,
    double Rating,
    bool IsManOfTheMatch);

public sealed record MatchReplayPackage(
    ulong MatchSeed,
    string EngineVersion,
    ImmutableArray<MatchCommand> Commands);
