/*
 * Immutable finance and transfer-window snapshot for the desktop layer.
 */
using FenlaNia.Core;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// NextClosingRound and RoundsUntilClosing are nullable, unlike the other round fields.
/// </summary>
public sealed record FinanceMarketSnapshot(
    long Balance,
    int CurrentRound,
    int TotalRounds,
    int? NextClosingRound,
    int? RoundsUntilClosing,
    bool IsFinalProportionalClosing,
    long EstimatedMonthlyRevenue,
    long EstimatedMonthlyExpenses,
    TransferWindowStatusKind WindowKind,
    string WindowBadgeText,
    string WindowDetailText);
