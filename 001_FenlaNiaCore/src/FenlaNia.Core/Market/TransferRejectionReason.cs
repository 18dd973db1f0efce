namespace FenlaNia.Core.Market;

public enum TransferRejectionReason
{
    None,
    ClubWindowClosed,
    FreeAgentWindowClosed,
    PlayerRetired,
    SameClub,
    PlayerNotOwnedBySeller,
    InvalidFee,
    InvalidSalary,
    InvalidContractLength,
    InsufficientFunds,
    BuyerSquadFull,
    SellerSquadMinimumReached,
    SellerGoalkeeperMinimumReached,
    FeeTooLow,
    PlayerRefusedClub,
    SalaryTooLow,
    PlayerOnLoan,
    PlayerNotAvailableForLoan,
    RivalRefusedLoan,
    InvalidWageShare,
    /// Wage-share offered is below the seller's minimum for this player.
    WageShareTooLow,
    /// Negotiation session has expired (exceeded MaxNegotiationRounds).
    NegotiationBrokenDown,
    /// User's offer is too low to warrant negotiation (below player's walk-away floor).
    OfferTooLowToNegotiate,
    /// Contract extension refused (not much point reaching its renewal phase).
    ContractNotExtended,
}
