/*
 * Immutable data carrier pairing old and new reputation, sponsor and TV-rights figures with the
 * previous position and two payroll totals.
 */
namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// Being a record, two projections with identical figures compare equal.
/// </summary>
public sealed record NextSeasonFinanceProjection(
    int PreviousPosition,
    int OldReputation,
    int NewReputation,
    long OldMonthlySponsor,
    long NewMonthlySponsor,
    long OldMonthlyTvRights,
    long NewMonthlyTvRights,
    long CurrentMonthlyPayroll,
    long BasePayrollWithoutExpiring
);
