/*
 * Four immutable records bundle a career market action's result: a success flag, the matching
 * evaluation, and nullable follow-up data such as a news draft.
 */
using FenlaNia.Core.Market;
using FenlaNia.Core.News;

namespace FenlaNia.Persistence.Market;

public sealed record CareerTransferOutcome(
    bool Succeeded,
    OfferEvaluationResult Evaluation,
    ExecutedTransferRecord? ExecutedTransfer,
    NewsDraft? GeneratedNews);

public sealed record CareerLoanOutcome(
    bool Succeeded,
    LoanEvaluationResult Evaluation,
    ExecutedTransferRecord? ExecutedTransfer,
    NewsDraft? GeneratedNews);

public sealed record CareerIncomingCounterOutcome(
    bool Succeeded,
    IncomingCounterEvaluationResult Evaluation,
    ExecutedTransferRecord? ExecutedTransfer,
    NewsDraft? GeneratedNews);

/// <summary>
/// Renewal carries a nullable new monthly salary and contract end season instead of a transfer
/// record.
/// </summary>
public sealed record CareerContractRenewalOutcome(
    bool Succeeded,
    ContractRenewalEvaluationResult Evaluation,
    long? NewMonthlySalary,
    int? NewContractEndSeason,
    NewsDraft? GeneratedNews);
