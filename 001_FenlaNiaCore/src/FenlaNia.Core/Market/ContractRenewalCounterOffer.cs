/*
 * Immutable counter-proposal carrying the requested monthly salary and seasons, the rounds
 * remaining, and a message.
 */
namespace FenlaNia.Core.Market;

public sealed record ContractRenewalCounterOffer(
    long RequestedMonthlySalary,
    int RequestedSeasons,
    int RemainingRounds,
    string Message);
