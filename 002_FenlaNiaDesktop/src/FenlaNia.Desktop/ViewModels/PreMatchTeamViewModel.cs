using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel for a single team column on the pre-match formation screen.
/// </summary>
public partial class PreMatchTeamViewModel : ObservableObject
{
    /// <summary>
    /// Gets whether the team has no recorded recent form.
    /// </summary>
    [ObservableProperty]
    private bool _hasNoRecentForm = true;

    /// <summary>
    /// Gets or sets the average overall rating text shown in the team stats row.
    /// </summary>
    [ObservableProperty]
    private string _averageOverallText = string.Empty;

    /// <summary>
    /// Gets or sets the defence strength value for the star visualization.
    /// </summary>
    [ObservableProperty]
    private int _defenseStrength = 5;

    /// <summary>
    /// Gets or sets the midfield strength value for the star visualization.
    /// </summary>
    [ObservableProperty]
    private int _midfieldStrength = 5;

    /// <summary>
    /// Gets or sets the attack strength value for the star visualization.
    /// </summary>
    [ObservableProperty]
    private int _attackStrength = 5;

    /// <summary>
    /// Gets whether the column is the home team.
    /// </summary>
    [ObservableProperty]
    private bool _isHome;

    /// <summary>
    /// Gets the slots rendered on the per-team pre-match pitch.
    /// </summary>
    public IReadOnlyList<PreMatchPitchSlotViewModel> PitchSlots { get; }

    /// <summary>
    /// Gets the starters rendered in the side-by-side preview.
    /// </summary>
    public IReadOnlyList<PreMatchLineupRowViewModel> Starters { get; }

    /// <summary>
    /// Gets whether the bench list is populated.
    /// </summary>
    public bool HasBench { get; }

    /// <summary>
    /// Gets the bench rows rendered in the side-by-side preview.
    /// </summary>
    public IReadOnlyList<PreMatchLineupRowViewModel> Bench { get; }
}
