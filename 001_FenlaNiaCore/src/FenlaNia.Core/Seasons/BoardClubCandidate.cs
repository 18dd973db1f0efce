/*
 * Immutable positional record grouping one club's identity, colours, division placement,
 * reputation, squad target and monthly wage budget as one value.
 */
namespace FenlaNia.Core.Seasons;

public sealed record BoardClubCandidate(
    int ClubId,
    string ClubName,
    string ClubShortName,
    string Abbreviation,
    string PrimaryColor,
    string SecondaryColor,
    int DivisionLevel,
    int Reputation,
    int TargetSquadLevel,
    int CurrentPosition,
    int TotalClubsInDivision,
    long MonthlyWageBudget);
