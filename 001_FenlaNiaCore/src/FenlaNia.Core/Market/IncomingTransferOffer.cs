/*
 * Immutable record of one club's bid for another club's player, holding the fee, salary, contract
 * length and fair value.
 */
using FenlaNia.Engine;

namespace FenlaNia.Core.Market;

public sealed record IncomingTransferOffer(
    int BuyerClubId,
    string BuyerClubName,
    int SellerClubId,
    int PlayerId,
    string PlayerName,
    Position PlayerPosition,
    int PlayerOverall,
    long OfferedFee,
    long OfferedMonthlySalary,
    int ContractSeasons,
    long FairValue,
    int RoundNumber);
