/*
 * Builds the read-only display models for a club inspection screen: one for a squad list row and
 * one for a player card on a formation pitch. Each constructor takes a SquadPlayerSnapshot and
 * works out every label, flag and brush at once, so the view binds only to get-only properties,
 * and a changed snapshot needs a new instance. The row model derives the lineup role, the
 * unavailability label and the season stats text. The slot model turns normalized pitch
 * coordinates into canvas offsets, turns energy into a bar, and rates the player's fit for the
 * slot through ResolveImprovisation, which picks the alert badge and the border colour.
 */
using System.Globalization;
using Avalonia.Media;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed class ClubInspectionPlayerItemViewModel
{
    public ClubInspectionPlayerItemViewModel(SquadPlayerSnapshot snapshot, bool isLastMatchStarter)
    {
        Snapshot = snapshot;
        PlayerId = snapshot.PlayerId;
        Name = snapshot.Name;
        // This uses the same short-name formatter as the pitch card's DisplayName, so the list and
        // the pitch show matching names.
        ShortName = SquadFormationLayout.FormatShortPlayerName(snapshot.Name);
        Age = snapshot.Age;
        AgeLabel = $"{snapshot.Age} anos";
        PrimaryPosition = snapshot.PrimaryPosition;
        PositionCode = snapshot.PrimaryPosition.ToString();
        Overall = snapshot.Overall;
        Potential = snapshot.Potential;

        // The border, badge and text brushes all take their colours from the player's primary
        // position, not from any slot.
        string sectorColor = SquadFormationLayout.GetSectorColorHex(snapshot.PrimaryPosition);
        PositionBorderBrush = new SolidColorBrush(Color.Parse(sectorColor));
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(snapshot.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(snapshot.PrimaryPosition)));

        IsStarter = isLastMatchStarter;
        // Starter status comes only from the caller's flag, while bench status comes from
        // LineupSlot 12 to 18 inclusive. Slot 11 or 19 is therefore neither, and a non-starter
        // with slot 5 ends up as "FORA".
        IsBench = !isLastMatchStarter && snapshot.LineupSlot is > 11 and <= 18;
        // IsBench already excludes starters, so exactly one of the three branches applies.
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

        IsUnavailable = snapshot.SuspendedRounds > 0 || snapshot.InjuryRounds > 0;
        // Suspension takes priority over injury in the label. A player suspended 2 rounds and
        // injured 3 shows "SUSP (2)", and an available player gets an empty string.
        UnavailableLabel = snapshot.SuspendedRounds > 0
            ? $"SUSP ({snapshot.SuspendedRounds})"
            : snapshot.InjuryRounds > 0
                ? $"LES ({snapshot.InjuryRounds})"
                : string.Empty;

        IsListedForSale = snapshot.IsListedForSale;
        IsOnLoan = snapshot.IsOnLoan;

        MatchesPlayed = snapshot.MatchesPlayed;
        Goals = snapshot.Goals;
        Assists = snapshot.Assists;
        // The rating uses the pt-BR format with a comma separator, so 6.84 shows as "6,8". With no
        // matches a dash is shown instead of a meaningless zero average.
        AverageRatingText = snapshot.MatchesPlayed > 0
            ? snapshot.AverageRating.ToString("0.0", CultureInfo.GetCultureInfo("pt-BR"))
            : "—";
        // This reuses AgeLabel and AverageRatingText, so both must already be set at this point.
        StatsSummaryText = snapshot.MatchesPlayed > 0
            ? $"{AgeLabel} • J: {snapshot.MatchesPlayed} • G: {snapshot.Goals} • A: {snapshot.Assists} • Nota {AverageRatingText}"
            : $"{AgeLabel} • Sem jogos na temporada";

        // Starters get a highlighted row background, and every other player shares the default row
        // colour.
        RowBackgroundBrush = IsStarter
            ? new SolidColorBrush(Color.Parse("#14263C"))
            : new SolidColorBrush(Color.Parse("#11192B"));
    }

    public SquadPlayerSnapshot Snapshot { get; }
    public int PlayerId { get; }
    public string Name { get; }
    public string ShortName { get; }
    public int Age { get; }
    public string AgeLabel { get; }
    public Position PrimaryPosition { get; }
    public string PositionCode { get; }
    public int Overall { get; }
    public int Potential { get; }
    public IBrush PositionBorderBrush { get; }
    public IBrush PositionBadgeBrush { get; }
    public IBrush PositionTextBrush { get; }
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
    public int MatchesPlayed { get; }
    public int Goals { get; }
    public int Assists { get; }
    public string AverageRatingText { get; }
    public string StatsSummaryText { get; }
    public IBrush RowBackgroundBrush { get; }
}

public sealed class ClubInspectionPitchSlotViewModel
{
    public ClubInspectionPitchSlotViewModel(PitchSlotCoordinate coord, SquadPlayerSnapshot? player, string clubPrimaryColor, string clubSecondaryColor)
    {
        SlotIndex = coord.SlotIndex;
        LineupSlot = coord.LineupSlot;
        SlotPosition = coord.SlotPosition;
        SlotPositionLabel = coord.SlotPosition.ToString();
        IsGoalkeeperSlot = coord.SlotPosition == PlayerPosition.GOL;

        // Maps the normalized point onto a 520 by 560 canvas, then shifts it left by 54 and up by
        // 43. For example, NormalizedX 0.5 gives 260 − 54 = 206.
        CanvasLeft = coord.NormalizedX * 520d - 54d;
        CanvasTop = coord.NormalizedY * 560d - 43d;

        ClubPrimaryColor = clubPrimaryColor;
        ClubSecondaryColor = clubSecondaryColor;

        // The cast to Position goes by underlying value. The tag colours follow the slot's
        // position, not the occupant's.
        Position slotPos = (Position)coord.SlotPosition;
        SlotTagBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(slotPos)));
        SlotTagTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(slotPos)));

        // For an empty slot, every player-dependent property gets a placeholder and the
        // constructor returns early. The code below therefore always has a non-null player.
        if (player is null)
        {
            HasPlayer = false;
            PlayerId = null;
            DisplayName = "Vaga aberta";
            OverallText = "--";
            EnergyPercent = 0;
            EnergyBarWidth = 0;
            EnergyBrush = new SolidColorBrush(Color.Parse("#475569"));
            HasAlert = false;
            AlertBadgeText = string.Empty;
            AlertBadgeBrush = Brushes.Transparent;
            AlertBadgeTextBrush = Brushes.Transparent;
            CardBackgroundBrush = new SolidColorBrush(Color.Parse("#CC172238"));
            CardBorderBrush = new SolidColorBrush(Color.Parse("#475569"));
            ToolTipText = "Vaga aberta";
            return;
        }

        HasPlayer = true;
        PlayerId = player.PlayerId;
        DisplayName = SquadFormationLayout.FormatShortPlayerName(player.Name);
        OverallText = player.Overall.ToString(CultureInfo.InvariantCulture);

        // Energy is clamped to 0–100 and then rounded half away from zero. For example, 69.5
        // becomes 70, which falls in the green band.
        EnergyPercent = (int)System.Math.Round(System.Math.Clamp(player.Energy, 0d, 100d), System.MidpointRounding.AwayFromZero);
        // A full bar is 74 wide, and width scales linearly with a floor of 4. So 50% gives 37, and
        // 0% still gives 4.
        EnergyBarWidth = System.Math.Clamp(EnergyPercent / 100.0 * 74d, 4d, 74d);
        // The colour bands are 70 and above for green, 45 to 69 for amber, and below 45 for red.
        EnergyBrush = EnergyPercent >= 70
            ? new SolidColorBrush(Color.Parse("#10B981"))
            : EnergyPercent >= 45
                ? new SolidColorBrush(Color.Parse("#F59E0B"))
                : new SolidColorBrush(Color.Parse("#EF4444"));

        SlotImprovisationKind improvKind = ResolveImprovisation(player, coord.SlotPosition);
        switch (improvKind)
        {
            case SlotImprovisationKind.Unavailable:
                HasAlert = true;
                // As in the row model, suspension outranks injury when both counts are positive.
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
            default:
                HasAlert = false;
                AlertBadgeText = string.Empty;
                AlertBadgeBrush = Brushes.Transparent;
                AlertBadgeTextBrush = Brushes.Transparent;
                break;
        }

        CardBackgroundBrush = new SolidColorBrush(Color.Parse("#DE0B1526"));
        // Unavailable and Improvised get a red border and Neighbor gets amber. Secondary and
        // Natural keep the neutral border, even though Secondary still shows a badge.
        bool needsRepair = improvKind is SlotImprovisationKind.Unavailable or SlotImprovisationKind.Improvised;
        CardBorderBrush = needsRepair
            ? new SolidColorBrush(Color.Parse("#EF4444"))
            : improvKind == SlotImprovisationKind.Neighbor
                ? new SolidColorBrush(Color.Parse("#F59E0B"))
                : new SolidColorBrush(Color.Parse("#475569"));

        ToolTipText = $"{player.Name} ({player.PrimaryPosition}) • OVR {player.Overall} • Clique para ver ficha";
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
    public int? PlayerId { get; }
    public string DisplayName { get; }
    public string OverallText { get; }
    public int EnergyPercent { get; }
    public double EnergyBarWidth { get; }
    public IBrush EnergyBrush { get; }
    public bool HasAlert { get; }
    public string AlertBadgeText { get; }
    public IBrush AlertBadgeBrush { get; }
    public IBrush AlertBadgeTextBrush { get; }
    public IBrush SlotTagBrush { get; }
    public IBrush SlotTagTextBrush { get; }
    public IBrush CardBackgroundBrush { get; }
    public IBrush CardBorderBrush { get; }
    public string ToolTipText { get; }

    /// <summary>
    /// The order of the checks sets priority. Unavailability outranks any position fit, then comes
    /// an exact match, then any goalkeeper mismatch, then a listed secondary position, then
    /// neighbouring positions. Anything left over counts as improvised.
    /// </summary>
    private static SlotImprovisationKind ResolveImprovisation(SquadPlayerSnapshot player, PlayerPosition slotPos)
    {
        if (player.SuspendedRounds > 0 || player.InjuryRounds > 0)
        {
            return SlotImprovisationKind.Unavailable;
        }

        // The primary position is cast by underlying value so it can be compared with the slot's
        // PlayerPosition.
        PlayerPosition natural = (PlayerPosition)player.PrimaryPosition;
        if (natural == slotPos)
        {
            return SlotImprovisationKind.Natural;
        }

        // A mismatch that involves a goalkeeper on either side is always improvised, before any
        // secondary or neighbour check can soften it.
        if (natural == PlayerPosition.GOL || slotPos == PlayerPosition.GOL)
        {
            return SlotImprovisationKind.Improvised;
        }

        // The secondary-position test is reused from SquadAndTacticsViewModel, so the pitch and
        // the tactics screen classify players the same way.
        if (SquadAndTacticsViewModel.HasSecondaryPosition(player.SecondaryPositions, slotPos))
        {
            return SlotImprovisationKind.Secondary;
        }

        // The engine's neighbour rule decides between the amber Neighbor case and the red
        // Improvised case for outfield mismatches.
        return FenlaNia.Engine.Calculations.PlayerPerformanceCalculator.AreNaturalNeighbors(natural, slotPos)
            ? SlotImprovisationKind.Neighbor
            : SlotImprovisationKind.Improvised;
    }
}
