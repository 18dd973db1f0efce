/*
 * Immutable record of a club job offer: identity, names, colours, division, reputation, monthly
 * wage budget, objective and reason.
 */
namespace FenlaNia.Core.Seasons;

public sealed record ClubJobOffer(
    int ClubId,
    string ClubName,
    string ClubShortName,
    string Abbreviation,
    string PrimaryColor,
    string SecondaryColor,
    int DivisionLevel,
    int Reputation,
    long MonthlyWageBudget,
    string ObjectiveDescription,
    string Reason);
