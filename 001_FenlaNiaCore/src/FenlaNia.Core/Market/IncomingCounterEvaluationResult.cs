namespace FenlaNia.Core.Market;

/// <summary>
/// Resultado da avaliação de contraproposta do clube que RECEBE a proposta inicial.
/// </summary>
public sealed record IncomingCounterEvaluationResult(
    bool Accepted,
    bool Withdrawn,
    long AcceptedOrCounterFee,
    long BuyerMaxBudget,
    int RemainingRounds,
    TransferRejectionReason Reason,
    string Message);
