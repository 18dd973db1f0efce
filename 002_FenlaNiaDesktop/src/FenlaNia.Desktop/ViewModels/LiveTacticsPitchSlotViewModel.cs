/*
 * Builds the immutable card for one lineup slot on the live tactics pitch, combining the slot's
 * coordinate and position with the player placed there. The canvas position, energy bar, brushes
 * and tooltip are all computed once in the constructor. One alert badge is chosen by priority:
 * sent off, then injured, then pending substitution, then the positional fit from
 * ResolveImprovisation. Each card carries a drag key built from its slot index by
 * CreateDragPayloadKey.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed class LiveTacticsPitchSlotViewModel
{
    internal const string DragKeyPrefix = "draft-slot:";

    /// <summary>
    /// Slot 3 gives "draft-slot:3"; the invariant culture keeps the digits the same in any locale.
    /// </summary>
    internal static string CreateDragPayloadKey(int slotIndex) =>
        DragKeyPrefix + slotIndex.ToString(CultureInfo.InvariantCulture);

    public LiveTacticsPitchSlotViewModel(
        PitchSlotCoordinate coord,
        int playerId,
        string name,
        PlayerPosition primaryPosition,
        PlayerPosition? secondaryPosition,
        int overall,
        int energyPercent,
        bool isSentOff,
        bool isPendingSubIn,
        bool isSelected,
        string clubPrimaryColor,
        string clubSecondaryColor,
        bool isInjured = false,
        bool hasYellowCard = false)
    {
        SlotIndex = coord.SlotIndex;
        LineupSlot = coord.LineupSlot;
        DragPayloadKey = CreateDragPayloadKey(SlotIndex);
        SlotPosition = coord.SlotPosition;
        // The flank is looked up by slot index in the F4231 formation definition.
        SlotFlank = FormationDefinition.GetSlotFlank(Formation.F4231, coord.SlotIndex);
        SlotPositionLabel = coord.SlotPosition.ToString();
        IsGoalkeeperSlot = coord.SlotPosition == PlayerPosition.GOL;
        // Normalized coordinates are scaled to the TacticsLayout pitch size and then shifted by
        // fixed offsets. For example, NormalizedX 0.5 on pitch width W gives W/2 − 54.
        CanvasLeft = coord.NormalizedX * TacticsLayout.PitchWidth - 54d;
        CanvasTop = coord.NormalizedY * TacticsLayout.PitchHeight - 43d;
        ClubPrimaryColor = clubPrimaryColor;
        ClubSecondaryColor = clubSecondaryColor;
        PlayerId = playerId;
        Name = name;
        DisplayName = SquadFormationLayout.FormatShortPlayerName(name);
        Overall = overall;
        OverallText = overall.ToString(CultureInfo.InvariantCulture);
        EnergyPercent = Math.Clamp(energyPercent, 0, 100);
        EnergyText = $"{EnergyPercent}%";
        // Maps 0–100% onto a width of 0–74 with a floor of 4. So 50% gives 37 and 0% still gives
        // 4.
        EnergyBarWidth = Math.Clamp(EnergyPercent / 100d * 74d, 4d, 74d);
        EnergyBrush = EnergyPercent switch
        {
            >= 70 => new SolidColorBrush(Color.Parse("#10B981")),
            >= 45 => new SolidColorBrush(Color.Parse("#F59E0B")),
            _ => new SolidColorBrush(Color.Parse("#EF4444")),
        };
        IsSentOff = isSentOff;
        IsInjured = isInjured;
        IsPendingSubIn = isPendingSubIn;
        IsSelected = isSelected;
        // A yellow card is hidden for sent-off players and incoming pending substitutes. This
        // filtered value feeds both the indicator and the tooltip.
        HasYellowCard = hasYellowCard && !isSentOff && !isPendingSubIn;
        YellowCardIndicator = new PlayerStatusIndicatorsViewModel(
            Array.Empty<string>(),
            HasYellowCard,
            Array.Empty<string>());
        var slotBadge = coord.SlotPosition;
        SlotTagBrush = new SolidColorBrush(Color.Parse(
            SquadFormationLayout.GetSectorBadgeBackgroundHex(slotBadge)));
        SlotTagTextBrush = new SolidColorBrush(Color.Parse(
            SquadFormationLayout.GetSectorBadgeTextHex(slotBadge)));

        ImprovisationKind = ResolveImprovisation(primaryPosition, secondaryPosition, coord.SlotPosition, isSentOff);
        // Status alerts outrank positional ones. Only when the player is neither sent off, injured
        // nor pending does the improvisation kind pick the badge.
        if (isSentOff)
        {
            HasAlert = true;
            AlertBadgeText = "EXPULSO";
            AlertBadgeBrush = new SolidColorBrush(Color.Parse("#7F1D1D"));
            AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FECACA"));
        }
        else if (isInjured)
        {
            HasAlert = true;
            AlertBadgeText = "LESIONADO";
            AlertBadgeBrush = new SolidColorBrush(Color.Parse("#7F1D1D"));
            AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FECACA"));
        }
        else if (isPendingSubIn)
        {
            HasAlert = true;
            AlertBadgeText = "🔄";
            AlertBadgeBrush = new SolidColorBrush(Color.Parse("#11382D"));
            AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#6EE7B7"));
        }
        else
        {
            switch (ImprovisationKind)
            {
                case SlotImprovisationKind.Improvised:
                    HasAlert = true;
                    AlertBadgeText = $"⚠ {primaryPosition}";
                    AlertBadgeBrush = new SolidColorBrush(Color.Parse("#7F1D1D"));
                    AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FECACA"));
                    break;
                case SlotImprovisationKind.Neighbor:
                    HasAlert = true;
                    AlertBadgeText = $"~ {primaryPosition}";
                    AlertBadgeBrush = new SolidColorBrush(Color.Parse("#78350F"));
                    AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FDE68A"));
                    break;
                case SlotImprovisationKind.Secondary:
                    HasAlert = true;
                    AlertBadgeText = $"2ª {primaryPosition}";
                    AlertBadgeBrush = new SolidColorBrush(Color.Parse("#1E3A5F"));
                    AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#BAE6FD"));
                    break;
                // Natural fits land here, because Unavailable is only returned for sent-off
                // players and those are handled above. No badge is shown.
                default:
                    HasAlert = false;
                    AlertBadgeText = string.Empty;
                    AlertBadgeBrush = Brushes.Transparent;
                    AlertBadgeTextBrush = Brushes.Transparent;
                    break;
            }
        }

        // Background priority: selection, then sent off or injured, then pending substitution,
        // then the default.
        CardBackgroundBrush = isSelected
            ? new SolidColorBrush(Color.Parse("#E6163C56"))
            : isSentOff || isInjured
                ? new SolidColorBrush(Color.Parse("#E62B141C"))
                : isPendingSubIn
                    ? new SolidColorBrush(Color.Parse("#E60F2E26"))
                    : new SolidColorBrush(Color.Parse("#DE0B1526"));
        // Border priority: selection, then sent off, injured or improvised, then pending, then
        // Neighbor. Secondary and Natural fits get the default border.
        CardBorderBrush = isSelected
            ? new SolidColorBrush(Color.Parse("#38BDF8"))
            : (isSentOff || isInjured || ImprovisationKind == SlotImprovisationKind.Improvised)
                ? new SolidColorBrush(Color.Parse("#EF4444"))
                : isPendingSubIn
                    ? new SolidColorBrush(Color.Parse("#10B981"))
                    : ImprovisationKind switch
                    {
                        SlotImprovisationKind.Neighbor => new SolidColorBrush(Color.Parse("#F59E0B")),
                        _ => new SolidColorBrush(Color.Parse("#475569")),
                    };

        // Only one status suffix is used, in the same priority as the alert badge, and the yellow
        // card note is appended after it. An injured player with a yellow card therefore ends with
        // " • Lesionado • Cartão amarelo".
        var statusTail = isSentOff
            ? " • Expulso (não pode ser substituído)"
            : isInjured
                ? " • Lesionado"
                : isPendingSubIn
                    ? " • Entrando via substituição na fila"
                    : string.Empty;
        if (HasYellowCard)
        {
            statusTail += " • Cartão amarelo";
        }

        ToolTipText =
            $"{name} ({primaryPosition}) • OVR {overall} • Energia {EnergyPercent}%{statusTail}";
    }

    public int SlotIndex { get; }

    public int LineupSlot { get; }

    public string DragPayloadKey { get; }

    public PlayerPosition SlotPosition { get; }

    /// <summary>
    /// Unlike the other properties this one has an init accessor, so an object initializer can
    /// replace the flank set in the constructor.
    /// </summary>
    public FieldFlank SlotFlank { get; init; }

    public string SlotPositionLabel { get; }

    public bool IsGoalkeeperSlot { get; }

    public double CanvasLeft { get; }

    public double CanvasTop { get; }

    public string ClubPrimaryColor { get; }

    public string ClubSecondaryColor { get; }

    public int PlayerId { get; }

    public string Name { get; }

    public string DisplayName { get; }

    public int Overall { get; }

    public string OverallText { get; }

    public int EnergyPercent { get; }

    public string EnergyText { get; }

    public double EnergyBarWidth { get; }

    public IBrush EnergyBrush { get; }

    public bool IsSentOff { get; }

    public bool IsInjured { get; }

    public bool IsPendingSubIn { get; }

    public bool IsSelected { get; }

    public bool HasYellowCard { get; }

    public PlayerStatusIndicatorsViewModel YellowCardIndicator { get; }

    public SlotImprovisationKind ImprovisationKind { get; }

    public bool HasAlert { get; }

    public string AlertBadgeText { get; }

    /// <summary>
    /// The pending-substitution badge text is an emoji, so assistive technology gets a spoken
    /// phrase instead; every other case reuses the badge text.
    /// </summary>
    public string AlertBadgeAccessibleName => IsPendingSubIn
        ? "Entrada pendente"
        : AlertBadgeText;

    public IBrush AlertBadgeBrush { get; }

    public IBrush AlertBadgeTextBrush { get; }

    public IBrush SlotTagBrush { get; }

    public IBrush SlotTagTextBrush { get; }

    public IBrush CardBackgroundBrush { get; }

    public IBrush CardBorderBrush { get; }

    public string ToolTipText { get; }

    /// <summary>
    /// Checks, in order: sent off gives Unavailable; a matching primary position gives Natural; any
    /// mismatch involving GOL gives Improvised; a matching secondary gives Secondary; otherwise the
    /// engine's neighbour check picks Neighbor or Improvised. An outfield player whose secondary is
    /// GOL, placed in a GOL slot, is therefore Improvised, because the GOL test comes before the
    /// secondary test.
    /// </summary>
    private static SlotImprovisationKind ResolveImprovisation(
        PlayerPosition primary,
        PlayerPosition? secondary,
        PlayerPosition slotPos,
        bool isSentOff)
    {
        if (isSentOff)
        {
            return SlotImprovisationKind.Unavailable;
        }

        if (primary == slotPos)
        {
            return SlotImprovisationKind.Natural;
        }

        if (primary == PlayerPosition.GOL || slotPos == PlayerPosition.GOL)
        {
            return SlotImprovisationKind.Improvised;
        }

        if (secondary == slotPos)
        {
            return SlotImprovisationKind.Secondary;
        }

        return PlayerPerformanceCalculator.AreNaturalNeighbors(primary, slotPos)
            ? SlotImprovisationKind.Neighbor
            : SlotImprovisationKind.Improvised;
    }
}
