namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// Output of <see cref="SeasonTransitionOrchestrator.ExecuteNewSeasonAsync"/>.
/// Carries everything the upcoming reports screens will need without requiring
/// further DB queries: the closing-season standings, what actually happened to
/// the player, retirement / youth-promotion totals across all clubs, and the
/// summary of what was generated for the new season.
/// </summary>
/// <param name="FinishedSeasonNumber">SlotNumber of the season that just ended.</param>
/// <param name="FinishedSeasonYearLabel">Era label of the finished season (e.g. "1968/1969").</param>
/// <param name="NewSeasonNumber">SlotNumber of the season that just opened.</param>
/// <param name="NewSeasonYearLabel">Era label of the new season.</param>
/// <param name="ChampionClubId">Id of the league winner.</param>
/// <param name="ChampionClubName">Name of the league winner.</param>
/// <param name="PlayerFinalPosition">Player's <c>finalPosition</c> at the end of the season.</param>
/// <param name="PlayerPrizeAmount">Prize actually credited to the player's bank.</param>
/// <param name="TotalLeagueRetirements">Sum of squad retirements across all 22 clubs of the league.</param>
/// <param name="TotalLeagueYouthPromoted">Sum of <c>[Ranking]=0</c> promotions across all 22 clubs.</param>
/// <param name="PlayerClubRenewedCount">Players whose contract was renewed at the player's club.</param>
/// <param name="PlayerClubReleasedCount">Players released (free agents) at the player's club.</param>
/// <param name="PlayerClubYouthPromotedCount">Youth promoted at the player's club from [Ranking]=0.</param>
/// <param name="PlayerClubWonderkidsCount">How many wonderkids were injected at the player's club.</param>
/// <param name="NewPlayerMonthlySponsor">Recomputed monthly sponsor for the new season, capped at the ERA0-to-ERA3 envelope.</param>
/// <param name="NewPlayerMonthlyTvRights">Recomputed monthly TV rights, same envelope.</param>
/// <param name="GeneratedFixturesCount">Number of fixtures generated for the new season.</param>
/// <param name="PreTransitionBackupPath">Path of the .db backup written by <c>SaveGameManager.BackupAsync</c> before any destructive step.</param>
public sealed record SeasonTransitionResult(
    int FinishedSeasonNumber,
    string FinishedSeasonYearLabel,
    int NewSeasonNumber,
    string NewSeasonYearLabel,
    int ChampionClubId,
    string ChampionClubName,
    int PlayerFinalPosition,
    long PlayerPrizeAmount,
    int TotalLeagueRetirements,
    int TotalLeagueYouthPromoted,
    int PlayerClubRenewedCount,
    int PlayerClubReleasedCount,
    int PlayerClubYouthPromotedCount,
    int PlayerClubWonderkidsCount,
    long NewPlayerMonthlySponsor,
    long NewPlayerMonthlyTvRights,
    int GeneratedFixturesCount,
    string PreTransitionBackupPath,
    // Division accountability for the player's new season.
    int PlayerOldDivisionLevel = 1,
    int PlayerNewDivisionLevel = 1,
    bool PlayerWasPromoted = false,
    bool PlayerWasRelegated = false,
    // Loan book-keeping: N players that came back from their loans at the
    // player's club at the close of the old season.
    int ReturnedLoansCount = 0);
