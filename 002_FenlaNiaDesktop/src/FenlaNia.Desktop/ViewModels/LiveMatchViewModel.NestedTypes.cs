/*
 * Private nested types for the live match view model: a drafted substitution pairing and the kinds
 * of dramatic hold.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class LiveMatchViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Pairs the outgoing player's slot and energy with the incoming player's position, overall and
    /// energy.
    /// </summary>
    private sealed record DraftSubEntry(
        int OutPlayerId,
        string OutName,
        PlayerPosition OutSlotPosition,
        int OutEnergyPercent,
        int InPlayerId,
        string InName,
        PlayerPosition InPrimaryPosition,
        int InOverall,
        int InEnergyPercent,
        DraftPitchEntry OutOriginalEntry);

    private enum DramaticHoldKind
    {
        /// <summary>
        /// Zero, so a default-initialized value reads as no hold.
        /// </summary>
        None = 0,
        PenaltySuspense = 1,
        PenaltyReboundSuspense = 2,
        GoalCelebration = 3,
        PenaltyOutcomeHold = 4,
    }
}
