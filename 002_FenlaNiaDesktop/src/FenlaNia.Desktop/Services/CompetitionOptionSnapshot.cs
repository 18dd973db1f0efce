using FenlaNia.Core;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// One competition the planner may choose as a simulation source.
/// </summary>
public sealed record CompetitionOptionSnapshot(
    int CompetitionId,
    string Name,
    CompetitionType Type,
    int DivisionLevel,
    bool IsPlayerCompetition);
