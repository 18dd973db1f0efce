/*
 * Immutable record of one executed player transfer: when it happened, which player, between which
 * clubs, and its money terms.
 */
using FenlaNia.Engine;

namespace FenlaNia.Core.Market;

/// <summary>
/// Kind defaults to Permanent and the loan fields default to null or zero, so a caller building a
/// permanent transfer may leave them out.
/// </summary>
public sealed record ExecutedTransferRecord(
    int SeasonNumber,
    int RoundNumber,
    int PlayerId,
    string PlayerName,
    Position PlayerPosition,
    int PlayerOverall,
    int? FromClubId,
    string FromClubName,
    int ToClubId,
    string ToClubName,
    long Fee,
    long MonthlySalary,
    int ContractEndSeason,
    long FairValueAtTransfer,
    TransferKind Kind = TransferKind.Permanent,
    int? LoanOriginClubId = null,
    int? LoanEndSeason = null,
    int LoanWageSharePercent = 0);
