/*
 * Holds the observable state behind the live match tactics panel: the player's current posture,
 * formation, style and intensity, a separate draft of those four values edited in the tactics
 * modal, and match readouts such as substitutions, momentum and the latest feed event. The
 * CommunityToolkit source generator turns each underscored field into a public property that
 * raises change notification when set. The NotifyPropertyChangedFor attributes make that same set
 * also notify the listed derived properties, so their bindings refresh without extra code.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class LiveMatchViewModel
{
    [ObservableProperty]
    private string _homePostureLabel = "-";

    [ObservableProperty]
    private string _awayPostureLabel = "-";

    /// <summary>
    /// Setting the posture also notifies all five posture flags, so every flag binding re-reads its
    /// state; a flag left out of this list would stay stale in the view.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUltraDefensivePosture))]
    [NotifyPropertyChangedFor(nameof(IsDefensivePosture))]
    [NotifyPropertyChangedFor(nameof(IsBalancedPosture))]
    [NotifyPropertyChangedFor(nameof(IsOffensivePosture))]
    [NotifyPropertyChangedFor(nameof(IsAllOutAttackPosture))]
    private TacticalPosture _currentPlayerPosture = TacticalPosture.Balanced;

    [ObservableProperty]
    private Formation _currentPlayerFormation = Formation.F433;

    /// <summary>
    /// The four style flags are notified together for the same reason as the posture flags.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBalancedStyle))]
    [NotifyPropertyChangedFor(nameof(IsPossessionStyle))]
    [NotifyPropertyChangedFor(nameof(IsCounterAttackStyle))]
    [NotifyPropertyChangedFor(nameof(IsHighPressStyle))]
    private TacticalStyle _currentPlayerStyle = TacticalStyle.Balanced;

    [ObservableProperty]
    private TacticalIntensity _currentPlayerIntensity = TacticalIntensity.Moderate;

    [ObservableProperty]
    private StyleChoiceViewModel? _selectedStyleChoice;

    [ObservableProperty]
    private IntensityChoiceViewModel? _selectedIntensityChoice;

    [ObservableProperty]
    private PostureChoiceViewModel? _selectedPostureChoice;

    [ObservableProperty]
    private bool _useFooterButtonGroups;

    /// <summary>
    /// Changing this count re-raises both remaining-substitution values and the badge text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SubstitutionsRemaining))]
    [NotifyPropertyChangedFor(nameof(SubstitutionsRemainingAfterDraft))]
    [NotifyPropertyChangedFor(nameof(TacticsSubstitutionsBadgeText))]
    private int _substitutionsUsed;

    [ObservableProperty]
    private LiveFeedEventViewModel? _latestFeedEvent;

    [ObservableProperty]
    private bool _hasAnyGoals;

    [ObservableProperty]
    private double _homeMomentumPercent = 50;

    /// <summary>
    /// Starts at 50%, matching the initial home momentum above.
    /// </summary>
    [ObservableProperty]
    private string _momentumSummaryText = "MOMENTUM 50%";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCoachActionFeedback))]
    private string? _coachActionFeedback;

    /// <summary>
    /// Opening or closing the modal re-evaluates CanTogglePausePlay.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    private bool _isTacticsModalOpen;

    /// <summary>
    /// Each draft field notifies the same three pending-change properties, so editing any draft
    /// value refreshes them all. Unlike the current values, drafts have no initializer and start at
    /// the enum's zero value until assigned.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingTacticsChanges))]
    [NotifyPropertyChangedFor(nameof(CanConfirmTacticsModal))]
    [NotifyPropertyChangedFor(nameof(PendingChangesSummaryText))]
    private Formation _draftFormation;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingTacticsChanges))]
    [NotifyPropertyChangedFor(nameof(CanConfirmTacticsModal))]
    [NotifyPropertyChangedFor(nameof(PendingChangesSummaryText))]
    private TacticalStyle _draftStyle;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingTacticsChanges))]
    [NotifyPropertyChangedFor(nameof(CanConfirmTacticsModal))]
    [NotifyPropertyChangedFor(nameof(PendingChangesSummaryText))]
    private TacticalPosture _draftPosture;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingTacticsChanges))]
    [NotifyPropertyChangedFor(nameof(CanConfirmTacticsModal))]
    [NotifyPropertyChangedFor(nameof(PendingChangesSummaryText))]
    private TacticalIntensity _draftIntensity;

    /// <summary>
    /// A change here also notifies HasTacticsModalError, and the hint below does the same for
    /// HasTacticsModalSelectionHint.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTacticsModalError))]
    private string? _tacticsModalError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTacticsModalSelectionHint))]
    private string _tacticsModalSelectionHint = string.Empty;
}
