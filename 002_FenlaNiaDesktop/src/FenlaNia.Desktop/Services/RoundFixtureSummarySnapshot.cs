using FenlaNia.Core;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Represents the summary of a fixture within a schedule round.
/// </summary>
public sealed record RoundFixtureSummarySnapshot(
    int FixtureId,
    int RoundNumber,
    ClubVisualIdentity HomeClub,
    ClubVisualIdentity AwayClub,
    FixtureStatus Status,
    int? HomeGoals,
    int? AwayGoals,
    bool IsDerby,
    bool IsPlayerMatch,
    int? Attendance,
    string? ManOfTheMatchName,
    int? HomePenaltyGoals = null,
    int? AwayPenaltyGoals = null,
    string? StageLabel = null);
