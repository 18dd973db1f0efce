/*
 * Immutable outcome of evaluating a renewal: acceptance, rejection reason, message, requested
 * salary and an allowed season range, with the counter-offer defaulting to null when not supplied.
 */
namespace FenlaNia.Core.Market;

public sealed record ContractRenewalEvaluationResult(
    bool Accepted,
    TransferRejectionReason Reason,
    string Message,
    long RequestedMonthlySalary,
    int MinRequestedSeasons,
    int MaxRequestedSeasons,
    ContractRenewalCounterOffer? CounterOffer = null);
