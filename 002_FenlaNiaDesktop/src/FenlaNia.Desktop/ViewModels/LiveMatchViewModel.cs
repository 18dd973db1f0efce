using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Rendering;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Simulation;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel do Vivo acessível a partir do hub. Encapsula a MatchSession
/// reconstruída a partir do save. Pitch (timer de 900ms) emite eventos
/// conforme a sessão é avançada minuto a minuto.
/// </summary>
public sealed partial class LiveMatchViewModel : ObservableObject, IDisposable
{
    public const int Speed1xIntervalMs = 900;
    public const int Speed2xIntervalMs = 450;
    public const int Speed4xIntervalMs = 225;

    public const int PenaltyAwardedHoldMs = 3000;
    public const int GoalHighlightHoldMs = 5000;
    public const int PenaltyReboundTransitionMs = 1200;
    public const int GoalBlinkIntervalMs = 250;

    private readonly CareerSessionService _sessionService;
    private readonly LiveMatchLaunchSnapshot _launch;
    private readonly MatchSession _session;
    private readonly ILiveMatchTimer _timer;
    private readonly ILiveMatchTimer _goalBlinkTimer;
    private readonly Action _onRoundConsolidated;
    private readonly Action<ShellSection> _onExitToShell;
    private readonly HashSet<int> _starterIds;
    private readonly Dictionary<int, PlayerSnapshot> _playerSnapshotsById;
    private readonly IMatchSoundService _soundService;
    private LiveMatchSpeed? _resumeSpeedAfterModal;
    private DramaticHoldKind _dramaticHoldKind;
    private bool _halfTimePausedHandled;
    private bool _goalBlinkPhase;
    private bool _isConsolidated;
    private bool _disposed;

    // Estado inicial dos controles do modal de táticas, usado para o cancel reverter
    // exatamente o que estava aplicado quando o modal abriu.
    private Formation? _initialModalFormation;
    private TacticalStyle _initialModalStyle;
    private TacticalPosture _initialModalPosture;
    private TacticalIntensity _initialModalIntensity;

    // Seleção em dois passos no modal de táticas: posição escolhida no pitch
    // e jogador escolhido no banco para a troca pendente.
    private int? _selectedDraftPitchSlotIndex;
    private int? _selectedDraftBenchPlayerId;

    [ObservableProperty]
    private int _homeGoals;

    [ObservableProperty]
    private int _awayGoals;

    /// <summary>
    /// Estado do mudo: persistido em user_preferences (SoundEnabled) e espelhado
    /// no trim da janela. Alterações via toggle persistem imediatamente e também
    /// são sincronizadas com HomeViewModel.IsSoundMuted quando o hub volta a ser exibido.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SoundToggleIcon))]
    [NotifyPropertyChangedFor(nameof(SoundToggleLabel))]
    private bool _isSoundMuted;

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

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLiveMode))]
    [NotifyPropertyChangedFor(nameof(CanOpenTacticsModal))]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    [NotifyPropertyChangedFor(nameof(CanSelectSpeed))]
    [NotifyPropertyChangedFor(nameof(CanSkipToEnd))]
    private bool _isPostMatch;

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

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFeedTabActive))]
    [NotifyPropertyChangedFor(nameof(IsStatsTabActive))]
    private LiveCenterTab _activeCenterTab;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPostMatchSummaryTabActive))]
    [NotifyPropertyChangedFor(nameof(IsPostMatchEventsTabActive))]
    private PostMatchTab _activePostMatchTab;

    /// <summary>Postura tática atual aplicada ao time do jogador.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUltraDefensivePosture))]
    [NotifyPropertyChangedFor(nameof(IsDefensivePosture))]
    [NotifyPropertyChangedFor(nameof(IsBalancedPosture))]
    [NotifyPropertyChangedFor(nameof(IsOffensivePosture))]
    [NotifyPropertyChangedFor(nameof(IsAllOutAttackPosture))]
    private TacticalPosture _currentPlayerPosture;

    [ObservableProperty]
    private Formation _currentPlayerFormation;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBalancedStyle))]
    [NotifyPropertyChangedFor(nameof(IsPossessionStyle))]
    [NotifyPropertyChangedFor(nameof(IsCounterAttackStyle))]
    [NotifyPropertyChangedFor(nameof(IsHighPressStyle))]
    private TacticalStyle _currentPlayerStyle;

    [ObservableProperty]
    private TacticalIntensity _currentPlayerIntensity;

    [ObservableProperty]
    private StyleChoiceViewModel? _selectedStyleChoice;

    [ObservableProperty]
    private IntensityChoiceViewModel? _selectedIntensityChoice;

    [ObservableProperty]
    private PostureChoiceViewModel? _selectedPostureChoice;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SubstitutionsRemaining))]
    [NotifyPropertyChangedFor(nameof(SubstitutionsRemainingAfterDraft))]
    [NotifyPropertyChangedFor(nameof(TacticsSubstitutionsBadgeText))]
    private int _substitutionsUsed;

    [ObservableProperty]
    private LiveFeedEventViewModel? _latestFeedEvent;

    [ObservableProperty]
    private bool _hasAnyGoals;

    /// <summary>
    /// Última ação tática confirmada pelo backend para o jogador humano. Não é
    /// preenchida com estimativa de adversário, review ou troca ainda não
    /// aplicada pelo motor.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCoachActionFeedback))]
    private string? _coachActionFeedback;

    /// <summary>
    /// Modal de correções táticas ao vivo. Fica aberto enquanto o usuário mexe em
    /// sistema/estilo/postura/intensidade e confirmação aplica no backend
    /// (ApplyLiveTactics + CareerSessionService.ApplyLiveTacticsTransactionally).
    /// IsTacticsModalOpen é separado de IsSyncingLiveTactics para não confundir
    /// "modal aberto" com "pausa automática pela mudança".
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    private bool _isTacticsModalOpen;

    /// <summary>
    /// Flag para suprimir handlers de mudança de draft (Formation/Style/Posture/
    /// Intensity) durante o carregamento inicial dos controles no modal. Sem ela,
    /// abrir o modal dispararia OnDraftFormationChanged etc. antes do draft estar
    /// estável, gerando loops de notificação.
    /// </summary>
    private bool _isSyncingLiveTactics;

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
    /// Erro de validação interno do modal de táticas (posição incompatível, sem slot livre etc.).
    /// Preenchido antes do motor; o backend ainda é a autoridade final em ApplyLiveTactics.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTacticsModalError))]
    private string? _tacticsModalError;

    /// <summary>
    /// Banner pós-partida: resume que o plantel da rodada foi consolidado e o usuário pode
    /// clicar em Ir para Campeonato. Preenchido apenas após ApplyMatch bem-sucedido no
    /// controller; em erro de transação, a rodada fica em TacticalDraft e nenhuma mensagem
    /// de consolidação é exibida como se tivesse sido aplicada.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPostMatchRoundBanner))]
    private string? _postMatchRoundBannerText;

    [ObservableProperty]
    private bool _hasManOfTheMatch;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanTogglePausePlay))]
    [NotifyPropertyChangedFor(nameof(HasSelectedPlayerDetail))]
    private PlayerDetailModalViewModel? _selectedPlayerDetail;

    private LiveMatchSpeed? _speedBeforePlayerDetail;

    public bool HasSelectedPlayerDetail => SelectedPlayerDetail is not null;

    [RelayCommand]
    private void OpenPlayerDetail(LivePitchPlayerViewModel? player)
    {
        if (player is null || _disposed || HasSelectedPlayerDetail || IsTacticsModalOpen)
            return;

        var detail = _sessionService.LoadPlayerDetail(_launch.SaveId, player.PlayerId);
        if (detail is null)
            return;

        // Pausa a partida enquanto o card do jogador estiver aberto e lembra a velocidade anterior.
        _speedBeforePlayerDetail = CurrentSpeed != LiveMatchSpeed.Paused ? CurrentSpeed : null;
        ApplySpeed(LiveMatchSpeed.Paused);
        SelectedPlayerDetail = new PlayerDetailModalViewModel(
            detail,
            _sessionService.PackDirectory,
            ClosePlayerDetail,
            null,
            false,
            null,
            null);
    }

    private void ClosePlayerDetail()
    {
        SelectedPlayerDetail = null;
        var resumeSpeed = _speedBeforePlayerDetail;
        _speedBeforePlayerDetail = null;
        if (!_disposed && resumeSpeed.HasValue)
            ApplySpeed(resumeSpeed.Value);
    }
}
