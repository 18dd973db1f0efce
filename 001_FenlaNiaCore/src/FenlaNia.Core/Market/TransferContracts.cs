/*
 * Immutable records that carry transfer-market data: a club snapshot with its players, a buyer's
 * offer, the verdict from checking it, and a counter-offer's terms.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Market;

public sealed record MarketClubSnapshot(
    int Id,
    string Name,
    string ShortName,
    int Reputation,
    long Balance,
    int TargetSquadLevel,
    bool IsPlayerControlled,
    Formation Formation,
    long MonthlySponsorAmount,
    long MonthlyTvRightsAmount,
    IReadOnlyList<MarketPlayerSnapshot> Players);

/// <summary>
/// ContractSeasons falls back to 3 when a caller leaves it out.
/// </summary>
public sealed record TransferOffer(
    int BuyerClubId,
    int? SellerClubId,
    int PlayerId,
    long OfferedFee,
    long OfferedMonthlySalary,
    int ContractSeasons = 3);

public sealed record TransferValidationResult(
    bool IsValid,
    TransferRejectionReason Reason,
    string Message)
{
    /// <summary>
    /// A success always pairs the None reason with an empty message, whereas Fail takes both from
    /// its caller.
    /// </summary>
    public static TransferValidationResult Ok() => new(true, TransferRejectionReason.None, string.Empty);
    public static TransferValidationResult Fail(TransferRejectionReason reason, string message) => new(false, reason, message);
}

public sealed record TransferCounterOffer(
    long RequestedFee,
    long RequestedMonthlySalary,
    int ContractSeasons,
    int RemainingRounds,
    bool ExceedsBuyerBalance,
    string Message);
