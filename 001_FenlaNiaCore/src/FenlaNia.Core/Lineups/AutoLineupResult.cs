/*
 * Holds an auto-picked lineup: formation, slotted starters, bench, and flags for full eleven and
 * goalkeeper.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Lineups;

public sealed record AutoLineupResult(
    Formation Formation,
    IReadOnlyList<LineupSlotAssignment> Starters,
    IReadOnlyList<LineupCandidate> Bench,
    bool HasFullEleven,
    bool HasGoalkeeperInGoal);
