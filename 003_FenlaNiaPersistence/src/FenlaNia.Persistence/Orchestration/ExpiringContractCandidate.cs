/*
 * Carries one player's current contract pay next to proposed renewal pay, length, end season and a
 * renew recommendation.
 */
using FenlaNia.Core;


namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// As a positional record, it compares by value and its properties are init-only.
/// </summary>
public sealed record ExpiringContractCandidate(
    int PlayerId,
    string PlayerName,
    Position Position,
    int NewAge,
    int NewOverall,
    int Potential,
    long CurrentMonthlySalary,
    long RenewalMonthlySalary,
    int RenewalSeasons,
    int NewContractEndSeason,
    bool RecommendedRenew
);
