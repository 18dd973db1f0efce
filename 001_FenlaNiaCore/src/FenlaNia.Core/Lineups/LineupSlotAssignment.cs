/*
 * Immutable record pairing a lineup slot's index and position with its assigned candidate and
 * effective score.
 */
namespace FenlaNia.Core.Lineups;

public sealed record LineupSlotAssignment(
    int SlotIndex,
    Position SlotPosition,
    LineupCandidate Player,
    double EffectiveScore);
