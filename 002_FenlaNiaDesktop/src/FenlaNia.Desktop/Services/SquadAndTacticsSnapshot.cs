/*
 * Immutable records carry a career club's identity, colours, season, tactics and squad, plus the
 * outcome of a lineup swap.
 */
using FenlaNia.Core.Seasons;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// As a record it compares by value; the set-piece taker ids may be null, and omitting
/// TrainingFocus gives Equilibrado.
/// </summary>
public sealed record SquadAndTacticsSnapshot(
    ActiveCareerContext Context,
    int ClubId,
    string ClubShortName,
    string PrimaryColor,
    string SecondaryColor,
    int CurrentSeasonNumber,
    string SeasonYearLabel,
    Formation Formation,
    TacticalPosture Posture,
    TacticalStyle Style,
    TacticalIntensity Intensity,
    int? PenaltyTakerId,
    int? FreeKickTakerId,
    int? CornerTakerId,
    IReadOnlyList<SquadPlayerSnapshot> Players,
    WeeklyTrainingFocus TrainingFocus = WeeklyTrainingFocus.Equilibrado);

/// <summary>
/// Snapshot defaults to null, so a result built from only Succeeded and Message carries no
/// snapshot.
/// </summary>
public sealed record LineupSwapResult(
    bool Succeeded,
    string Message,
    SquadAndTacticsSnapshot? Snapshot = null);
