/*
 * Drives the main menu. It lists saved careers through the session service and offers the first
 * listed one as the continue target. It opens or deletes saves, with a confirm step before any
 * delete, and hands control back to the host through two callbacks: one opens a loaded career, the
 * other starts a new one. An optional update service is queried from the constructor without being
 * awaited. CancelUpdate both discards that result and stops a running download through one shared
 * token source. Messages and the pending delete are observable fields whose Has flags are raised
 * by change hooks.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel do menu principal: continuar a última carreira, listar,
/// abrir ou excluir carreiras salvas e iniciar um novo jogo.
/// </summary>
public sealed partial class MainMenuViewModel : ObservableObject
{
    private readonly CareerSessionService _sessionService;
    private readonly Action _onStartNewCareer;
    private readonly Action<ActiveCareerContext> _onCareerOpened;
    private readonly IMenuMusicService _menuMusicService;
    private readonly IUpdateService? _updateService;
    /// <summary>
    /// Never replaced, so after CancelUpdate every later download gets an already cancelled token.
    /// </summary>
    private readonly CancellationTokenSource _updateCancellation = new();

    /// <summary>
    /// HasUpdate is derived from this; null or whitespace means there is nothing to offer.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasUpdate))]
    private string? _updateVersion;

    [ObservableProperty] private bool _isUpdating;
    [ObservableProperty] private int _updateProgress;

    /// <summary>
    /// HasSaves and HasNoSaves follow this rather than Saves.Count, so after a failed listing the
    /// menu shows "no saves" even if some cards were added.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSaves))]
    [NotifyPropertyChangedFor(nameof(HasNoSaves))]
    [NotifyPropertyChangedFor(nameof(LatestCareerSubtitle))]
    [NotifyPropertyChangedFor(nameof(LatestCareerBadge))]
    private SaveCardViewModel? _latestSave;

    [ObservableProperty]
    private SaveCardViewModel? _pendingDeleteSave;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isSavesModalOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MusicMuteIcon))]
    [NotifyPropertyChangedFor(nameof(MusicMuteLabel))]
    [NotifyPropertyChangedFor(nameof(MusicMuteTooltip))]
    private bool _isMusicMuted;

    public MainMenuViewModel(
        CareerSessionService sessionService,
        Action onStartNewCareer,
        Action<ActiveCareerContext> onCareerOpened,
        IMenuMusicService? menuMusicService = null,
        IUpdateService? updateService = null)
    {
        // Session service and both callbacks are required; a missing music service becomes a null
        // object so later calls need no null check, while a missing update service disables the
        // update features.
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _onStartNewCareer = onStartNewCareer ?? throw new ArgumentNullException(nameof(onStartNewCareer));
        _onCareerOpened = onCareerOpened ?? throw new ArgumentNullException(nameof(onCareerOpened));
        _menuMusicService = menuMusicService ?? NullMenuMusicService.Instance;
        _updateService = updateService;

        // Written to the backing field so the initial state mirrors the service without raising
        // notifications during construction.
        _isMusicMuted = _menuMusicService.IsMuted;
        AppVersionLabel = BuildVersionLabel();

        // Must exist before RefreshSaves, which clears and refills it.
        Saves = new ObservableCollection<SaveCardViewModel>();
        RefreshSaves();

        if (_updateService is not null)
        {
            // The task is discarded, so the constructor returns before the check ends and
            // UpdateVersion is set later.
            _ = CheckUpdatesAsync();
        }
    }

    public ObservableCollection<SaveCardViewModel> Saves { get; }

    public string AppVersionLabel { get; }

    public bool HasSaves => LatestSave is not null;

    public bool HasNoSaves => LatestSave is null;

    public bool HasPendingDelete => PendingDeleteSave is not null;

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public bool HasErrorMessage => !string.IsNullOrWhiteSpace(ErrorMessage);

    public bool HasUpdate => !string.IsNullOrWhiteSpace(UpdateVersion);

    public int SavesCount => Saves.Count;

    /// <summary>
    /// Example: 0 gives "Nenhuma salva", 1 gives "1 salva", 3 gives "3 salvas".
    /// </summary>
    public string SavesCountBadge => Saves.Count switch
    {
        0 => "Nenhuma salva",
        1 => "1 salva",
        _ => $"{Saves.Count} salvas",
    };

    public string LatestCareerSubtitle =>
        LatestSave is null
            ? string.Empty
            : $"{LatestSave.CareerName} • {LatestSave.ClubName}";

    public string LatestCareerBadge => LatestSave?.SeasonAndRoundLabel ?? string.Empty;

    public string MusicMuteIcon => IsMusicMuted ? "🔇" : "🔊";

    public string MusicMuteLabel => IsMusicMuted ? "Mudo" : "Música";

    public string MusicMuteTooltip =>
        IsMusicMuted
            ? "Ativar música tema da tela inicial"
            : "Silenciar música tema da tela inicial";

    /// <summary>
    /// These Has flags are not covered by NotifyPropertyChangedFor, so each hook raises its flag by
    /// hand.
    /// </summary>
    partial void OnPendingDeleteSaveChanged(SaveCardViewModel? value) => OnPropertyChanged(nameof(HasPendingDelete));

    partial void OnStatusMessageChanged(string? value) => OnPropertyChanged(nameof(HasStatusMessage));

    partial void OnErrorMessageChanged(string? value) => OnPropertyChanged(nameof(HasErrorMessage));

    /// <summary>Recarrega a lista de carreiras salvas pela camada de sessão.</summary>
    public void RefreshSaves()
    {
        // Clearing the pending delete first keeps a confirmation from pointing at a card the
        // refill removes.
        ErrorMessage = null;
        PendingDeleteSave = null;
        Saves.Clear();

        try
        {
            foreach (var summary in _sessionService.ListCareers())
            {
                Saves.Add(new SaveCardViewModel(summary, _sessionService.PackDirectory));
            }

            // The first summary ListCareers returns is treated as the latest; an empty list gives
            // null and turns HasNoSaves on.
            LatestSave = Saves.Count > 0 ? Saves[0] : null;
        }
        catch (Exception ex)
        {
            // Saves may still hold the cards added before the exception.
            LatestSave = null;
            ErrorMessage = $"Não foi possível listar as carreiras salvas: {ex.Message}";
        }

        // The collection changes do not notify these computed properties, so they are raised here
        // after every refresh, including a failed one.
        OnPropertyChanged(nameof(SavesCount));
        OnPropertyChanged(nameof(SavesCountBadge));
    }

    /// <summary>Abre o modal de carreiras salvas preenchido com as saves existentes.</summary>
    [RelayCommand]
    private void OpenSavesModal()
    {
        PendingDeleteSave = null;
        IsSavesModalOpen = true;
    }

    /// <summary>Fecha o modal de carreiras salvas.</summary>
    [RelayCommand]
    private void CloseSavesModal()
    {
        PendingDeleteSave = null;
        IsSavesModalOpen = false;
    }

    [RelayCommand]
    private void ToggleMusicMute()
    {
        // The flag is flipped first and then pushed to the service, so the service receives the
        // new value.
        IsMusicMuted = !IsMusicMuted;
        _menuMusicService.IsMuted = IsMusicMuted;
    }

    /// <summary>Botão principal: carrega a última carreira salva e entra no fluxo do jogo.</summary>
    [RelayCommand]
    private void ContinueLatest()
    {
        if (LatestSave is null)
        {
            return;
        }

        // Reuses LoadCareer so a failure is reported the same way as from the saves list.
        LoadCareer(LatestSave);
    }

    /// <summary>Ação secundária: inicia a tela de Novo Jogo.</summary>
    [RelayCommand]
    private void StartNewCareer()
    {
        ErrorMessage = null;
        StatusMessage = null;
        PendingDeleteSave = null;
        IsSavesModalOpen = false;
        // State is reset before the callback, so the menu is clean if shown again.
        _onStartNewCareer();
    }

    [RelayCommand]
    private void LoadCareer(SaveCardViewModel save)
    {
        if (save is null)
        {
            return;
        }

        ErrorMessage = null;
        StatusMessage = null;
        PendingDeleteSave = null;

        try
        {
            // The modal closes and the host callback runs only after a successful load; on failure
            // the modal stays open with the error.
            ActiveCareerContext context = _sessionService.LoadCareer(save.SaveId);
            IsSavesModalOpen = false;
            _onCareerOpened(context);
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Não foi possível carregar a carreira \"{save.CareerName}\": {ex.Message}";
        }
    }

    /// <summary>Pede confirmação antes de apagar uma carreira salva.</summary>
    [RelayCommand]
    private void RequestDeleteCareer(SaveCardViewModel save)
    {
        ErrorMessage = null;
        StatusMessage = null;
        // Only marks the card; nothing is deleted until ConfirmDeleteCareer runs.
        PendingDeleteSave = save;
    }

    /// <summary>Confirma o delete da carreira pendente e atualiza a lista.</summary>
    [RelayCommand]
    private void ConfirmDeleteCareer()
    {
        if (PendingDeleteSave is null)
        {
            return;
        }

        // Kept locally because RefreshSaves clears PendingDeleteSave, while the name is still
        // needed for the messages.
        SaveCardViewModel save = PendingDeleteSave;

        try
        {
            _sessionService.DeleteCareer(save.SaveId);
            PendingDeleteSave = null;
            RefreshSaves();
            // Set after RefreshSaves, which clears ErrorMessage but leaves StatusMessage alone, so
            // the message survives.
            StatusMessage = $"Carreira \"{save.CareerName}\" excluída.";
        }
        catch (Exception ex)
        {
            // On failure the list is not refreshed, so the card stays visible.
            PendingDeleteSave = null;
            ErrorMessage = $"Não foi possível excluir a carreira \"{save.CareerName}\": {ex.Message}";
        }
    }

    /// <summary>Cancela o delete pendente e mantém a carreira intacta.</summary>
    [RelayCommand]
    private void CancelDeleteCareer()
    {
        PendingDeleteSave = null;
    }

    /// <summary>Cancela a descoberta/aplicação pendente.</summary>
    public void CancelUpdate() => _updateCancellation.Cancel();

    private async Task CheckUpdatesAsync()
    {
        // The null-forgiving operator holds because the constructor starts this only when the
        // service is present.
        string? version = await _updateService!.CheckAsync();

        // Se cancelada, descarta a descoberta.
        if (_updateCancellation.IsCancellationRequested)
        {
            return;
        }

        UpdateVersion = version;
    }

    [RelayCommand]
    private void DismissUpdate() => UpdateVersion = null;

    [RelayCommand]
    private async Task UpdateAsync()
    {
        // IsUpdating blocks a second download while one is running.
        if (_updateService is null || !HasUpdate || IsUpdating)
        {
            return;
        }

        IsUpdating = true;

        try
        {
            // Progress<int> captures the synchronization context it is created on, so reports can
            // reach UpdateProgress on that context.
            var progress = new Progress<int>(value => UpdateProgress = value);
            await _updateService.DownloadAndApplyAsync(progress, _updateCancellation.Token);
        }
        catch (OperationCanceledException)
        {
            // Operação cancelada.
        }
        catch (Exception ex)
        {
            // O detalhe técnico vai só para a Trace.
            Trace.WriteLine($"Falha na atualização: {ex.GetType().Name}");
            // Only the exception type is traced; the user sees a fixed message.
            ErrorMessage = "Não foi possível atualizar. Tente novamente mais tarde.";
        }
        finally
        {
            // Reset on success, cancel or failure; UpdateProgress is not reset and keeps its last
            // reported value.
            IsUpdating = false;
        }
    }

    /// <summary>
    /// Rótulo de versão: vem do <c>AssemblyInformationalVersion</c> sem o
    /// sufixo de metadado, ou do <c>AssemblyVersion</c> curto.
    /// </summary>
    private static string BuildVersionLabel()
    {
        string? informational = typeof(MainMenuViewModel).Assembly
            .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informational))
        {
            // Example: "1.4.2+build" gives "v1.4.2 • Offline". The check is plus > 0, so a string
            // starting with '+' is kept whole.
            int plus = informational.IndexOf('+');
            string version = plus > 0 ? informational[..plus] : informational;
            return $"v{version} • Offline";
        }

        // Fallback: AssemblyVersion curto.
        var assemblyVersion = typeof(MainMenuViewModel).Assembly.GetName().Version;
        return assemblyVersion is not null ? $"v{assemblyVersion.Major}.{assemblyVersion.Minor} • Offline" : "v1.1 • Offline";
    }
}
