/*
 * Two immutable positional records carry data for a youth intake: one holds a club's settings and
 * squad state as input, the other describes a player tied to a club.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Seasons;

/// <summary>
/// Record equality compares every field by value; the last two parameters are optional, so callers
/// may leave out foot and full name.
/// </summary>
public sealed record YouthIntakePlayer(
    int ClubId,
    string Name,
    int Age,
    int HeightCm,
    Position PrimaryPosition,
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
    int PotentialStars,
    bool IsWonderkid,
    long MonthlySalary,
    long MarketValue,
    int ContractEndSeason,
    PreferredFoot PreferredFoot = default,
    string FullName = "");

/// <summary>
/// Position counts and existing names are exposed through read-only interfaces, which offer no
/// methods for changing them.
/// </summary>
public sealed record YouthIntakeClubInput(
    int ClubId,
    int TargetSquadLevel,
    int Reputation,
    bool IsPlayerControlled,
    DifficultyLevel Difficulty,
    int RetirementsCount,
    int ActivePlayersAfterDepartures,
    IReadOnlyDictionary<Position, int> PositionCountsAfterDepartures,
    IReadOnlySet<string> ExistingNames);
