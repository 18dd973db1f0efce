/*
 * Forwards each new style, intensity or posture selection to the matching change method, unless a
 * live-tactics sync is in progress or the selection was cleared. Also holds shared border defaults
 * and a per-player draft record for the live tactics modal.
 */
using System;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class LiveMatchViewModel : ObservableObject, IDisposable
{
    private static readonly IBrush DefaultLatestEventBorderBrush = new ImmutableSolidColorBrush(Color.Parse("#10B981"));
    private static readonly Thickness DefaultLatestEventBorderThickness = new(2);

    /// <summary>
    /// Static immutable values shared by every instance; the goal highlight border is 3.5 thick,
    /// heavier than the default 2.
    /// </summary>
    private static readonly Thickness GoalHighlightBorderThickness = new(3.5);

    // ---------------- Live Tactics modal: internal draft types ----------------

    private sealed class DraftPitchEntry
    {
        /// <summary>
        /// Init-only properties fix the player's state when the entry is built; only SlotPosition
        /// and SlotFlank can change afterwards.
        /// </summary>
        public required int PlayerId { get; init; }
        public required string Name { get; init; }
        public required PlayerPosition PrimaryPosition { get; init; }
        public required PlayerPosition? SecondaryPosition { get; init; }
        public required int Overall { get; init; }
        public required int EnergyPercent { get; init; }
        public required double? LiveRating { get; init; }
        public required bool IsSentOff { get; init; }
        public required bool IsInjured { get; init; }
        public required bool HasYellowCard { get; init; }
        public required bool EnteredAsSubstitute { get; init; }
        public required bool IsPendingSubIn { get; init; }

        // Mutable slot state.
        public PlayerPosition SlotPosition { get; set; }
        public FieldFlank SlotFlank { get; set; }
    }

    /// <summary>
    /// Setting the selection while _isSyncingLiveTactics is true, or clearing it to null, applies
    /// nothing.
    /// </summary>
    partial void OnSelectedStyleChoiceChanged(StyleChoiceViewModel? value)
    {
        if (_isSyncingLiveTactics || value is null)
        {
            return;
        }

        ChangeStyle(value.Value);
    }

    /// <summary>
    /// Uses the same guard as the style handler.
    /// </summary>
    partial void OnSelectedIntensityChoiceChanged(IntensityChoiceViewModel? value)
    {
        if (_isSyncingLiveTactics || value is null)
        {
            return;
        }

        ChangeIntensity(value.Value);
    }

    partial void OnSelectedPostureChoiceChanged(PostureChoiceViewModel? value)
    {
        if (_isSyncingLiveTactics || value is null)
        {
            return;
        }

        ChangePosture(value.Value);
    }
}
