/*
 * Builds an immutable row for one bench player on the live tactics screen, working out all display
 * state in the constructor. Three blocking flags decide whether the row can be selected: already
 * substituted out, queued to enter, or substitution quota exhausted. That decision in turn
 * controls selection, the drag key and the row opacity. Position colours come from
 * SquadFormationLayout by primary position, except for substituted-out players, who get fixed
 * colours.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed class LiveTacticsBenchPlayerViewModel
{
    /// <summary>
    /// A drag key is this prefix plus the invariant-culture player id, e.g. player 17 gives
    /// "bench-player:17".
    /// </summary>
    public const string DragKeyPrefix = "bench-player:";

    public LiveTacticsBenchPlayerViewModel(
        int playerId,
        string name,
        PlayerPosition primaryPosition,
        int overall,
        int energyPercent,
        bool isAlreadySubstitutedOut,
        bool isQueuedToEnter,
        bool isQuotaExhausted,
        bool isSelected)
    {
        PlayerId = playerId;
        Name = name;
        ShortName = SquadFormationLayout.FormatShortPlayerName(name);
        PrimaryPosition = primaryPosition;
        PositionCode = primaryPosition.ToString();
        Overall = overall;
        EnergyPercent = Math.Clamp(energyPercent, 0, 100);
        EnergyText = $"{EnergyPercent}%";
        IsAlreadySubstitutedOut = isAlreadySubstitutedOut;
        IsQueuedToEnter = isQueuedToEnter;
        IsQuotaExhausted = isQuotaExhausted;
        // Any one of the three flags blocks selection.
        CanSelect = !isAlreadySubstitutedOut && !isQueuedToEnter && !isQuotaExhausted;
        // A requested selection is dropped for a row that cannot be selected, so IsSelected
        // implies CanSelect.
        IsSelected = isSelected && CanSelect;

        // Rows that cannot be selected get a null drag key.
        DragPayloadKey = CanSelect
            ? DragKeyPrefix + playerId.ToString(CultureInfo.InvariantCulture)
            : null;

        Subtitle = $"OVR {Overall} • Energia {EnergyText}";
        var opacity = CanSelect ? 1d : 0.55d;
        RowOpacity = opacity;

        var benchSector = primaryPosition;
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(
            isAlreadySubstitutedOut ? "#27272A" : SquadFormationLayout.GetSectorBadgeBackgroundHex(benchSector)));
        PositionBorderBrush = new SolidColorBrush(Color.Parse(
            isAlreadySubstitutedOut ? "#52525B" : SquadFormationLayout.GetSectorColorHex(benchSector)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(
            isAlreadySubstitutedOut ? "#D4D4D8" : SquadFormationLayout.GetSectorBadgeTextHex(benchSector)));
        // Energy is already clamped to 0–100 at this point. Values of 70 and above take the first
        // colour, 45–69 the second, and anything below 45 the third, so 44% lands in the last arm.
        // Substituted-out players ignore energy and get a fixed colour.
        EnergyBrush = new SolidColorBrush(Color.Parse(isAlreadySubstitutedOut
            ? "#A1A1AA"
            : EnergyPercent switch
            {
                >= 70 => "#10B981",
                >= 45 => "#F59E0B",
                _ => "#EF4444",
            }));
    }

    public int PlayerId { get; }

    public string Name { get; }

    public string ShortName { get; }

    public PlayerPosition PrimaryPosition { get; }

    public string PositionCode { get; }

    public int Overall { get; }

    public int EnergyPercent { get; }

    public string EnergyText { get; }

    public string? DragPayloadKey { get; }

    public bool IsAlreadySubstitutedOut { get; }

    public bool IsQueuedToEnter { get; }

    public bool IsQuotaExhausted { get; }

    public bool CanSelect { get; }

    public bool IsSelected { get; }

    public string Subtitle { get; }

    public double RowOpacity { get; }

    public IBrush PositionBadgeBrush { get; }

    public IBrush PositionBorderBrush { get; }

    public IBrush PositionTextBrush { get; }

    public IBrush EnergyBrush { get; }

}
