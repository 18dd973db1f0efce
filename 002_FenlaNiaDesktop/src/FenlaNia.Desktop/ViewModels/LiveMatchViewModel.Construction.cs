/*
 * Builds the live match view model and derives most of what the match screen binds to. The
 * constructor checks its required arguments, falls back to default timers and sound service when
 * none are passed, and creates a `MatchSession` from the launch setup. It then registers player
 * snapshots for both squads, derives club brushes and creates empty collections. Last, it seeds
 * the style, intensity and posture choices from the player's current tactics before refreshing the
 * projection and applying 1x speed. Most properties either read the launch snapshot or combine
 * match-state flags such as finished, post-match, half-time and an open tactics modal. The draft
 * members hold tactics-modal edits, which are compared with the values captured when the modal
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Simulation;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class LiveMatchViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Both event containers are readonly, so they are only emptied or refilled in place and never
    /// replaced.
    /// </summary>
    private readonly List<MatchEvent> _revealedEvents = new();
    private readonly Queue<MatchEvent> _pendingEvents = new();
    /// <summary>
    /// Starts at 1x, the same speed the constructor applies at its end.
    /// </summary>
    private LiveMatchSpeed _lastActiveSpeed = LiveMatchSpeed.Speed1x;
    /// <summary>
    /// Goal highlight brushes start as the default event border brush and white until other values
    /// are assigned.
    /// </summary>
    private IBrush _goalPrimaryBrush = DefaultLatestEventBorderBrush;
    private IBrush _goalSecondaryBrush = Brushes.White;
    /// <summary>
    /// Pre-sized for eleven entries, one full starting lineup. `PendingChangesSummaryText` treats
    /// an empty list with the modal closed as meaning there is no draft at all.
    /// </summary>
    private readonly List<DraftPitchEntry> _draftPitchEntries = new(11);
    /// <summary>
    /// Its count drives `SubstitutionsRemainingAfterDraft`, `HasPendingSubstitutions`,
    /// `HasPendingTacticsChanges` and the pending-changes summary.
    /// </summary>
    private readonly List<DraftSubEntry> _pendingDraftSubs = new();
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    private int[] _initialModalSlotPlayerIds = Array.Empty<int>();

    /// <summary>
    /// Starts in the same minute format that `FormatEventMinute` produces for minute zero with no
    /// stoppage time.
    /// </summary>
    [ObservableProperty] private string _clockDisplay = "00'";
    [ObservableProperty] private string _phaseLabel = "Pré-jogo";
    /// <summary>
    /// Every property derived from the speed is listed here. A new speed-dependent property must be
    /// added to this list, or the view won't refresh it when the speed changes.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsPaused), nameof(IsSpeed1x), nameof(IsSpeed2x), nameof(IsSpeed4x), nameof(PausePlayIcon), nameof(PausePlayTooltip), nameof(SpeedStatusLabel), nameof(HasSpeedStatusLabel))]
    private LiveMatchSpeed _currentSpeed = LiveMatchSpeed.Speed1x;
    /// <summary>
    /// The latest-event border starts with the shared default brush and thickness.
    /// </summary>
    [ObservableProperty] private IBrush _latestEventBorderBrush = DefaultLatestEventBorderBrush;
    [ObservableProperty] private Thickness _latestEventBorderThickness = DefaultLatestEventBorderThickness;
    [ObservableProperty] private string _homeFormationLabel = "4-4-2";
    [ObservableProperty] private string _awayFormationLabel = "4-4-2";
    [ObservableProperty] private string _homePostureLabel = "Equilibrada";
    [ObservableProperty] private string _awayPostureLabel = "Equilibrada";
    [ObservableProperty] private bool _useFooterButtonGroups = true;
    /// <summary>
    /// 50 means an even split between the two sides at kick-off, which matches the initial summary
    /// text.
    /// </summary>
    [ObservableProperty] private double _homeMomentumPercent = 50d;
    [ObservableProperty] private string _momentumSummaryText = "Partida equilibrada no meio-campo";
    /// <summary>
    /// Changing the hint also raises a change for `HasTacticsModalSelectionHint`, which tests it
    /// for blank text.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasTacticsModalSelectionHint))] private string _tacticsModalSelectionHint = string.Empty;
    /// <summary>
    /// The post-match labels stay empty until the match result is filled in.
    /// </summary>
    [ObservableProperty] private string _postMatchAttendanceLabel = string.Empty;
    [ObservableProperty] private string _postMatchTicketRevenueLabel = string.Empty;
    [ObservableProperty] private string _manOfTheMatchName = string.Empty;
    [ObservableProperty] private string _manOfTheMatchClubAbbreviation = string.Empty;
    [ObservableProperty] private string _manOfTheMatchPosition = string.Empty;
    [ObservableProperty] private string _manOfTheMatchRatingText = string.Empty;
    [ObservableProperty] private string _manOfTheMatchStatsSummary = string.Empty;

    /// <summary>
    /// Throws `ArgumentNullException` for any missing required dependency. The timers and the sound
    /// service are optional and get defaults. The session must exist before the tactics are read
    /// further down, and all collections must exist before `RefreshLiveProjection` runs.
    /// </summary>
    public LiveMatchViewModel(
        CareerSessionService sessionService,
        LiveMatchLaunchSnapshot launch,
        Action onRoundConsolidated,
        Action<ShellSection> onExitToShell,
        ILiveMatchTimer? timer = null,
        IMatchSoundService? soundService = null,
        ILiveMatchTimer? goalBlinkTimer = null)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _launch = launch ?? throw new ArgumentNullException(nameof(launch));
        _onRoundConsolidated = onRoundConsolidated ?? throw new ArgumentNullException(nameof(onRoundConsolidated));
        _onExitToShell = onExitToShell ?? throw new ArgumentNullException(nameof(onExitToShell));
        // Without an injected service, Windows uses the shared Windows sound service and other
        // systems use the null service. In both cases, enabling follows the inverse of the mute
        // flag.
        _soundService = soundService ?? (OperatingSystem.IsWindows() ? WindowsMatchSoundService.Shared : NullMatchSoundService.Instance);
        _soundService.IsEnabled = !IsSoundMuted;
        // Created from the launch setup before anything reads phase or tactics from `_session`.
        _session = new MatchSession(launch.MatchSetup);
        // A default Avalonia timer is created only when no timer is passed; the tick handler is
        // attached either way.
        _timer = timer ?? AvaloniaLiveMatchTimer.CreateDefault();
        _timer.Tick += OnTimerTick;
        _goalBlinkTimer = goalBlinkTimer ?? AvaloniaLiveMatchTimer.CreateDefault();
        // A 250 ms interval gives four blink ticks per second.
        _goalBlinkTimer.Interval = TimeSpan.FromMilliseconds(250);
        _goalBlinkTimer.Tick += OnGoalBlinkTick;
        // These capacities are only initial sizes; the set and dictionary grow if the squads are
        // larger.
        _starterIds = new HashSet<int>(22);
        _playerSnapshotsById = new Dictionary<int, PlayerSnapshot>(36);
        // The flag marks starters (`true`) versus bench players (`false`) for each side's squads.
        RegisterSnapshots(launch.MatchSetup.Home.Starters, true);
        RegisterSnapshots(launch.MatchSetup.Home.Bench, false);
        RegisterSnapshots(launch.MatchSetup.Away.Starters, true);
        RegisterSnapshots(launch.MatchSetup.Away.Bench, false);
        // The header stripe uses the colours of the club on the player's side. For example, when
        // the player is away, the away club's primary and secondary colours are used.
        ClubStripeHex = ClubVisualHelper.GetHeaderStripeHex(
            PlayerSide == TeamSide.Home ? launch.HomeClub.PrimaryColor : launch.AwayClub.PrimaryColor,
            PlayerSide == TeamSide.Home ? launch.HomeClub.SecondaryColor : launch.AwayClub.SecondaryColor);
        // `Color.Parse` throws if the helper returns text that is not a colour, so the constructor
        // would fail here.
        ClubStripeBrush = new SolidColorBrush(Color.Parse(ClubStripeHex));
        HomeAccentBrush = new SolidColorBrush(Color.Parse(ClubVisualHelper.GetHeaderStripeHex(launch.HomeClub.PrimaryColor, launch.HomeClub.SecondaryColor)));
        // The away accent is computed from the home primary colour as well as the away colours, so
        // it can change with the home club's colour.
        AwayAccentBrush = new SolidColorBrush(ClubVisualHelper.GetAwayMomentumColor(launch.HomeClub.PrimaryColor, launch.AwayClub.PrimaryColor, launch.AwayClub.SecondaryColor));
        HomePitchPlayers = new ObservableCollection<LivePitchPlayerViewModel>();
        AwayPitchPlayers = new ObservableCollection<LivePitchPlayerViewModel>();
        HomeGoalScorers = new ObservableCollection<GoalScorerLineViewModel>();
        AwayGoalScorers = new ObservableCollection<GoalScorerLineViewModel>();
        FeedHistory = new ObservableCollection<LiveFeedEventViewModel>();
        LiveStatRows = new ObservableCollection<LiveMatchStatRowViewModel>();
        DraftPitchSlots = new ObservableCollection<LiveTacticsPitchSlotViewModel>();
        DraftStarterLineup = new ObservableCollection<LiveTacticsStarterItemViewModel>();
        DraftBenchPlayers = new ObservableCollection<LiveTacticsBenchPlayerViewModel>();
        PendingSubstitutions = new ObservableCollection<PendingSubstitutionItemViewModel>();
        DraftFormationChoices = new ObservableCollection<FormationChoiceViewModel>();
        DraftStyleChoices = new ObservableCollection<StyleChoiceViewModel>();
        DraftPostureChoices = new ObservableCollection<PostureChoiceViewModel>();
        DraftIntensityChoices = new ObservableCollection<IntensityChoiceViewModel>();
        HomeFinalRatings = new ObservableCollection<PostMatchPlayerRatingViewModel>();
        AwayFinalRatings = new ObservableCollection<PostMatchPlayerRatingViewModel>();
        OtherRoundFixtures = new ObservableCollection<PostMatchOtherFixtureViewModel>();
        // Tactics are read once. Each choice is marked selected when it equals the current value,
        // so each list starts with the player's current style, intensity or posture selected.
        var initialPlayerTactics = _session.GetCurrentTactics(PlayerSide);
        StyleChoices = new ObservableCollection<StyleChoiceViewModel>(Enum.GetValues<TacticalStyle>().Select(s => new StyleChoiceViewModel(s, SquadFormationLayout.GetStyleLabel(s), s == initialPlayerTactics.Style)));
        IntensityChoices = new ObservableCollection<IntensityChoiceViewModel>(Enum.GetValues<TacticalIntensity>().Select(s => new IntensityChoiceViewModel(s, SquadFormationLayout.GetIntensityLabel(s), s == initialPlayerTactics.Intensity)));
        // Postures follow the helper's `OrderedPostures` sequence rather than enum order.
        PostureChoices = new ObservableCollection<PostureChoiceViewModel>(SquadFormationLayout.OrderedPostures.Select(p => new PostureChoiceViewModel(p, SquadFormationLayout.GetPostureLabel(p), p == initialPlayerTactics.Posture)));
        // The projection runs only after every collection above has been created, and the speed is
        // applied last.
        RefreshLiveProjection();
        ApplySpeed(LiveMatchSpeed.Speed1x);
    }

    // --- Computed displays ---
    public string PackDirectory => _sessionService.PackDirectory;
    public int FixtureId => _launch.FixtureId;
    public int RoundNumber => _launch.RoundNumber;
    public int TotalRounds => _launch.TotalRounds;
    public string CompetitionNameLabel => _launch.CompetitionName;
    public DifficultyLevel Difficulty => _launch.Difficulty;
    /// <summary>
    /// A cup match with a blank stage shows "Copa", and one with stage "Final" shows "Copa •
    /// Final". A league match in round 3 of 38 shows "Rodada 3 de 38".
    /// </summary>
    public string RoundHeaderLabel => _launch.IsCup
        ? string.IsNullOrWhiteSpace(_launch.StageLabel) ? "Copa" : $"Copa • {_launch.StageLabel}"
        : $"Rodada {_launch.RoundNumber} de {_launch.TotalRounds}";
    public string StadiumLabel => _launch.StadiumName;
    public bool IsDerby => _launch.MatchSetup.IsDerby;
    public TeamSide PlayerSide => _launch.PlayerSide;
    public bool IsPlayerHome => _launch.PlayerSide == TeamSide.Home;
    public bool IsPlayerAway => _launch.PlayerSide == TeamSide.Away;
    /// <summary>
    /// The opponent's posture is shown only on Easy; the player's own side always shows its
    /// posture.
    /// </summary>
    public bool ShowOpponentPosture => _launch.Difficulty == DifficultyLevel.Easy;
    public bool ShowHomePosture => IsPlayerHome || ShowOpponentPosture;
    public bool ShowAwayPosture => IsPlayerAway || ShowOpponentPosture;
    public string HomeShortName => _launch.HomeClub.ShortName;
    public string HomeAbbreviation => _launch.HomeClub.Abbreviation;
    public string HomePrimaryColor => _launch.HomeClub.PrimaryColor;
    public string HomeSecondaryColor => _launch.HomeClub.SecondaryColor;
    public string HomeCrestFile => _launch.HomeClub.CrestFile;
    public string AwayShortName => _launch.AwayClub.ShortName;
    public string AwayAbbreviation => _launch.AwayClub.Abbreviation;
    public string AwayPrimaryColor => _launch.AwayClub.PrimaryColor;
    public string AwaySecondaryColor => _launch.AwayClub.SecondaryColor;
    public string AwayCrestFile => _launch.AwayClub.CrestFile;
    public string PlayerClubShortName => IsPlayerHome ? HomeShortName : AwayShortName;

    public string ClubStripeHex { get; }
    public IBrush ClubStripeBrush { get; }
    public IBrush HomeAccentBrush { get; }
    public IBrush AwayAccentBrush { get; }
    public ILiveMatchTimer Timer => _timer;
    public ILiveMatchTimer GoalBlinkTimer => _goalBlinkTimer;
    public MatchResult? FinalMatchResult { get; private set; }
    public PostMatchRoundSnapshot? PostMatchSnapshot { get; private set; }
    public IReadOnlyList<MatchCommand> RecordedCommands => _session.AppliedCommands;
    public Color GoalHighlightPrimaryColor { get; private set; }
    public Color GoalHighlightSecondaryColor { get; private set; }
    public TeamSide? GoalHighlightSide { get; private set; }
    public bool IsDramaticHoldActive => _dramaticHoldKind != DramaticHoldKind.None;
    public bool IsPenaltySuspenseActive => _dramaticHoldKind == DramaticHoldKind.PenaltySuspense;
    public bool IsLiveMode => !IsPostMatch;
    public bool IsPaused => CurrentSpeed == LiveMatchSpeed.Paused;
    public bool IsSpeed1x => CurrentSpeed == LiveMatchSpeed.Speed1x;
    public bool IsSpeed2x => CurrentSpeed == LiveMatchSpeed.Speed2x;
    public bool IsSpeed4x => CurrentSpeed == LiveMatchSpeed.Speed4x;
    public string PausePlayIcon => IsPaused ? "▶" : "⏸";
    public string PausePlayTooltip => IsPaused ? "Retomar partida (Espaço)" : "Pausar partida (Espaço)";
    /// <summary>
    /// Pausing is blocked while player detail or the tactics modal is open, at half-time, while
    /// awaiting the summary, and once the match is over.
    /// </summary>
    public bool CanTogglePausePlay => !HasSelectedPlayerDetail && !IsMatchFinished && !IsPostMatch && !IsAwaitingHalfTimeResume && !IsAwaitingPostMatchSummary && !IsTacticsModalOpen;
    public bool CanSelectSpeed => !IsMatchFinished && !IsPostMatch;
    public bool CanSkipToEnd => !IsMatchFinished && !IsPostMatch;
    /// <summary>
    /// Unlike `CanSelectSpeed`, this is also blocked during a penalty shootout and while awaiting
    /// the post-match summary.
    /// </summary>
    public bool CanOpenTacticsModal => !IsMatchFinished && !IsPostMatch && !IsAwaitingPostMatchSummary && _session.Phase != MatchPhase.PenaltyShootout;
    public string TacticsButtonText => "Tática";
    public bool ShowBottomRightActionButton => IsAwaitingHalfTimeResume || IsAwaitingPostMatchSummary;
    /// <summary>
    /// Finished takes priority over half-time; otherwise the live label is used.
    /// </summary>
    public string StatsTabButtonLabel => IsMatchFinished ? "Estatísticas da Partida" : IsAwaitingHalfTimeResume ? "Estatísticas do 1º Tempo" : "Estatísticas ao Vivo";
    public string StatisticsHeaderTitle => IsMatchFinished ? "Estatísticas da Partida" : IsAwaitingHalfTimeResume ? "Estatísticas do 1º Tempo" : "Estatísticas ao Vivo";
    public string? StatisticsStatusBadge => IsMatchFinished ? "FIM DE JOGO" : IsAwaitingHalfTimeResume ? "INTERVALO" : null;
    public bool HasStatisticsStatusBadge => !string.IsNullOrWhiteSpace(StatisticsStatusBadge);
    public string BottomRightActionText => IsAwaitingPostMatchSummary ? "Ir para o Resumo" : IsAwaitingHalfTimeResume ? "Começar 2º Tempo" : string.Empty;
    public bool IsBottomRightActionEnabled => IsAwaitingPostMatchSummary || IsAwaitingHalfTimeResume;
    /// <summary>
    /// At half-time this returns null, so `HasSpeedStatusLabel` is false. Awaiting the summary
    /// overrides the speed text, and an unlisted speed value falls back to "1x".
    /// </summary>
    public string? SpeedStatusLabel => IsAwaitingHalfTimeResume ? null : IsAwaitingPostMatchSummary ? "Fim de jogo" : CurrentSpeed switch
    {
        LiveMatchSpeed.Paused => "Pausado",
        LiveMatchSpeed.Speed1x => "Velocidade 1x",
        LiveMatchSpeed.Speed2x => "Velocidade 2x",
        LiveMatchSpeed.Speed4x => "Velocidade 4x",
        _ => "1x"
    };
    public bool HasSpeedStatusLabel => !string.IsNullOrWhiteSpace(SpeedStatusLabel);
    public string SoundToggleIcon => IsSoundMuted ? "🔇" : "🔊";
    public string SoundToggleLabel => IsSoundMuted ? "Mudo" : "Som";
    public bool IsFeedTabActive => ActiveCenterTab == LiveCenterTab.Feed;
    public bool IsStatsTabActive => ActiveCenterTab == LiveCenterTab.Statistics;
    public bool IsPostMatchSummaryTabActive => ActivePostMatchTab == PostMatchTab.Summary;
    public bool IsPostMatchEventsTabActive => ActivePostMatchTab == PostMatchTab.EventsAndStats;
    public bool IsUltraDefensivePosture => CurrentPlayerPosture == TacticalPosture.RetrancaMaxima;
    public bool IsDefensivePosture => CurrentPlayerPosture == TacticalPosture.Defensiva;
    public bool IsBalancedPosture => CurrentPlayerPosture == TacticalPosture.Equilibrada;
    public bool IsOffensivePosture => CurrentPlayerPosture == TacticalPosture.Ofensiva;
    public bool IsAllOutAttackPosture => CurrentPlayerPosture == TacticalPosture.TudoOuNada;
    public bool IsBalancedStyle => CurrentPlayerStyle == TacticalStyle.Equilibrado;
    public bool IsPossessionStyle => CurrentPlayerStyle == TacticalStyle.PosseDeBola;
    public bool IsCounterAttackStyle => CurrentPlayerStyle == TacticalStyle.ContraAtaque;
    public bool IsHighPressStyle => CurrentPlayerStyle == TacticalStyle.PressaoAlta;
    public bool CanChangeLiveTactics => !IsMatchFinished && _session.Phase != MatchPhase.PenaltyShootout;
    /// <summary>
    /// The limit is five. For example, with 3 substitutions used, 2 remain. The result is clamped
    /// so it never goes below zero.
    /// </summary>
    public int SubstitutionsRemaining => Math.Max(0, 5 - SubstitutionsUsed);
    /// <summary>
    /// Draft substitutions are subtracted too. With 2 remaining and 3 drafted, this gives 0, not
    /// -1.
    /// </summary>
    public int SubstitutionsRemainingAfterDraft => Math.Max(0, SubstitutionsRemaining - _pendingDraftSubs.Count);
    /// <summary>
    /// The badge reports the count after draft substitutions, out of the fixed total of five.
    /// </summary>
    public string TacticsSubstitutionsBadgeText => $"Substituições: restam {SubstitutionsRemainingAfterDraft} de {5}";
    public bool HasCoachActionFeedback => !string.IsNullOrWhiteSpace(CoachActionFeedback);
    public bool HasTacticsModalSelectionHint => !string.IsNullOrWhiteSpace(TacticsModalSelectionHint);
    public bool HasTacticsModalError => !string.IsNullOrWhiteSpace(TacticsModalError);
    public bool HasPendingSubstitutions => _pendingDraftSubs.Count > 0;
    public bool HasPostMatchRoundBanner => !string.IsNullOrWhiteSpace(PostMatchRoundBannerText);
    /// <summary>
    /// True when any draft tactic differs from its value when the modal opened, when any
    /// substitution is drafted, or when slots were reorganized.
    /// </summary>
    public bool HasPendingTacticsChanges => DraftFormation != _initialModalFormation || DraftStyle != _initialModalStyle || DraftPosture != _initialModalPosture || DraftIntensity != _initialModalIntensity || _pendingDraftSubs.Count > 0 || HasDraftSlotReorganization();
    /// <summary>
    /// Confirming also requires the match not to be finished.
    /// </summary>
    public bool CanConfirmTacticsModal => HasPendingTacticsChanges && !IsMatchFinished;

    /// <summary>
    /// Builds a summary from the same checks as `HasPendingTacticsChanges`, listed in a fixed
    /// order.
    /// </summary>
    public string PendingChangesSummaryText
    {
        get
        {
            // With the modal closed and no draft entries, the draft fields are not compared at
            // all.
            if (!IsTacticsModalOpen && _draftPitchEntries.Count == 0)
                return "Nenhuma alteração pendente.";

            // Room for the five kinds of change checked below.
            var parts = new List<string>(5);
            if (DraftFormation != _initialModalFormation) parts.Add("Esquema " + FormationDefinition.GetDisplayName(DraftFormation));
            if (DraftStyle != _initialModalStyle) parts.Add("Estilo " + SquadFormationLayout.GetStyleLabel(DraftStyle));
            if (DraftPosture != _initialModalPosture) parts.Add("Postura " + SquadFormationLayout.GetPostureLabel(DraftPosture));
            if (DraftIntensity != _initialModalIntensity) parts.Add("Intensidade " + SquadFormationLayout.GetIntensityLabel(DraftIntensity));
            // Uses the singular for exactly one substitution; for example, 3 gives "3
            // substituições".
            if (_pendingDraftSubs.Count > 0) parts.Add(_pendingDraftSubs.Count == 1 ? "1 substituição" : $"{_pendingDraftSubs.Count} substituições");
            if (HasDraftSlotReorganization()) parts.Add("Posições reorganizadas");

            // For a changed style plus 2 substitutions this yields "Pendentes: Estilo … • 2
            // substituições". With no differences, it returns the same text as the closed-modal
            // case.
            return parts.Count > 0 ? "Pendentes: " + string.Join(" • ", parts) : "Nenhuma alteração pendente.";
        }
    }

    // --- Collections ---
    public ObservableCollection<LivePitchPlayerViewModel> HomePitchPlayers { get; }
    public ObservableCollection<LivePitchPlayerViewModel> AwayPitchPlayers { get; }
    public ObservableCollection<GoalScorerLineViewModel> HomeGoalScorers { get; }
    public ObservableCollection<GoalScorerLineViewModel> AwayGoalScorers { get; }
    public ObservableCollection<LiveFeedEventViewModel> FeedHistory { get; }
    public ObservableCollection<LiveMatchStatRowViewModel> LiveStatRows { get; }
    public ObservableCollection<LiveTacticsPitchSlotViewModel> DraftPitchSlots { get; }
    public ObservableCollection<LiveTacticsStarterItemViewModel> DraftStarterLineup { get; }
    public ObservableCollection<LiveTacticsBenchPlayerViewModel> DraftBenchPlayers { get; }
    public ObservableCollection<PendingSubstitutionItemViewModel> PendingSubstitutions { get; }
    public ObservableCollection<FormationChoiceViewModel> DraftFormationChoices { get; }
    public ObservableCollection<StyleChoiceViewModel> DraftStyleChoices { get; }
    public ObservableCollection<PostureChoiceViewModel> DraftPostureChoices { get; }
    public ObservableCollection<IntensityChoiceViewModel> DraftIntensityChoices { get; }
    public ObservableCollection<PostMatchPlayerRatingViewModel> HomeFinalRatings { get; }
    public ObservableCollection<PostMatchPlayerRatingViewModel> AwayFinalRatings { get; }
    public ObservableCollection<PostMatchOtherFixtureViewModel> OtherRoundFixtures { get; }
    public ObservableCollection<StyleChoiceViewModel> StyleChoices { get; }
    public ObservableCollection<IntensityChoiceViewModel> IntensityChoices { get; }
    public ObservableCollection<PostureChoiceViewModel> PostureChoices { get; }

    /// <summary>
    /// Minute 45 with 2 stoppage minutes gives "45+2'", and 90 with 0 gives "90'". Zero or negative
    /// stoppage values show the plain minute.
    /// </summary>
    public static string FormatEventMinute(int minute, int stoppageMinute) => stoppageMinute > 0 ? $"{minute}+{stoppageMinute}'" : $"{minute}'";
}
