using Avalonia.Media;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel for a single player row in the pre-match starters/bench list.
/// </summary>
public class PreMatchLineupRowViewModel : ViewModelBase
{
    /// <summary>
    /// Gets the player's short display name.
    /// </summary>
    public string ShortName { get; }

    /// <summary>
    /// Gets the player's overall rating text.
    /// </summary>
    public string OverallText { get; }
    public string Name { get; }

    /// <summary>
    /// Gets the position badge background brush.
    /// </summary>
    public IBrush PositionBadgeBrush { get; }

    /// <summary>
    /// Gets the position badge border brush for the badge ring.
    /// </summary>
    public IBrush PositionBorderBrush { get; }

    /// <summary>
    /// Gets the position abbreviation drawn inside the position badge.
    /// </summary>
    public string PositionCode { get; }

    /// <summary>
    /// Gets the natural-position suffix shown next to the position badge.
    /// </summary>
    public string NaturalPositionSuffix { get; }

    /// <summary>
    /// Gets the position badge text foreground brush.
    /// </summary>
    public IBrush PositionTextBrush { get; }

    /// <summary>
    /// Gets the player's energy text.
    /// </summary>
    public string EnergyText { get; }
}
