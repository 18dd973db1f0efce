/*
 * Defines immutable records that carry championship data: a competition's standings, round
 * schedule and top-player leader lists, each leader list made of per-player entries. As records,
 * they compare by value.
 */
using FenlaNia.Core;
using FenlaNia.Engine;
using FenlaNia.Persistence;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// One player's row in a leader list; Rank arrives already set, as nothing here computes it.
/// </summary>
public sealed record LeaderEntrySnapshot(
    int Rank,
    int PlayerId,
    string PlayerName,
    Position Position,
    ClubVisualIdentity Club,
    bool IsPlayerClub,
    int MatchesPlayed,
    int MinutesPlayed,
    int Goals,
    int HeaderGoals,
    int FreeKickGoals,
    int PenaltyGoals,
    int Assists,
    double AverageRating,
    int ManOfTheMatchAwards);

/// <summary>
/// The trailing parameters are optional; omitting Competitions, CupChampionName or
/// CurrentCupStageLabel leaves them null despite their non-nullable types.
/// </summary>
public sealed record ChampionshipSnapshot(
    ActiveCareerContext Context,
    string CompetitionName,
    string SeasonYearLabel,
    int CurrentRound,
    int TotalRounds,
    int RelegationSlots,
    bool IsSeasonFinished,
    IReadOnlyList<StandingsRowSnapshot> Standings,
    IReadOnlyList<RoundScheduleSnapshot> Rounds,
    IReadOnlyList<LeaderEntrySnapshot> TopScorers,
    IReadOnlyList<LeaderEntrySnapshot> TopAssisters,
    IReadOnlyList<LeaderEntrySnapshot> TopRatedPlayers,
    int SelectedCompetitionId = 0,
    CompetitionType SelectedCompetitionType = default,
    int PromotionSlots = 0,
    IReadOnlyList<CompetitionOptionSnapshot> Competitions = null!,
    string CupChampionName = null!,
    bool IsCurrentRoundCup = false,
    string CurrentCupStageLabel = null!);
