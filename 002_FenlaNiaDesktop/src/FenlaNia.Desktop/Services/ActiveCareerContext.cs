using FenlaNia.Persistence;

namespace FenlaNia.Desktop.Services;

/// <summary>Opponent + matchup metadata for the next-match banner.</summary>
public sealed record NextMatchBanner(
    int OpponentClubId,
    string OpponentShortName,
    string OpponentAbbreviation,
    string OpponentPrimaryColor,
    string OpponentSecondaryColor,
    string OpponentCrestFile,
    bool IsHome,
    bool IsDerby);

/// <summary>Snapshot of the player's current career state.</summary>
public sealed record ActiveCareerContext(
    CareerSaveSummary Summary,
    string ClubFullName,
    string ClubShortName,
    string StadiumName,
    int StadiumCapacity,
    long ClubBalance,
    int SquadCount,
    int TotalRounds,
    int UnreadNewsCount,
    NextMatchBanner NextMatch,
    int LeagueTotalRounds = 38,
    int CurrentLeagueRound = 1,
    bool IsCurrentRoundCup = false,
    string? CurrentCupStageLabel = null);
