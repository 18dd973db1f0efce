/*
 * Holds the bindable state of the live match view model as private fields. The CommunityToolkit
 * MVVM source generator turns each field into a public property that raises a change notification
 * when set. Many fields also name computed properties of the class in NotifyPropertyChangedFor
 * attributes, so a change to the field tells the view to re-read those dependent values as well,
 * such as command availability, labels and icons. State must be set through the generated
 * properties rather than the fields, or none of these notifications fire.
 */
using System;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class LiveMatchViewModel : ObservableObject, IDisposable
{
    [ObservableProperty]
    private int _awayGoals;

    [ObservableProperty]
    private string _clockDisplay;

    [ObservableProperty]
    private string _phaseLabel;

    /// <summary>
    /// A speed change also re-notifies the pause flag, the three speed toggles, the pause/play icon
    /// and tooltip, and the speed status label, since each is listed here as depending on the
    /// current speed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPaused))]
    [NotifyPropertyChangedFor(nameof(IsSpeed1x))]
    [NotifyPropertyChangedFor(nameof(IsSpeed2x))]
    [NotifyPropertyChangedFor(nameof(IsSpeed4x))]
    [NotifyPropertyChangedFor(nameof(PausePlayIcon))]
    [NotifyPropertyChangedFor(nameof(PausePlayTooltip))]
    [NotifyPropertyChangedFor(nameof(SpeedStatusLabel))]
    [NotifyPropertyChangedFor(nameof(HasSpeedStatusLabel))]
    private LiveMatchSpeed _currentSpeed;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SoundToggleIcon))]
    [NotifyPropertyChangedFor(nameof(SoundToggleLabel))]
    private bool _isSoundMuted;

    /// <summary>
    /// Finishing the match has the widest set of dependents: the tactics, pause, speed and skip
    /// controls, the statistics tab and header texts, and the bottom-right action. Any new property
    /// that reads this flag must be added here, or its binding will show a stale value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanChangeLiveTactics))]
    [NotifyPropertyChangedFor(nameof(CanOpenTacticsModal))]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    [NotifyPropertyChangedFor(nameof(CanSelectSpeed))]
    [NotifyPropertyChangedFor(nameof(CanSkipToEnd))]
    [NotifyPropertyChangedFor(nameof(StatsTabButtonLabel))]
    [NotifyPropertyChangedFor(nameof(StatisticsHeaderTitle))]
    [NotifyPropertyChangedFor(nameof(StatisticsStatusBadge))]
    [NotifyPropertyChangedFor(nameof(HasStatisticsStatusBadge))]
    [NotifyPropertyChangedFor(nameof(ShowBottomRightActionButton))]
    [NotifyPropertyChangedFor(nameof(BottomRightActionText))]
    [NotifyPropertyChangedFor(nameof(IsBottomRightActionEnabled))]
    [NotifyPropertyChangedFor(nameof(CanConfirmTacticsModal))]
    private bool _isMatchFinished;

    /// <summary>
    /// Entering post-match re-notifies live mode and the same control availability flags that the
    /// finished flag touches, apart from live tactics.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLiveMode))]
    [NotifyPropertyChangedFor(nameof(CanOpenTacticsModal))]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    [NotifyPropertyChangedFor(nameof(CanSelectSpeed))]
    [NotifyPropertyChangedFor(nameof(CanSkipToEnd))]
    private bool _isPostMatch;

    /// <summary>
    /// The half-time wait and the post-match summary wait below share most of their dependents, so
    /// a property added to one list often belongs in the other too.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    [NotifyPropertyChangedFor(nameof(ShowBottomRightActionButton))]
    [NotifyPropertyChangedFor(nameof(StatsTabButtonLabel))]
    [NotifyPropertyChangedFor(nameof(StatisticsHeaderTitle))]
    [NotifyPropertyChangedFor(nameof(StatisticsStatusBadge))]
    [NotifyPropertyChangedFor(nameof(HasStatisticsStatusBadge))]
    [NotifyPropertyChangedFor(nameof(BottomRightActionText))]
    [NotifyPropertyChangedFor(nameof(IsBottomRightActionEnabled))]
    [NotifyPropertyChangedFor(nameof(SpeedStatusLabel))]
    [NotifyPropertyChangedFor(nameof(HasSpeedStatusLabel))]
    private bool _isAwaitingHalfTimeResume;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanOpenTacticsModal))]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    [NotifyPropertyChangedFor(nameof(ShowBottomRightActionButton))]
    [NotifyPropertyChangedFor(nameof(BottomRightActionText))]
    [NotifyPropertyChangedFor(nameof(IsBottomRightActionEnabled))]
    [NotifyPropertyChangedFor(nameof(SpeedStatusLabel))]
    [NotifyPropertyChangedFor(nameof(HasSpeedStatusLabel))]
    private bool _isAwaitingPostMatchSummary;

    [ObservableProperty]
    private bool _isGoalHighlightActive;

    /// <summary>
    /// The latest event border brush and thickness are plain observable values with no dependents.
    /// </summary>
    [ObservableProperty]
    private IBrush _latestEventBorderBrush;

    [ObservableProperty]
    private Thickness _latestEventBorderThickness;

    /// <summary>
    /// The center area starts on the feed tab, and only the two tab-active flags are re-notified
    /// when it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFeedTabActive))]
    [NotifyPropertyChangedFor(nameof(IsStatsTabActive))]
    private LiveCenterTab _activeCenterTab = LiveCenterTab.Feed;

    /// <summary>
    /// The post-match area starts on the summary tab, and changing it re-notifies only its two
    /// tab-active flags.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPostMatchSummaryTabActive))]
    [NotifyPropertyChangedFor(nameof(IsPostMatchEventsTabActive))]
    private PostMatchTab _activePostMatchTab = PostMatchTab.Summary;

    [ObservableProperty]
    private string _homeFormationLabel;

    [ObservableProperty]
    private string _awayFormationLabel;
}
