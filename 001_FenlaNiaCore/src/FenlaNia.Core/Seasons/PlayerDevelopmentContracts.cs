/*
 * Immutable records carry one player's state into a season development step and carry the results
 * out. The input adds match statistics, salary and contract end. The outcome pairs old and new age
 * and overall with a retirement flag.
 */
using System.Collections.Immutable;
using FenlaNia.Engine;

namespace FenlaNia.Core.Seasons;

/// <summary>
/// ClubId is nullable, so a player without a club can still be passed in.
/// </summary>
public sealed record PlayerDevelopmentInput(
    int PlayerId,
    string Name,
    int? ClubId,
    Position PrimaryPosition,
    int Age,
    int HeightCm,
    int Velocity,
    int Finishing,
    int Passing,
    int Technique,
    int Defense,
    int Strength,
    int Stamina,
    int Goalkeeping,
    int Overall,
    int Potential,
    int MatchesPlayed,
    int MinutesPlayed,
    double AverageRating,
    long MonthlySalary,
    int ContractEndSeason);

public sealed record PlayerDevelopmentOutcome(
    int PlayerId,
    string Name,
    int? ClubId,
    Position PrimaryPosition,
    int OldAge,
    int NewAge,
    bool IsRetiring,
    int OldOverall,
    int NewOverall,
    int OverallDelta,
    int Velocity,
    int Finishing,
    int Passing,
    int Technique,
    int Defense,
    int Strength,
    int Stamina,
    int Goalkeeping,
    int Potential);
