/*
 * Immutable records holding a live match's launch data plus the recent-form and player rows used
 * before kickoff.
 */
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Trailing parameters are optional, so omitting them gives a non-cup fixture with no stage label,
/// the default competition name and Normal difficulty.
/// </summary>
public sealed record LiveMatchLaunchSnapshot(
    string SaveId,
    int FixtureId,
    int RoundNumber,
    int TotalRounds,
    string SeasonYearLabel,
    string StadiumName,
    int PlayerClubId,
    TeamSide PlayerSide,
    ClubVisualIdentity HomeClub,
    ClubVisualIdentity AwayClub,
    MatchSetup MatchSetup,
    bool IsCup = false,
    string? StageLabel = null,
    string CompetitionName = "Brasileirão Série A",
    DifficultyLevel Difficulty = DifficultyLevel.Normal);

/// <summary>
/// Goals are stored from the club's side, with WasHome giving the venue.
/// </summary>
public sealed record PreMatchRecentFormEntry(
    MatchOutcome Outcome,
    string OpponentAbbreviation,
    string OpponentShortName,
    int ClubGoals,
    int OpponentGoals,
    bool WasHome,
    string RoundBadgeLabel);

/// <summary>
/// Keeps the player's own position apart from the assigned slot's position, so the two can differ.
/// </summary>
public sealed record PreMatchPlayerEntry(
    int PlayerId,
    string Name,
    Position PrimaryPosition,
    PlayerPosition AssignedSlotPosition,
    int Overall,
    double Energy,
    int LineupSlot,
    bool IsStarter);
