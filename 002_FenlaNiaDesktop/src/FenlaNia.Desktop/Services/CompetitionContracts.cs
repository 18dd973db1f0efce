/*
 * Immutable league table row handed to the desktop layer, compared by value.
 */
using FenlaNia.Core;
using FenlaNia.Core.Competitions;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// GoalDifference is stored as given, not computed from the goal totals.
/// </summary>
public sealed record StandingsRowSnapshot(
    int Position,
    ClubVisualIdentity Club,
    int Played,
    int Wins,
    int Draws,
    int Losses,
    int GoalsFor,
    int GoalsAgainst,
    int GoalDifference,
    int Points,
    IReadOnlyList<MatchOutcome> RecentForm,
    bool IsPlayerClub,
    StandingsZoneKind Zone);
