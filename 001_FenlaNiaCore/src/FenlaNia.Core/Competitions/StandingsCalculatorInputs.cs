/*
 * Immutable positional records holding a club's id and name, and one played match's home and away
 * club ids with their goals.
 */
namespace FenlaNia.Core.Competitions;

public sealed record StandingsClub(int ClubId, string ClubName);

public sealed record PlayedMatchResult(int HomeClubId, int AwayClubId, int HomeGoals, int AwayGoals);
