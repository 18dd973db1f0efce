using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// ViewModel da UX de <strong>Squad &amp; Tactics</strong>: campo com os slots escalados, avisos
/// táticos, seções de Formação/Postura/Estilo/Intensidade, foco de treino, cobradores de bola
/// parada e a pick pendente com seu comando de desfazer.
/// </summary>
public sealed partial class SquadAndTacticsViewModel : ObservableObject
{
    /// <summary>Slots do campo.</summary>
    public ObservableCollection<PitchSlotViewModel> PitchSlots { get; } = [];

    /// <summary>Avisos táticos exibidos acima das seções.</summary>
    public ObservableCollection<TacticalWarningItemViewModel> TacticalWarnings { get; } = [];

    /// <summary>Se há avisos táticos a exibir.</summary>
    [ObservableProperty]
    private bool _hasTacticalWarnings;

    /// <summary>Formações selecionáveis (chips).</summary>
    public ObservableCollection<FormationChoiceViewModel> FormationChoices { get; } = [];

    /// <summary>Posturas selecionáveis (chips).</summary>
    public ObservableCollection<PostureChoiceViewModel> PostureChoices { get; } = [];

    /// <summary>Estilos selecionáveis (chips).</summary>
    public ObservableCollection<StyleChoiceViewModel> StyleChoices { get; } = [];

    /// <summary>Intensidades selecionáveis (chips).</summary>
    public ObservableCollection<IntensityChoiceViewModel> IntensityChoices { get; } = [];

    /// <summary>
    /// Opções de foco de treino, com labels de UX em PT-BR (Bola Parada em primeiro).
    /// </summary>
    public IReadOnlyList<TrainingFocusOptionViewModel> TrainingFocusOptions { get; } =
    [
        TrainingFocusOptionViewModel.Create(TrainingFocus.SetPieces, "Bola Parada"),
        TrainingFocusOptionViewModel.Create(TrainingFocus.Transitions, "Transições"),
        TrainingFocusOptionViewModel.Create(TrainingFocus.AttackingPlay, "Construção de Jogo"),
        TrainingFocusOptionViewModel.Create(TrainingFocus.Defending, "Defesa"),
        TrainingFocusOptionViewModel.Create(TrainingFocus.Recovery, "Recuperação"),
    ];

    /// <summary>
    /// Selected entry from TrainingFocusOptions, or null when none is chosen. The hint below starts
    /// as "Bola Parada", the label of the first option, even while this is still null.
    /// </summary>
    [ObservableProperty]
    private TrainingFocusOptionViewModel? _selectedTrainingFocusOption;

    /// <summary>
    /// Dica do foco de treino ativo. Default <c>"Bola Parada"</c>.
    /// </summary>
    [ObservableProperty]
    private string? _activeTrainingHint = "Bola Parada";

    /// <summary>Cobradores de pênalti selecionáveis.</summary>
    public ObservableCollection<TakerOptionViewModel> PenaltyTakerOptions { get; } = [];

    /// <summary>Cobradores de falta selecionáveis.</summary>
    public ObservableCollection<TakerOptionViewModel> FreeKickTakerOptions { get; } = [];

    /// <summary>Cobradores de escanteio selecionáveis.</summary>
    public ObservableCollection<TakerOptionViewModel> CornerTakerOptions { get; } = [];

    /// <summary>Cobrador de pênalti escolhido.</summary>
    [ObservableProperty]
    private TakerOptionViewModel? _selectedPenaltyTaker;

    /// <summary>
    /// Chosen free-kick taker from FreeKickTakerOptions, or null when none is picked. The generated
    /// property raises change notification, so bound controls follow it.
    /// </summary>
    [ObservableProperty]
    private TakerOptionViewModel? _selectedFreeKickTaker;

    /// <summary>
    /// Chosen corner taker from CornerTakerOptions, or null when none is picked. Each set-piece
    /// role keeps its own option list and its own selection.
    /// </summary>
    [ObservableProperty]
    private TakerOptionViewModel? _selectedCornerTaker;

    /// <summary>Se há pick pendente para esta party.</summary>
    [ObservableProperty]
    private bool _hasPendingSwap;

    /// <summary>Resumo da pick pendente ou string vazia.</summary>
    [ObservableProperty]
    private string _pendingSwapMessage = string.Empty;

    /// <summary>Comando de "Desfazer" da pick pendente (delegado a
    /// <see cref="PendingSwapService.ClearPendingSwap"/>).</summary>
    [RelayCommand]
    private void CancelSwapSelection() => _pendingSwapService.ClearPendingSwap(_party);
}
