/*
 * Immutable proposal from one club to one player, giving the offered monthly salary and the new
 * contract length in seasons.
 */
namespace FenlaNia.Core.Market;

public sealed record ContractRenewalOffer(
    int ClubId,
    int PlayerId,
    long OfferedMonthlySalary,
    int NewContractSeasons);
