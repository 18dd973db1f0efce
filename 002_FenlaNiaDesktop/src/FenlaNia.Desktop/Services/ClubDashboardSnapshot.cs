using FenlaNia.Core;
using FenlaNia.Core.Competitions;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Read-only snapshot for the desktop Clube hub: context, next challenge, standings, form, finances, news, and optional board status.
/// </summary>
public sealed record ClubDashboardSnapshot(
    ActiveCareerContext Context,
    NextChallengeSnapshot NextChallenge,
    IReadOnlyList<StandingsRowSnapshot> MiniStandings,
    int PlayerPosition,
    int PlayerPoints,
    int PlayerPlayed,
    IReadOnlyList<MatchOutcome> PlayerRecentForm,
    FinanceMarketSnapshot FinanceAndMarket,
    IReadOnlyList<NewsHeadlineSnapshot> RecentNews,
    BoardStatusSnapshot? BoardStatus = null);

/// <summary>
/// Board objective, confidence and pending job offers for the club hub.
/// </summary>
public sealed record BoardStatusSnapshot(
    FenlaNia.Core.Seasons.BoardObjectiveType ObjectiveType,
    string ObjectiveTitle,
    string ObjectiveDescription,
    int TargetMaxPosition,
    int CurrentPosition,
    int ConfidencePercent,
    string ConfidenceStatusLabel,
    bool AllowSacking,
    bool IsSacked,
    bool SackingRisk,
    IReadOnlyList<FenlaNia.Core.Seasons.ClubJobOffer> PendingJobOffers);
