namespace FenlaNia.Core.Market;

/// <summary>Resultado da avaliação de uma proposta de transferência pelo clube vendedor.</summary>
public sealed record OfferEvaluationResult(
    bool Accepted,
    TransferRejectionReason Reason,
    string Message,
    long FairValue,
    long MinimumAcceptableFee,
    long RequestedSalary,
    bool PlayerWillingToJoin,
    bool IsRivalry,
    TransferCounterOffer? CounterOffer = null);
