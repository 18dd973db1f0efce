/*
 * Immutable league-table row with one club's position, season totals and recent form outcomes.
 */
namespace FenlaNia.Core.Competitions;

public sealed record StandingsEntry(
    int Position,
    int ClubId,
    string ClubName,
    int Played,
    int Wins,
    int Draws,
    int Losses,
    int GoalsFor,
    int GoalsAgainst,
    int GoalDifference,
    int Points,
    IReadOnlyList<MatchOutcome> RecentForm);
