/*
 * Immutable positional record grouping a save's id, file path, career and club display fields,
 * seed, engine and schema versions, settings, season progress and UTC timestamps.
 */
using System;
using FenlaNia.Core;
using FenlaNia.Core.Squads;

namespace FenlaNia.Persistence;

/// <summary>
/// SquadMode is the only optional parameter, so callers that omit it get Real.
/// </summary>
public sealed record CareerSaveSummary(
    string SaveId,
    string FilePath,
    string CareerName,
    string ManagerName,
    int PlayerClubId,
    string PlayerClubName,
    string PlayerClubAbbreviation,
    string PlayerClubPrimaryColor,
    string PlayerClubSecondaryColor,
    string PlayerClubCrestFile,
    ulong CareerSeed,
    string EngineVersion,
    int SchemaVersion,
    DifficultyLevel Difficulty,
    bool AllowSacking,
    int CurrentSeasonNumber,
    string CurrentSeasonYearLabel,
    int CurrentRound,
    CareerPhase Phase,
    DateTime CreatedAtUtc,
    DateTime LastSavedAtUtc,
    SquadMode SquadMode = SquadMode.Real);
