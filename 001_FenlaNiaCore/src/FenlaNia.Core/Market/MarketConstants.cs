namespace FenlaNia.Core.Market;

public static class MarketConstants
{
    // ── Window ──────────────────────────────────────────────────────────────

    /// Club-to-club transfers open after the opening round (1).
    public const int ClubWindowStartRound = 1;

    /// Club-to-club transfers close after round 18 (winter window).
    public const int ClubWindowEndRound = 18;

    /// Free agents may still acquire until end of round 30.
    public const int FreeAgentDeadlineRound = 30;

    // ── Squad limits ────────────────────────────────────────────────────────

    public const int MinSquadSize = 18;
    public const int MaxSquadSize = 28;
    public const int MinGoalkeepers = 2;
    /// Max share of cash a single signing may consume (desperation rule).
    public const double MaxCashSharePerSigning = 0.60;

    // ── Needs detection ─────────────────────────────────────────────────────

    /// Overall rating below which the club "needs" a starter at that position.
    public const double StarterWeaknessThreshold = 5.0;

    // ── Offer / acceptance tuning ────────────────────────────────────────────

    /// Fee multiplier applied when the seller is a rival within ±2 league ranks.
    public const double RivalryFeeMultiplier = 1.20;

    /// Minimum absolute fee (Permanent) below which the seller refuses outright.
    public const long MinTransferFee = 100_000L;

    /// Minimum loan fee charged by the lending club.
    public const long MinLoanFee = 50_000L;

    // ── Balanced transfer negotiation ────────────────────────────────────

    /// Fee must clear this share of the fair value (role + financial need)
    /// before the Engine personality curve is worth evaluating.
    public const double MinAcceptableFeeFairValueRatio = 0.60;

    /// Lending seller's fair-value floor for loan fees.
    public const double MinLoanFeeFairValueRatio = 0.035;

    public const double SellerComfortableCashMonths = 3.0;
    public const double SellerTightCashMonths = 1.0;
    public const double SellerSevereDebtCashMonths = -3.0;
    public const double SellerTightCashFeeMultiplier = 0.94;
    public const double SellerZeroCashFeeMultiplier = 0.88;
    public const double SellerMinFinancialFeeMultiplier = 0.80;
    public const double SellerPositionSurplusStepDiscount = 0.06;
    public const double SellerMinPositionDepthMultiplier = 0.85;
    public const double SellerPositionShortageStepPremium = 0.08;
    public const double SellerLastPlayerInPositionExtraPremium = 0.10;
    public const double SellerMaxPositionDepthMultiplier = 1.25;

    // ── Contract terms ───────────────────────────────────────────────────────

    public const int DefaultContractLengthSeasons = 3;
    public const int MinContractLengthSeasons = 1;
    public const int MaxContractLengthSeasons = 5;

    // ── Loan offer terms ────────────────────────────────────────────────────

    /// Minimum percentage of wages the loan borrower must pay.
    public const int MinLoanWageSharePercent = 30;
    /// Maximum percentage of wages the loan borrower may pay.
    public const int MaxLoanWageSharePercent = 100;
    /// Default wage-share percentage offered by the borrower.
    public const int DefaultLoanWageSharePercent = 70;

    // ── Negotiation table ────────────────────────────────────────────────────

    /// Maximum negotiation rounds before automatic breakdown.
    public const int MaxNegotiationRounds = 3;

    /// Maximum times a player may dismiss an incoming counter-offer per window.
    /// After this limit, the next counter-offer proceeds to negotiation automatically.
    public const int MaxIncomingCounterAttempts = 2;

    // ── Deterministic RNG domain tags ────────────────────────────────────────

    /// XOR tag mixed into market-generation seeds to keep its RNG stream isolated.
    public const ulong MarketRngDomainTag = 5_566_821_097_645_818_185UL; // deterministic tag

    /// XOR tag mixed into incoming-offer seeds to keep its RNG stream isolated.
    public const ulong IncomingOffersRngDomainTag = 5_282_233_420_830_297_671UL; // deterministic tag
}
