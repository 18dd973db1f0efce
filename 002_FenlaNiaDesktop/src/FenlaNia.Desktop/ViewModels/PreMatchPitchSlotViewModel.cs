using Avalonia.Media;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// One pinned slot on the pre-match pitch canvas: player card,
/// position tag, energy bar and hover tooltip.
/// </summary>
public sealed class PreMatchPitchSlotViewModel : ViewModelBase
{
    /// <summary>
    /// Gets the player's short display name.
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Gets the position label shown in the pre-match slot tag.
    /// </summary>
    public string? SlotPositionLabel { get; }

    /// <summary>
    /// Gets the hex colour string of the player's club primary colour.
    /// </summary>
    public string ClubPrimaryColor { get; }

    /// <summary>
    /// Gets the hex colour string of the player's club secondary colour.
    /// </summary>
    public string ClubSecondaryColor { get; }

    /// <summary>
    /// Gets the overall rating text.
    /// </summary>
    public string OverallText { get; }

    /// <summary>
    /// Gets whether this slot contains the goalkeeper.
    /// </summary>
    public bool IsGoalkeeperSlot { get; }

    /// <summary>
    /// Gets the width of the player's energy bar.
    /// </summary>
    public double EnergyBarWidth { get; }

    /// <summary>
    /// Gets the fill brush of the player's energy bar.
    /// </summary>
    public IBrush EnergyBrush { get; }

    /// <summary>
    /// Gets the background fill brush for the slot tag label.
    /// </summary>
    public IBrush SlotTagBrush { get; }

    /// <summary>
    /// Gets the foreground brush for the slot tag label.
    /// </summary>
    public IBrush SlotTagTextBrush { get; }

    /// <summary>
    /// Gets the surface fill for the slot badge card.
    /// </summary>
    public IBrush CardBackgroundBrush { get; }

    /// <summary>
    /// Gets the border stroke for the slot badge card.
    /// </summary>
    public IBrush CardBorderBrush { get; }

    /// <summary>
    /// Gets the hover tooltip for the slot.
    /// </summary>
    public string TooltipText { get; }

    /// <summary>
    /// Gets the canvas left offset for the player card.
    /// </summary>
    public double CanvasLeft { get; }

    /// <summary>
    /// Gets the canvas top offset for the player card.
    /// </summary>
    public double CanvasTop { get; }
}
