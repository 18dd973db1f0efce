/*
 * Immutable record describing one position's squad shortfall: current and ideal counts, numeric
 * deficit, starter ratings, criticality and a priority score, compared by value.
 */
namespace FenlaNia.Core.Market;

public sealed record ClubSquadNeed(
    Position Position,
    int CurrentCount,
    int IdealCount,
    int NumericDeficit,
    double? WeakestStarterOverall,
    double TeamAverageStarterOverall,
    bool IsCritical,
    double PriorityScore);
