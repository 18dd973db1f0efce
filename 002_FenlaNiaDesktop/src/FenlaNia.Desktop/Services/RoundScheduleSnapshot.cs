using FenlaNia.Core;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Represents the state of a schedule round.
/// </summary>
/// <param name="RoundNumber">The round number value.</param>
/// <param name="IsCurrentRound">The is current round value.</param>
/// <param name="IsAllCompleted">The is all completed value.</param>
/// <param name="CompletedMatchesCount">The completed matches count value.</param>
/// <param name="Fixtures">The fixtures value.</param>
/// <param name="StageLabel">The stage label value.</param>
public sealed record RoundScheduleSnapshot(
    int RoundNumber,
    bool IsCurrentRound,
    bool IsAllCompleted,
    int CompletedMatchesCount,
    IReadOnlyList<RoundFixtureSummarySnapshot> Fixtures,
    string? StageLabel = null);
