/*
 * Immutable per-player season statistics paired with club identifiers and an IsPlayerClub flag.
 */
using FenlaNia.Core;

namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// As a record, two summaries with equal field values compare equal.
/// </summary>
public sealed record SeasonIndividualAwardSummary(
    int PlayerId,
    string PlayerName,
    Position Position,
    int ClubId,
    string ClubShortName,
    string ClubAbbreviation,
    int MatchesPlayed,
    int Goals,
    int Assists,
    double AverageRating,
    int ManOfTheMatchAwards,
    bool IsPlayerClub);
