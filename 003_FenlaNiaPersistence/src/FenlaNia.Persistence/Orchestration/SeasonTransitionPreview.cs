using FenlaNia.Core.Seasons;

namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// Immutable snapshot used by the season-transition UI and narrative.
/// Computed read-only from the just-closed competition.
/// </summary>
public sealed record SeasonTransitionPreview(
    int FinishedSeasonNumber,
    string FinishedSeasonYearLabel,
    int NextSeasonNumber,
    string NextSeasonYearLabel,
    string CompetitionName,
    // Player club summary
    int PlayerClubId,
    string PlayerClubShortName,
    int PlayerFinalPosition,
    int PlayerPoints,
    int PlayerWins,
    int PlayerDraws,
    int PlayerLosses,
    int PlayerGoalDifference,
    long PlayerPrizeAmount,
    bool IsPlayerChampion,
    // League-wide extremes
    SeasonPodiumClubSummary Champion,
    IReadOnlyList<SeasonPodiumClubSummary> Podium,
    SeasonIndividualAwardSummary TopScorer,
    SeasonIndividualAwardSummary PlayerOfTheSeason,
    // Player's squad narrative
    IReadOnlyList<PlayerDevelopmentOutcome> PlayerClubDevelopments,
    IReadOnlyList<PlayerDevelopmentOutcome> PlayerClubRetirements,
    int TotalLeagueRetirements,
    IReadOnlyList<YouthIntakePlayer> PlayerClubYouthIntake,
    // Squad state after the transition
    IReadOnlyList<ExpiringContractCandidate> ExpiringContracts,
    int RemainingSquadWithoutExpiring,
    int RemainingGoalkeepersWithoutExpiring,
    // Narrative-first finance preview
    NextSeasonFinanceProjection FinanceProjection,
    // Relegation impact
    int PlayerOldDivisionLevel = 1,
    int PlayerNewDivisionLevel = 1,
    bool PlayerWasPromoted = false,
    bool PlayerWasRelegated = false,
    int ReturnedLoansCount = 0);
