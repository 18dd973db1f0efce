/*
 * Immutable records carry the finance engine's data: difficulty multipliers, ticket-sale inputs
 * and results, and monthly-closing inputs and results.
 */
namespace FenlaNia.Core.Finance;

public sealed record DifficultyModifiers(
    double InitialCashMultiplier,
    double RevenueMultiplier,
    double WageMultiplier);

public sealed record TicketSalesInput(
    int StadiumCapacity,
    int HomeReputation,
    int HomePosition,
    int AwayReputation,
    int TotalClubs,
    bool IsDerby,
    bool IsPlayerControlled,
    DifficultyLevel Difficulty);

public sealed record TicketSalesResult(
    int Attendance,
    double OccupancyRate,
    long AverageTicketPrice,
    long GrossRevenue);

/// <summary>
/// PeriodFactor falls back to 1.0 when a caller omits it.
/// </summary>
public sealed record MonthlyClosingInput(
    int ClubId,
    int Reputation,
    long MonthlySponsorAmount,
    long MonthlyTvRightsAmount,
    long TotalMonthlyWages,
    bool IsPlayerControlled,
    DifficultyLevel Difficulty,
    double PeriodFactor = 1.0);

public sealed record MonthlyClosingResult(
    int ClubId,
    double PeriodFactor,
    long SponsorshipRevenue,
    long TvRightsRevenue,
    long WagesExpense,
    long MaintenanceExpense)
{
    /// <summary>
    /// Totals are computed on each access rather than stored.
    /// </summary>
    public long TotalRevenue => SponsorshipRevenue + TvRightsRevenue;

    public long TotalExpense => WagesExpense + MaintenanceExpense;

    /// <summary>
    /// Example: sponsorship 500 plus TV 300 gives 800; wages 600 plus maintenance 100 gives 700;
    /// net is 100, and it goes negative when expenses exceed revenue.
    /// </summary>
    public long NetResult => TotalRevenue - TotalExpense;
}
