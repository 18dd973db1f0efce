/*
 * Turns one bench position and its optional player snapshot into fixed display values: text, an
 * energy bar, an unavailability badge and card brushes. Everything is computed once in the
 * constructor and exposed through get-only properties, so a change to the player or to the swap
 * selection needs a new instance. An empty slot returns early with placeholder values and a label
 * built from the bench order, e.g. order 3 gives "R3".
 */
using System;
using System.Globalization;
using Avalonia.Media;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed class BenchSlotViewModel
{
    /// <summary>
    /// Holds the snapshot's player id, or null when the slot has no player; PlayerId exposes it
    /// read-only.
    /// </summary>
    private readonly int? _playerId;

    public BenchSlotViewModel(int lineupSlot, int benchOrder, SquadPlayerSnapshot? player, bool isSelectedForSwap)
    {
        LineupSlot = lineupSlot;
        BenchOrder = benchOrder;
        IsSelectedForSwap = isSelectedForSwap;
        // Built from LineupSlot with invariant culture, in the same "slot:N" form that
        // PitchSlotViewModel uses, so bench and pitch cards share one key format.
        DragPayloadKey = $"slot:{lineupSlot.ToString(CultureInfo.InvariantCulture)}";

        if (player is null)
        {
            HasPlayer = false;
            _playerId = null;
            DisplayName = "Vaga livre";
            PositionLabel = $"R{benchOrder}";
            OverallText = "--";
            // Zero here, unlike a player's bar, which never drops below 3.
            EnergyBarWidth = 0;
            EnergyBrush = new SolidColorBrush(Color.Parse("#475569"));
            PositionBadgeBrush = new SolidColorBrush(Color.Parse("#1E293B"));
            PositionTextBrush = new SolidColorBrush(Color.Parse("#94A3B8"));
            HasUnavailableAlert = false;
            UnavailableBadge = string.Empty;
            CardBackgroundBrush = isSelectedForSwap
                ? new SolidColorBrush(Color.Parse("#173B4E"))
                : new SolidColorBrush(Color.Parse("#0E1626"));
            CardBorderBrush = isSelectedForSwap
                ? new SolidColorBrush(Color.Parse("#38BDF8"))
                : new SolidColorBrush(Color.Parse("#263552"));
            return;
        }

        HasPlayer = true;
        _playerId = player.PlayerId;
        DisplayName = SquadFormationLayout.FormatShortPlayerName(player.Name);
        PositionLabel = player.PrimaryPosition.ToString();
        OverallText = player.Overall.ToString(CultureInfo.InvariantCulture);
        // Energy is clamped to 0–100 and rounded half away from zero, so 69.5 becomes 70 and lands
        // in the top brush band; values above 100 count as 100.
        int energyPercent = (int)Math.Round(Math.Clamp(player.Energy, 0d, 100d), MidpointRounding.AwayFromZero);
        // Scales the percent to a bar 36 wide with a floor of 3, so 50% gives 18 and 0% still
        // shows 3.
        EnergyBarWidth = Math.Clamp(energyPercent / 100d * 36d, 3d, 36d);
        EnergyBrush = energyPercent >= 70
            ? new SolidColorBrush(Color.Parse("#10B981"))
            : energyPercent >= 45
                ? new SolidColorBrush(Color.Parse("#F59E0B"))
                : new SolidColorBrush(Color.Parse("#EF4444"));
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(player.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(player.PrimaryPosition)));
        HasUnavailableAlert = player.SuspendedRounds > 0 || player.InjuryRounds > 0;
        // Suspension wins over injury when both counters are positive.
        UnavailableBadge = player.SuspendedRounds > 0 ? "SUSP" : player.InjuryRounds > 0 ? "LES" : string.Empty;
        CardBackgroundBrush = isSelectedForSwap
            ? new SolidColorBrush(Color.Parse("#173B4E"))
            : new SolidColorBrush(Color.Parse("#172238"));
        // Swap selection overrides the unavailability border, so a selected suspended player shows
        // the selection brush.
        CardBorderBrush = isSelectedForSwap
            ? new SolidColorBrush(Color.Parse("#38BDF8"))
            : HasUnavailableAlert
                ? new SolidColorBrush(Color.Parse("#EF4444"))
                : new SolidColorBrush(Color.Parse("#334155"));
    }

    public int LineupSlot { get; }

    public int BenchOrder { get; }

    public bool HasPlayer { get; }

    public int? PlayerId
    {
        get => _playerId;
    }

    public string DisplayName { get; }

    public string PositionLabel { get; }

    public string OverallText { get; }

    public double EnergyBarWidth { get; }

    public IBrush EnergyBrush { get; }

    public IBrush PositionBadgeBrush { get; }

    public IBrush PositionTextBrush { get; }

    public bool HasUnavailableAlert { get; }

    public string UnavailableBadge { get; }

    public IBrush CardBackgroundBrush { get; }

    public IBrush CardBorderBrush { get; }

    public bool IsSelectedForSwap { get; }

    public string DragPayloadKey { get; }
}
