/*
 * Builds one pitch card from a formation coordinate and an optional player snapshot, computing
 * canvas placement, slot badge brushes, the energy bar, set-piece tags and a fit classification in
 * the constructor and exposing them as get-only properties. ResolveImprovisation decides how well
 * the player suits the slot, and its result drives the alert badge and, together with swap
 * selection, the border brush. An empty slot exits early, flagged as Unavailable with an alert.
 * Club colours and set-piece taker ids are passed in by the caller rather than read from the
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Media;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed class PitchSlotViewModel
{
    private readonly int? _playerId;

    public PitchSlotViewModel(
        PitchSlotCoordinate coord,
        SquadPlayerSnapshot? player,
        string clubPrimaryColor,
        string clubSecondaryColor,
        int? penaltyTakerId,
        int? freeKickTakerId,
        int? cornerTakerId,
        bool isSelectedForSwap)
    {
        SlotIndex = coord.SlotIndex;
        LineupSlot = coord.LineupSlot;
        SlotPosition = coord.SlotPosition;
        SlotPositionLabel = coord.SlotPosition.ToString();
        IsGoalkeeperSlot = coord.SlotPosition == PlayerPosition.GOL;
        // Scales the normalized coordinates and shifts them by fixed offsets; a coordinate of
        // (0.5, 0.5) gives left 206 and top 237.
        CanvasLeft = coord.NormalizedX * 520d - 54d;
        CanvasTop = coord.NormalizedY * 560d - 43d;
        ClubPrimaryColor = clubPrimaryColor;
        ClubSecondaryColor = clubSecondaryColor;
        IsSelectedForSwap = isSelectedForSwap;
        DragPayloadKey = $"slot:{LineupSlot.ToString(CultureInfo.InvariantCulture)}";

        // The slot position is cast to Core.Position because the badge helpers take that type; the
        // cast keeps the numeric enum value.
        Core.Position slotPos = (Core.Position)coord.SlotPosition;
        SlotTagBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(slotPos)));
        SlotTagTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(slotPos)));

        if (player is null)
        {
            HasPlayer = false;
            _playerId = null;
            DisplayName = "Vaga aberta";
            OverallText = "--";
            NaturalPositionText = string.Empty;
            EnergyPercent = 0;
            EnergyBarWidth = 0;
            EnergyBrush = new SolidColorBrush(Color.Parse("#475569"));
            ImprovisationKind = SlotImprovisationKind.Unavailable;
            // An empty slot is flagged both Unavailable and alerting, with its own badge text, so
            // its border shows the alert brush unless the slot is selected for a swap.
            HasAlert = true;
            AlertBadgeText = "VAZIO";
            AlertBadgeBrush = new SolidColorBrush(Color.Parse("#3B1822"));
            AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FCA5A5"));
            CardBackgroundBrush = new SolidColorBrush(Color.Parse("#CC172238"));
            CardBorderBrush = isSelectedForSwap
                ? new SolidColorBrush(Color.Parse("#38BDF8"))
                : new SolidColorBrush(Color.Parse("#EF4444"));
            SetPieceTags = string.Empty;
            HasSetPieceTags = false;
            SetPieceTooltip = string.Empty;
            return;
        }

        HasPlayer = true;
        _playerId = player.PlayerId;
        DisplayName = SquadFormationLayout.FormatShortPlayerName(player.Name);
        OverallText = player.Overall.ToString(CultureInfo.InvariantCulture);
        NaturalPositionText = player.PrimaryPosition.ToString();
        // Rounded half away from zero after clamping to 0–100, e.g. 44.5 becomes 45 and falls in
        // the middle brush band.
        EnergyPercent = (int)Math.Round(Math.Clamp(player.Energy, 0d, 100d), MidpointRounding.AwayFromZero);
        // Same scaling as the bench card but to 64 wide with a floor of 4: 25% gives 16 and 0%
        // gives 4.
        EnergyBarWidth = Math.Clamp(EnergyPercent / 100d * 64d, 4d, 64d);
        EnergyBrush = EnergyPercent >= 70
            ? new SolidColorBrush(Color.Parse("#10B981"))
            : EnergyPercent >= 45
                ? new SolidColorBrush(Color.Parse("#F59E0B"))
                : new SolidColorBrush(Color.Parse("#EF4444"));

        List<string> setPieceTags = new(3);
        // A null taker id compares unequal to any player id, so no tag is added for an unset
        // taker.
        if (penaltyTakerId == player.PlayerId)
        {
            setPieceTags.Add("P");
        }

        if (freeKickTakerId == player.PlayerId)
        {
            setPieceTags.Add("F");
        }

        if (cornerTakerId == player.PlayerId)
        {
            setPieceTags.Add("E");
        }

        // Tags are joined in fixed penalty, free-kick, corner order, e.g. a penalty and corner
        // taker gets "P·E"; an empty list gives an empty string and HasSetPieceTags false.
        SetPieceTags = string.Join("·", setPieceTags);
        HasSetPieceTags = setPieceTags.Count > 0;
        // The tooltip gets the same three comparisons as the tags, so both always describe the
        // same roles.
        SetPieceTooltip = SetPieceDescriptions.Tooltip(
            penaltyTakerId == player.PlayerId,
            freeKickTakerId == player.PlayerId,
            cornerTakerId == player.PlayerId);

        ImprovisationKind = ResolveImprovisation(player, coord.SlotPosition);
        switch (ImprovisationKind)
        {
            case SlotImprovisationKind.Unavailable:
                HasAlert = true;
                // Unavailable only comes from a positive suspension or injury counter, so the else
                // branch means injury, and suspension wins when both are set.
                AlertBadgeText = player.SuspendedRounds > 0 ? "SUSP" : "LES";
                AlertBadgeBrush = new SolidColorBrush(Color.Parse("#7F1D1D"));
                AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FECACA"));
                break;
            case SlotImprovisationKind.Improvised:
                HasAlert = true;
                AlertBadgeText = $"⚠ {player.PrimaryPosition}";
                AlertBadgeBrush = new SolidColorBrush(Color.Parse("#7F1D1D"));
                AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FECACA"));
                break;
            case SlotImprovisationKind.Neighbor:
                HasAlert = true;
                AlertBadgeText = $"~ {player.PrimaryPosition}";
                AlertBadgeBrush = new SolidColorBrush(Color.Parse("#78350F"));
                AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#FDE68A"));
                break;
            case SlotImprovisationKind.Secondary:
                HasAlert = true;
                AlertBadgeText = $"2ª {player.PrimaryPosition}";
                AlertBadgeBrush = new SolidColorBrush(Color.Parse("#1E3A5F"));
                AlertBadgeTextBrush = new SolidColorBrush(Color.Parse("#BAE6FD"));
                break;
            // Reached for Natural, which shows no badge and uses transparent brushes.
            default:
                HasAlert = false;
                AlertBadgeText = string.Empty;
                AlertBadgeBrush = Brushes.Transparent;
                AlertBadgeTextBrush = Brushes.Transparent;
                break;
        }

        CardBackgroundBrush = isSelectedForSwap
            ? new SolidColorBrush(Color.Parse("#E6163C56"))
            : new SolidColorBrush(Color.Parse("#DE0B1526"));
        // Selection wins; otherwise Unavailable and Improvised share one border, Neighbor has its
        // own, and Secondary and Natural fall back to the default.
        CardBorderBrush = isSelectedForSwap
            ? new SolidColorBrush(Color.Parse("#38BDF8"))
            : ImprovisationKind is SlotImprovisationKind.Unavailable or SlotImprovisationKind.Improvised
                ? new SolidColorBrush(Color.Parse("#EF4444"))
                : ImprovisationKind == SlotImprovisationKind.Neighbor
                    ? new SolidColorBrush(Color.Parse("#F59E0B"))
                    : new SolidColorBrush(Color.Parse("#475569"));
    }

    public int SlotIndex { get; }

    public int LineupSlot { get; }

    public PlayerPosition SlotPosition { get; }

    public string SlotPositionLabel { get; }

    public bool IsGoalkeeperSlot { get; }

    public double CanvasLeft { get; }

    public double CanvasTop { get; }

    public string ClubPrimaryColor { get; }

    public string ClubSecondaryColor { get; }

    public bool HasPlayer { get; }

    public int? PlayerId
    {
        get => _playerId;
    }

    public string DisplayName { get; }

    public string OverallText { get; }

    public string NaturalPositionText { get; }

    public int EnergyPercent { get; }

    public double EnergyBarWidth { get; }

    public IBrush EnergyBrush { get; }

    public SlotImprovisationKind ImprovisationKind { get; }

    public bool HasAlert { get; }

    public string AlertBadgeText { get; }

    public IBrush AlertBadgeBrush { get; }

    public IBrush AlertBadgeTextBrush { get; }

    public IBrush SlotTagBrush { get; }

    public IBrush SlotTagTextBrush { get; }

    public IBrush CardBackgroundBrush { get; }

    public IBrush CardBorderBrush { get; }

    public string SetPieceTags { get; }

    public bool HasSetPieceTags { get; }

    public string SetPieceTooltip { get; }

    public bool IsSelectedForSwap { get; }

    public string DragPayloadKey { get; }

    /// <summary>
    /// Checks run in a fixed order, and the first match decides the kind.
    /// </summary>
    private static SlotImprovisationKind ResolveImprovisation(SquadPlayerSnapshot player, PlayerPosition slotPos)
    {
        // Checked first, so an injured or suspended player is Unavailable even in his natural
        // slot.
        if (player.SuspendedRounds > 0 || player.InjuryRounds > 0)
        {
            return SlotImprovisationKind.Unavailable;
        }

        PlayerPosition natural = (PlayerPosition)player.PrimaryPosition;
        if (natural == slotPos)
        {
            return SlotImprovisationKind.Natural;
        }

        // Any mismatch involving the goalkeeper position is Improvised before secondary positions
        // or neighbours are consulted, so a listed secondary GOL never yields Secondary.
        if (natural == PlayerPosition.GOL || slotPos == PlayerPosition.GOL)
        {
            return SlotImprovisationKind.Improvised;
        }

        if (SquadAndTacticsViewModel.HasSecondaryPosition(player.SecondaryPositions, slotPos))
        {
            return SlotImprovisationKind.Secondary;
        }

        // Only outfield positions that are neither primary nor secondary reach this check; those
        // that are not natural neighbours by the engine's rule count as Improvised.
        if (!PlayerPerformanceCalculator.AreNaturalNeighbors(natural, slotPos))
        {
            return SlotImprovisationKind.Improvised;
        }

        return SlotImprovisationKind.Neighbor;
    }
}
