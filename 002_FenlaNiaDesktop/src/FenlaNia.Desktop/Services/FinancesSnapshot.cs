/*
 * Immutable records carry a career's finances for display: a balance, round timing toward
 * closings, monthly income and cost figures, and a list of individual transactions, each with its
 * category and amount.
 */
using FenlaNia.Core;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Positional record, so two transactions with equal fields compare equal by value.
/// </summary>
public sealed record FinancialTransactionSnapshot(
    int Id,
    int RoundNumber,
    FinancialCategory Category,
    string CategoryLabel,
    long Amount,
    string? Description);

public sealed record FinancesSnapshot(
    ActiveCareerContext Context,
    long Balance,
    int CurrentRound,
    int TotalRounds,
    int? NextClosingRound,
    int? RoundsUntilClosing,
    bool IsFinalProportionalClosing,
    long? LastMonthlyNetResult,
    int? LastMonthlyClosingRound,
    long MonthlyPayroll,
    int ActivePlayerCount,
    long MonthlySponsorRevenue,
    long MonthlyTvRightsRevenue,
    long EstimatedMonthlyTicketRevenue,
    long MonthlyMaintenanceExpense,
    long EstimatedMonthlyRevenue,
    long EstimatedMonthlyExpenses,
    IReadOnlyList<FinancialTransactionSnapshot> Transactions);
