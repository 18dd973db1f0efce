/*
 * Positional record holding the values used to start a career.
 */
using FenlaNia.Core;
using FenlaNia.Core.Packs;
using FenlaNia.Core.Squads;

namespace FenlaNia.Persistence;

/// <summary>
/// Only name, manager, club id and seed are required; omitted arguments default to Normal
/// difficulty, sacking allowed, null save id and custom club, and Real squads.
/// </summary>
public sealed record NewCareerOptions(
    string CareerName,
    string ManagerName,
    int PlayerClubId,
    ulong CareerSeed,
    DifficultyLevel Difficulty = DifficultyLevel.Normal,
    bool AllowSacking = true,
    string? SaveId = null,
    CustomClubOptions? CustomClub = null,
    SquadMode SquadMode = SquadMode.Real);
