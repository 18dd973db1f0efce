/*
 * Immutable display models for the squad and tactics screens. Each constructor computes its text,
 * bar widths and brushes up front, so the view binds to ready values. The posture, style and
 * intensity choices derive from ObservableObject, so their selection can change in place and
 * notify the view. The other types are fixed after construction, so showing a new state means
 * building a new instance. SquadPlayerItemViewModel combines a player snapshot with the three
 * set-piece taker ids and a swap-selection flag. It uses SquadFormationLayout for the short name,
 * foot label and sector colours, and SetPieceDescriptions for its tooltip.
 */
using System;
using Avalonia.Media;
using System.Globalization;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Both ids are nullable, so an endpoint can carry a player, a slot, both or neither; nothing here
/// checks which combination is present.
/// </summary>
public sealed record SwapEndpoint(int? PlayerId, int? Slot, string DisplayLabel);

public sealed class PositionFilterChipViewModel
{
    public PositionFilterChipViewModel(
        SquadPositionFilter filter,
        string label,
        int count,
        bool isSelected)
    {
        Filter = filter;
        Label = label;
        Count = count;
        // Example: label "DEF" with count 4 gives "DEF (4)"; count is not range-checked, so a
        // negative count is shown as it is.
        DisplayText = $"{label} ({count})";
        IsSelected = isSelected;
    }

    public SquadPositionFilter Filter { get; }

    public string Label { get; }

    public int Count { get; }

    public string DisplayText { get; }

    public bool IsSelected { get; }
}

public sealed class SortOptionItemViewModel
{
    public SortOptionItemViewModel(SquadSortOption option, string label)
    {
        Option = option;
        Label = label;
    }

    public SquadSortOption Option { get; }

    public string Label { get; }

    /// <summary>
    /// ToString returns the label so that a control showing the item through ToString displays
    /// readable text.
    /// </summary>
    public override string ToString() => Label;
}

public sealed class FormationChoiceViewModel
{
    public FormationChoiceViewModel(Formation value, string label, bool isSelected)
    {
        Value = value;
        Label = label;
        IsSelected = isSelected;
    }

    public Formation Value { get; }

    public string Label { get; }

    public bool IsSelected { get; }
}

public sealed partial class PostureChoiceViewModel : ObservableObject
{
    public PostureChoiceViewModel(TacticalPosture value, string label, bool isSelected)
    {
        Value = value;
        Label = label;
        // The backing field is set directly, so the initial value raises no change notification.
        _isSelected = isSelected;
    }

    public TacticalPosture Value { get; }

    public string Label { get; }

    /// <summary>
    /// The toolkit generates a public IsSelected property from this field that raises
    /// PropertyChanged, which lets selection be toggled without rebuilding the item.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;
}

public sealed partial class StyleChoiceViewModel : ObservableObject
{
    public StyleChoiceViewModel(TacticalStyle value, string label, bool isSelected)
    {
        Value = value;
        Label = label;
        _isSelected = isSelected;
    }

    public TacticalStyle Value { get; }

    public string Label { get; }

    [ObservableProperty]
    private bool _isSelected;
}

public sealed partial class IntensityChoiceViewModel : ObservableObject
{
    public IntensityChoiceViewModel(TacticalIntensity value, string label, bool isSelected)
    {
        Value = value;
        Label = label;
        _isSelected = isSelected;
    }

    public TacticalIntensity Value { get; }

    public string Label { get; }

    [ObservableProperty]
    private bool _isSelected;
}

/// <summary>
/// PlayerId is nullable, so a taker list can include an entry that carries no player.
/// </summary>
public sealed class TakerOptionViewModel
{
    public TakerOptionViewModel(int? playerId, string label)
    {
        PlayerId = playerId;
        Label = label;
    }

    public int? PlayerId { get; }

    public string Label { get; }

    public override string ToString() => Label;
}

public sealed class SectorPreviewItemViewModel
{
    public SectorPreviewItemViewModel(
        string sectorLabel,
        int effectiveValue,
        int delta,
        string accentHex)
    {
        SectorLabel = sectorLabel;
        EffectiveValue = effectiveValue;
        Delta = delta;
        // Only a zero delta hides the delta.
        HasDelta = delta != 0;
        // A positive delta gets an explicit plus sign, a negative one already carries its minus
        // from ToString, and zero prints as "0". Invariant culture keeps the formatting the same
        // under any user culture.
        DeltaText = delta > 0
            ? $"+{delta.ToString(CultureInfo.InvariantCulture)}"
            : delta.ToString(CultureInfo.InvariantCulture);
        // Zero uses the same brush as a positive delta.
        DeltaBrush = delta >= 0
            ? new SolidColorBrush(Color.Parse("#34D399"))
            : new SolidColorBrush(Color.Parse("#FCA5A5"));
        // The value is scaled so that 99 fills 140 units, then clamped to 12..140. For example, 66
        // gives 93.3, 0 gives 12 and 120 gives 140.
        BarWidth = Math.Clamp(effectiveValue / 99d * 140d, 12d, 140d);
        // accentHex must be a string that Color.Parse accepts, or construction throws.
        AccentBrush = new SolidColorBrush(Color.Parse(accentHex));
    }

    public string SectorLabel { get; }

    public int EffectiveValue { get; }

    public int Delta { get; }

    public bool HasDelta { get; }

    public string DeltaText { get; }

    public IBrush DeltaBrush { get; }

    public double BarWidth { get; }

    public IBrush AccentBrush { get; }
}

public sealed class TacticalWarningItemViewModel
{
    public TacticalWarningItemViewModel(string text, bool isCritical)
    {
        Text = text;
        IsCritical = isCritical;
        // All three brushes are chosen from the single isCritical flag, so background, border and
        // text always come from the same pair.
        BackgroundBrush = isCritical
            ? new SolidColorBrush(Color.Parse("#3B1822"))
            : new SolidColorBrush(Color.Parse("#3A280A"));
        BorderBrush = isCritical
            ? new SolidColorBrush(Color.Parse("#EF4444"))
            : new SolidColorBrush(Color.Parse("#F59E0B"));
        TextBrush = isCritical
            ? new SolidColorBrush(Color.Parse("#FECACA"))
            : new SolidColorBrush(Color.Parse("#FDE68A"));
    }

    public string Text { get; }

    public bool IsCritical { get; }

    public IBrush BackgroundBrush { get; }

    public IBrush BorderBrush { get; }

    public IBrush TextBrush { get; }
}

public sealed class AttributeBarViewModel
{
    public AttributeBarViewModel(string label, int value, bool isHighlighted = false)
    {
        Label = label;
        // Value stores the clamped number rather than the input, so later width and colour steps
        // and bindings only ever see 0..99.
        Value = Math.Clamp(value, 0, 99);
        IsHighlighted = isHighlighted;
        // Example: 72 gives 72/99*160, about 116.4. The 8-unit minimum keeps a zero value visible
        // as a stub.
        BarWidth = Math.Clamp(Value / 99d * 160d, 8d, 160d);
        // The bands are tested from the top: 80 and above, 68–79, 55–67, and below 55. For
        // example, exactly 68 takes the second band.
        BarBrush = Value switch
        {
            >= 80 => new SolidColorBrush(Color.Parse("#10B981")),
            >= 68 => new SolidColorBrush(Color.Parse("#38BDF8")),
            >= 55 => new SolidColorBrush(Color.Parse("#F59E0B")),
            _ => new SolidColorBrush(Color.Parse("#EF4444")),
        };
    }

    public string Label { get; }

    public int Value { get; }

    public bool IsHighlighted { get; }

    public double BarWidth { get; }

    public IBrush BarBrush { get; }
}

internal static class SetPieceDescriptions
{
    /// <summary>
    /// The roles are always listed in penalty, free-kick, corner order. With no role the result is
    /// empty, with no "Cobrador de:" prefix. Example: penalty and corner give "Cobrador de:
    /// Pênalti, Escanteio".
    /// </summary>
    public static string Tooltip(bool isPenaltyTaker, bool isFreeKickTaker, bool isCornerTaker)
    {
        var parts = new List<string>(capacity: 3);
        if (isPenaltyTaker) parts.Add("Pênalti");
        if (isFreeKickTaker) parts.Add("Falta");
        if (isCornerTaker) parts.Add("Escanteio");
        return parts.Count == 0 ? string.Empty : $"Cobrador de: {string.Join(", ", parts)}";
    }
}

public sealed class SquadPlayerItemViewModel
{
    public SquadPlayerItemViewModel(
        SquadPlayerSnapshot snapshot,
        int? penaltyTakerId,
        int? freeKickTakerId,
        int? cornerTakerId,
        bool isSelectedForSwap)
    {
        Snapshot = snapshot;
        PlayerId = snapshot.PlayerId;
        Name = snapshot.Name;
        ShortName = SquadFormationLayout.FormatShortPlayerName(snapshot.Name);
        Age = snapshot.Age;
        HeightCm = snapshot.HeightCm;
        PreferredFoot = snapshot.PreferredFoot;
        PreferredFootLabel = SquadFormationLayout.GetPreferredFootLabel(snapshot.PreferredFoot);
        PrimaryPosition = snapshot.PrimaryPosition;
        PositionCode = snapshot.PrimaryPosition.ToString();
        Overall = snapshot.Overall;
        Potential = snapshot.Potential;
        // Energy is clamped to 0..100 and rounded half away from zero, so 72.5 becomes 73 rather
        // than the banker's-rounding 72.
        EnergyPercent = (int)Math.Round(Math.Clamp(snapshot.Energy, 0d, 100d), MidpointRounding.AwayFromZero);
        EnergyText = $"{EnergyPercent}%";
        // Scaled to a 52-unit bar with a 4-unit minimum; for example, 73% gives about 38.
        EnergyBarWidth = Math.Clamp(EnergyPercent / 100d * 52d, 4d, 52d);
        // The thresholds are tested from the top: 70 and above, 45–69, then anything lower.
        EnergyBrush = EnergyPercent switch
        {
            >= 70 => new SolidColorBrush(Color.Parse("#10B981")),
            >= 45 => new SolidColorBrush(Color.Parse("#F59E0B")),
            _ => new SolidColorBrush(Color.Parse("#EF4444")),
        };
        var positionAccentHex = SquadFormationLayout.GetSectorColorHex(snapshot.PrimaryPosition);
        PositionBorderBrush = new SolidColorBrush(Color.Parse(positionAccentHex));
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(snapshot.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(snapshot.PrimaryPosition)));
        LineupSlot = snapshot.LineupSlot;
        // Slots 1–11 count as starters and 12–18 as bench. A null slot or any other number matches
        // neither pattern and falls to the "FORA" branch.
        IsStarter = snapshot.LineupSlot is >= 1 and <= 11;
        IsBench = snapshot.LineupSlot is > 11 and <= 18;
        if (IsStarter)
        {
            LineupRoleLabel = "TIT";
            LineupRoleBrush = new SolidColorBrush(Color.Parse("#11382D"));
            LineupRoleBorderBrush = new SolidColorBrush(Color.Parse("#10B981"));
            LineupRoleTextBrush = new SolidColorBrush(Color.Parse("#6EE7B7"));
        }
        else if (IsBench)
        {
            LineupRoleLabel = "RES";
            LineupRoleBrush = new SolidColorBrush(Color.Parse("#102C42"));
            LineupRoleBorderBrush = new SolidColorBrush(Color.Parse("#38BDF8"));
            LineupRoleTextBrush = new SolidColorBrush(Color.Parse("#7DD3FC"));
        }
        else
        {
            LineupRoleLabel = "FORA";
            LineupRoleBrush = new SolidColorBrush(Color.Parse("#11192B"));
            LineupRoleBorderBrush = new SolidColorBrush(Color.Parse("#334155"));
            LineupRoleTextBrush = new SolidColorBrush(Color.Parse("#94A3B8"));
        }
        // Either count makes the player unavailable. When both are positive, the label shows only
        // the suspension.
        IsUnavailable = snapshot.SuspendedRounds > 0 || snapshot.InjuryRounds > 0;
        UnavailableLabel = snapshot.SuspendedRounds > 0
            ? $"SUSP ({snapshot.SuspendedRounds})"
            : snapshot.InjuryRounds > 0
                ? $"LES ({snapshot.InjuryRounds})"
                : string.Empty;
        IsListedForSale = snapshot.IsListedForSale;
        IsOnLoan = snapshot.IsOnLoan;

        // Badge letters appear in a fixed order joined by "·"; for example, penalty and corner
        // takers give "P·E". A null taker id never equals the int PlayerId, so it adds no letter.
        var badgeParts = new List<string>(capacity: 3);
        if (penaltyTakerId == snapshot.PlayerId) badgeParts.Add("P");
        if (freeKickTakerId == snapshot.PlayerId) badgeParts.Add("F");
        if (cornerTakerId == snapshot.PlayerId) badgeParts.Add("E");
        SetPieceBadgeText = string.Join("·", badgeParts);
        HasSetPieceBadge = badgeParts.Count > 0;

        // The same three comparisons are repeated here to feed the shared tooltip builder.
        var isPenaltyTaker = penaltyTakerId == snapshot.PlayerId;
        var isFreeKickTaker = freeKickTakerId == snapshot.PlayerId;
        var isCornerTaker = cornerTakerId == snapshot.PlayerId;
        SetPieceTooltip = SetPieceDescriptions.Tooltip(isPenaltyTaker, isFreeKickTaker, isCornerTaker);

        IsSelectedForSwap = isSelectedForSwap;
        // Swap selection takes priority over starter shading. Without it, starters get one
        // background and all other players share another.
        RowBackgroundBrush = isSelectedForSwap
            ? new SolidColorBrush(Color.Parse("#173B4E"))
            : IsStarter
                ? new SolidColorBrush(Color.Parse("#14263C"))
                : new SolidColorBrush(Color.Parse("#11192B"));
        RowBorderBrush = isSelectedForSwap
            ? new SolidColorBrush(Color.Parse("#38BDF8"))
            : new SolidColorBrush(Color.Parse("#263552"));
        SwapButtonText = isSelectedForSwap ? "Selecionado" : "Trocar";
        // The id is formatted with invariant culture after a "player:" prefix, for example id 42
        // gives "player:42", so the digits do not vary by culture.
        DragPayloadKey = $"player:{snapshot.PlayerId.ToString(CultureInfo.InvariantCulture)}";
    }

    public SquadPlayerSnapshot Snapshot { get; }

    public int PlayerId { get; }

    public string Name { get; }

    public string ShortName { get; }

    public int Age { get; }

    public int HeightCm { get; }

    public PreferredFoot PreferredFoot { get; }

    public string PreferredFootLabel { get; }

    public Position PrimaryPosition { get; }

    public string PositionCode { get; }

    public int Overall { get; }

    public int Potential { get; }

    public int EnergyPercent { get; }

    public string EnergyText { get; }

    public double EnergyBarWidth { get; }

    public IBrush EnergyBrush { get; }

    public IBrush PositionBorderBrush { get; }

    public IBrush PositionBadgeBrush { get; }

    public IBrush PositionTextBrush { get; }

    public int? LineupSlot { get; }

    public bool IsStarter { get; }

    public bool IsBench { get; }

    public string LineupRoleLabel { get; }

    public IBrush LineupRoleBrush { get; }

    public IBrush LineupRoleBorderBrush { get; }

    public IBrush LineupRoleTextBrush { get; }

    public bool IsUnavailable { get; }

    public string UnavailableLabel { get; }

    public bool IsListedForSale { get; }

    public bool IsOnLoan { get; }

    public string SetPieceBadgeText { get; }

    public bool HasSetPieceBadge { get; }

    public string SetPieceTooltip { get; }

    public bool IsSelectedForSwap { get; }

    public IBrush RowBackgroundBrush { get; }

    public IBrush RowBorderBrush { get; }

    public string SwapButtonText { get; }

    public string DragPayloadKey { get; }
}
