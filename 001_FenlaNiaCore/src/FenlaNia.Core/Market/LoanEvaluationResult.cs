namespace FenlaNia.Core.Market;

/// <summary>Proposta de empréstimo do clube de origem para o clube de destino.</summary>
public sealed record LoanOffer(
    int BorrowerClubId,
    int OriginClubId,
    int PlayerId,
    long LoanFee,
    int WageSharePercent,
    int LoanEndSeason);

/// <summary>Contraproposta do clube de origem para uma solicitação de empréstimo.</summary>
public sealed record LoanCounterOffer(
    long RequestedLoanFee,
    int RequestedWageSharePercent,
    int RemainingRounds,
    bool ExceedsBuyerBalance,
    string Message);

/// <summary>Resultado da avaliação de uma proposta de empréstimo pelo clube de origem.</summary>
public sealed record LoanEvaluationResult(
    bool Accepted,
    TransferRejectionReason Reason,
    string Message,
    long MinimumLoanFee,
    int MinimumWageSharePercent,
    bool PlayerWillingToJoin,
    bool IsRivalry,
    LoanCounterOffer? CounterOffer = null);
