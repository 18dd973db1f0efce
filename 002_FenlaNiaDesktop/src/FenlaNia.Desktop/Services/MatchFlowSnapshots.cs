
/*
 * Immutable records bundle match data: one before kickoff, with launch data, competition, stadium
 * and both teams, and one after a round, with attendance, ticket revenue and the other fixtures'
 * scores, each entry a fixture summary.
 */
namespace FenlaNia.Desktop.Services;

public sealed record PreMatchSnapshot(
    LiveMatchLaunchSnapshot Launch,
    string CompetitionName,
    string RoundOrStageLabel,
    string StadiumName,
    bool IsDerby,
    bool IsCup,
    PreMatchTeamSnapshot HomeTeam,
    PreMatchTeamSnapshot AwayTeam);

/// <summary>
/// Scoreline of one fixture, used as an element of PostMatchRoundSnapshot.OtherFixtures.
/// </summary>
public sealed record PostMatchFixtureSummarySnapshot(
    int FixtureId,
    ClubVisualIdentity HomeClub,
    ClubVisualIdentity AwayClub,
    int HomeGoals,
    int AwayGoals,
    bool IsDerby,
    bool IsPlayerMatch);

/// <summary>
/// IsCup and StageLabel are optional, defaulting to false and null, so callers may omit them.
/// </summary>
public sealed record PostMatchRoundSnapshot(
    int RoundNumber,
    int TotalRounds,
    string StadiumName,
    int Attendance,
    long TicketRevenue,
    bool IsDerby,
    bool WasMonthlyClosing,
    double? MonthlyClosingFactor,
    bool WasSeasonFinalRound,
    ClubVisualIdentity HomeClub,
    ClubVisualIdentity AwayClub,
    IReadOnlyList<PostMatchFixtureSummarySnapshot> OtherFixtures,
    bool IsCup = false,
    string? StageLabel = null);
