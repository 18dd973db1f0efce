/*
 * Immutable records holding one fixture's match details: the fixture record nests separate home
 * and away goal lists and a key-event timeline alongside club identities and team stats.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// StoppageMinute is kept as its own value beside Minute rather than folded into it.
/// </summary>
public sealed record MatchGoalSummarySnapshot(
    int Minute,
    int StoppageMinute,
    string ScorerName,
    string AssisterName,
    string OriginLabel);

public sealed record MatchTimelineEventSnapshot(
    int Minute,
    int StoppageMinute,
    MatchEventType EventType,
    string BadgeText,
    string ClubAbbreviation,
    bool IsHomeSide,
    string Description)
{
}

/// <summary>
/// IsCup and StageLabel default to false and null, so callers can leave both out when building a
/// fixture.
/// </summary>
public sealed record FixtureMatchDetailSnapshot(
    int FixtureId,
    int RoundNumber,
    string StadiumName,
    int Attendance,
    bool IsDerby,
    ClubVisualIdentity HomeClub,
    ClubVisualIdentity AwayClub,
    int HomeGoals,
    int AwayGoals,
    string ManOfTheMatchName,
    string ManOfTheMatchClubAbbreviation,
    TeamMatchStats HomeStats,
    TeamMatchStats AwayStats,
    IReadOnlyList<MatchGoalSummarySnapshot> HomeGoalsList,
    IReadOnlyList<MatchGoalSummarySnapshot> AwayGoalsList,
    IReadOnlyList<MatchTimelineEventSnapshot> KeyEvents,
    bool IsCup = false,
    string? StageLabel = null);
