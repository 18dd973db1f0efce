/*
 * Holds one squad player with the slot index, lineup slot and position they fill.
 */
using System.Buffers.Binary;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// As a positional record, it is immutable and compares equal by all four values.
/// </summary>
public sealed record ClubInspectionPitchSlotSnapshot(
    int SlotIndex,
    int LineupSlot,
    PlayerPosition SlotPosition,
    SquadPlayerSnapshot Player);
