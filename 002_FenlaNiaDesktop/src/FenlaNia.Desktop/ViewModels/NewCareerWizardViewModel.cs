/*
 * Runs a three-step wizard for starting a new career. The constructor loads the club pack through
 * the session service, sorts its clubs and fills the filtered list. Step 1 picks a pack club or
 * builds a custom club, step 2 collects the career and manager names, difficulty, squad mode,
 * sacking protection and an optional seed, and step 3 confirms. NextStep validates the current
 * step before advancing. CreateCareer checks everything again, resolves the seed, builds
 * NewCareerOptions, asks the session service to create the career and passes the result to the
 * creation callback. Validation messages live in nullable string properties, and the matching Has*
 * flags are raised from change hooks or NotifyPropertyChangedFor.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Packs;
using FenlaNia.Core.Squads;
using FenlaNia.Desktop.Services;
using FenlaNia.Persistence;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class NewCareerWizardViewModel : ObservableObject
{
    /// <summary>
    /// Provides the club pack, the pack directory used for club assets, and the career creation
    /// call itself.
    /// </summary>
    private readonly CareerSessionService _sessionService;
    /// <summary>
    /// Both callbacks are supplied by the caller; this view model never navigates away on its own.
    /// </summary>
    private readonly Action _onCancel;
    private readonly Action<ActiveCareerContext> _onCareerCreated;
    /// <summary>
    /// Every pack club in display order; FilteredClubs is rebuilt from this list, and the
    /// IsSelected flags are kept on these same instances.
    /// </summary>
    private readonly List<ClubChoiceViewModel> _allClubs = new();
    /// <summary>
    /// True once the user has typed a non-empty career name that differs from "Carreira
    /// &lt;ShortName&gt;" of the selected club; while true, picking another club keeps that name.
    /// </summary>
    private bool _careerNameEditedManually;
    /// <summary>
    /// Stays null until LoadClubs succeeds, and while null the custom club path is blocked.
    /// </summary>
    private ClubPack? _pack;
    /// <summary>
    /// Last pack club picked by the user, restored when custom club mode is switched off.
    /// </summary>
    private ClubChoiceViewModel? _lastPackClub;

    /// <summary>
    /// Computed once when the type is initialized so the view can bind each crest option to its
    /// file.
    /// </summary>
    public static string ClassicoCrestFile { get; } = CrestModelCodec.ToCrestFile(CrestModel.Classico);
    public static string ListradoCrestFile { get; } = CrestModelCodec.ToCrestFile(CrestModel.Listrado);
    public static string RedondoCrestFile { get; } = CrestModelCodec.ToCrestFile(CrestModel.Redondo);
    public static string BrasaoCrestFile { get; } = CrestModelCodec.ToCrestFile(CrestModel.Brasao);
    /// <summary>
    /// Set by LoadClubs; it stays empty if loading the pack fails.
    /// </summary>
    public string CustomClubStartingSlot { get; private set; } = string.Empty;
    /// <summary>
    /// Fixed palette; the custom primary and secondary colors default to its first and second
    /// entries.
    /// </summary>
    public static System.Collections.ObjectModel.ReadOnlyCollection<ClubColorOption> ColorOptions { get; } = Array.AsReadOnly([
        new ClubColorOption("Azul-marinho", "#173D76"),
        new ClubColorOption("Branco", "#FFFFFF"),
        new ClubColorOption("Verde", "#16734A"),
        new ClubColorOption("Vermelho", "#B82840"),
        new ClubColorOption("Amarelo", "#F6C544"),
        new ClubColorOption("Laranja", "#F08932"),
        new ClubColorOption("Roxo", "#7046AC"),
        new ClubColorOption("Azul-claro", "#61C3F0"),
        new ClubColorOption("Preto", "#131820")
    ]);

    [ObservableProperty] private bool _isCustomClub;

    /// <summary>
    /// A null value means no error; the Has* flag is a plain null check, so even an empty message
    /// counts as an error here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCustomNameError))]
    private string? _customNameError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCustomAbbreviationError))]
    private string? _customAbbreviationError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCustomColorError))]
    private string? _customColorError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCustomStadiumNameError))]
    private string? _customStadiumNameError;

    [ObservableProperty] private string _customName = string.Empty;
    [ObservableProperty] private string _customAbbreviation = string.Empty;
    [ObservableProperty] private string _customStadiumName = "Estádio Municipal";
    [ObservableProperty] private ClubColorOption _customPrimaryColor = ColorOptions[0];
    [ObservableProperty] private ClubColorOption _customSecondaryColor = ColorOptions[1];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsClassicoSelected))]
    [NotifyPropertyChangedFor(nameof(IsListradoSelected))]
    [NotifyPropertyChangedFor(nameof(IsRedondoSelected))]
    [NotifyPropertyChangedFor(nameof(IsBrasaoSelected))]
    private CrestModel _customCrestModel = CrestModel.Classico;

    /// <summary>
    /// Becomes true only after LoadClubs has stored a pack.
    /// </summary>
    public bool CanCreateCustomClub => _pack is not null;
    public bool HasCustomNameError => CustomNameError is not null;
    public bool HasCustomAbbreviationError => CustomAbbreviationError is not null;
    public bool HasCustomColorError => CustomColorError is not null;
    public bool HasCustomStadiumNameError => CustomStadiumNameError is not null;
    public bool IsClassicoSelected => CustomCrestModel == CrestModel.Classico;
    public bool IsListradoSelected => CustomCrestModel == CrestModel.Listrado;
    public bool IsRedondoSelected => CustomCrestModel == CrestModel.Redondo;
    public bool IsBrasaoSelected => CustomCrestModel == CrestModel.Brasao;
    public string CustomCrestFile => CrestModelCodec.ToCrestFile(CustomCrestModel);

    /// <summary>
    /// NextStep and PreviousStep keep this between 1 and 3; StepTitle has a fallback for any other
    /// value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsStep1))]
    [NotifyPropertyChangedFor(nameof(IsStep2))]
    [NotifyPropertyChangedFor(nameof(IsStep3))]
    [NotifyPropertyChangedFor(nameof(StepTitle))]
    private int _currentStep = 1;

    [ObservableProperty] private string _clubFilterText = string.Empty;

    /// <summary>
    /// Holds either a pack club or a wrapper around a prepared custom club, which is never added to
    /// _allClubs.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedClub))]
    [NotifyPropertyChangedFor(nameof(AdjustedInitialCashDisplay))]
    private ClubChoiceViewModel? _selectedClub;

    [ObservableProperty] private string _careerName = string.Empty;
    [ObservableProperty] private string _managerName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEasySelected))]
    [NotifyPropertyChangedFor(nameof(IsNormalSelected))]
    [NotifyPropertyChangedFor(nameof(IsHardSelected))]
    [NotifyPropertyChangedFor(nameof(DifficultyDisplay))]
    [NotifyPropertyChangedFor(nameof(AdjustedInitialCashDisplay))]
    private DifficultyLevel _selectedDifficulty = DifficultyLevel.Normal;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRealPlayersSelected))]
    [NotifyPropertyChangedFor(nameof(IsFictionalPlayersSelected))]
    [NotifyPropertyChangedFor(nameof(SquadModeDisplay))]
    private SquadMode _selectedSquadMode = SquadMode.Real;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SackingProtectionDisplay))]
    private bool _protectAgainstSacking;

    /// <summary>
    /// Raw text, parsed only by TryResolveSeed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SeedSummaryDisplay))]
    private string _seedInput = string.Empty;

    [ObservableProperty] private bool _isAdvancedExpanded;
    [ObservableProperty] private string? _clubSelectionError;
    [ObservableProperty] private string? _careerNameError;
    [ObservableProperty] private string? _managerNameError;
    [ObservableProperty] private string? _seedError;
    [ObservableProperty] private string? _generalError;
    /// <summary>
    /// Blocks a second CreateCareer call while one is still running.
    /// </summary>
    [ObservableProperty] private bool _isCreating;

    public NewCareerWizardViewModel(
        CareerSessionService sessionService,
        Action onCancel,
        Action<ActiveCareerContext> onCareerCreated)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _onCancel = onCancel ?? throw new ArgumentNullException(nameof(onCancel));
        _onCareerCreated = onCareerCreated ?? throw new ArgumentNullException(nameof(onCareerCreated));

        // Must exist before LoadClubs runs, because ApplyClubFilter fills it.
        FilteredClubs = new ObservableCollection<ClubChoiceViewModel>();
        LoadClubs();
    }

    public ObservableCollection<ClubChoiceViewModel> FilteredClubs { get; }

    public bool IsStep1 => CurrentStep == 1;
    public bool IsStep2 => CurrentStep == 2;
    public bool IsStep3 => CurrentStep == 3;

    public bool HasSelectedClub => SelectedClub is not null;

    public bool IsEasySelected => SelectedDifficulty == DifficultyLevel.Easy;
    public bool IsNormalSelected => SelectedDifficulty == DifficultyLevel.Normal;
    public bool IsHardSelected => SelectedDifficulty == DifficultyLevel.Hard;
    public bool IsRealPlayersSelected => SelectedSquadMode == SquadMode.Real;
    public bool IsFictionalPlayersSelected => SelectedSquadMode == SquadMode.Fictional;
    /// <summary>
    /// Unlike the custom club flags, whitespace-only messages count as no error; these flags are
    /// raised manually by the On*ErrorChanged hooks further down.
    /// </summary>
    public bool HasClubSelectionError => !string.IsNullOrWhiteSpace(ClubSelectionError);
    public bool HasCareerNameError => !string.IsNullOrWhiteSpace(CareerNameError);
    public bool HasManagerNameError => !string.IsNullOrWhiteSpace(ManagerNameError);
    public bool HasSeedError => !string.IsNullOrWhiteSpace(SeedError);
    public bool HasGeneralError => !string.IsNullOrWhiteSpace(GeneralError);

    public string StepTitle =>
        CurrentStep switch
        {
            1 => "Passo 1 de 3 — Escolha o seu clube",
            2 => "Passo 2 de 3 — Técnico, dificuldade e regras",
            3 => "Passo 3 de 3 — Confira e inicie a carreira",
            _ => "Nova Carreira"
        };

    public string DifficultyDisplay =>
        SelectedDifficulty switch
        {
            DifficultyLevel.Easy => "Fácil (+25% caixa e receitas)",
            DifficultyLevel.Normal => "Normal (equilíbrio padrão)",
            DifficultyLevel.Hard => "Difícil (-15% caixa inicial, salários +10%)",
            _ => "Normal"
        };

    public string SquadModeDisplay =>
        SelectedSquadMode == SquadMode.Fictional
            ? "Jogadores fictícios (todos os elencos gerados)"
            : "Jogadores reais (elencos importados do pacote)";

    public string SackingProtectionDisplay =>
        ProtectAgainstSacking
            ? "Ativada (a diretoria não demite)"
            : "Desativada (resultados cobrados pela diretoria)";

    /// <summary>
    /// Recomputed whenever the club or the difficulty changes, because both fields notify this
    /// property.
    /// </summary>
    public string AdjustedInitialCashDisplay =>
        SelectedClub is null
            ? "—"
            : FinancialEngine.FormatCurrency(
                FinancialEngine.CalculateInitialCash(SelectedClub.Club.InitialCash, isPlayerControlled: true, SelectedDifficulty));

    /// <summary>
    /// Echoes the trimmed input without validating it, so an invalid seed is shown as typed until
    /// the next validation.
    /// </summary>
    public string SeedSummaryDisplay =>
        string.IsNullOrWhiteSpace(SeedInput)
            ? "Gerada automaticamente"
            : SeedInput.Trim();

    /// <summary>
    /// Switching custom mode on clears the selection, so a custom club must be built again through
    /// NextStep. Switching it off restores the last pack club, which can also reset the auto career
    /// name, or leaves the selection empty if no pack club was ever picked.
    /// </summary>
    partial void OnIsCustomClubChanged(bool value)
    {
        ClubSelectionError = null;
        if (value || _lastPackClub is null)
        {
            SelectedClub = null;
            return;
        }

        SelectClub(_lastPackClub);
    }

    /// <summary>
    /// A field's error is cleared as soon as that field is edited and comes back only on the next
    /// TrySelectCustomClub.
    /// </summary>
    partial void OnCustomNameChanged(string value) => CustomNameError = null;

    partial void OnCustomAbbreviationChanged(string value) => CustomAbbreviationError = null;

    partial void OnCustomStadiumNameChanged(string value) => CustomStadiumNameError = null;

    partial void OnCustomPrimaryColorChanged(ClubColorOption value) => CustomColorError = null;

    partial void OnCustomSecondaryColorChanged(ClubColorOption value) => CustomColorError = null;

    /// <summary>
    /// CustomCrestFile is computed, so its change has to be raised by hand.
    /// </summary>
    partial void OnCustomCrestModelChanged(CrestModel value) => OnPropertyChanged(nameof(CustomCrestFile));

    partial void OnClubFilterTextChanged(string value) => ApplyClubFilter();

    /// <summary>
    /// Example with selected ShortName "Alfa": setting "Carreira Alfa" leaves the flag as it is,
    /// typing "Rumo" sets it true, and clearing the box sets it false so the next club choice
    /// renames the career. With no club selected the flag is left untouched.
    /// </summary>
    partial void OnCareerNameChanged(string value)
    {
        if (SelectedClub is not null)
        {
            var autoName = "Carreira " + SelectedClub.ShortName;
            if (!string.Equals(value, autoName, StringComparison.Ordinal))
                _careerNameEditedManually = !string.IsNullOrWhiteSpace(value);
        }

        if (!string.IsNullOrWhiteSpace(value))
            CareerNameError = null;
    }

    partial void OnManagerNameChanged(string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
            ManagerNameError = null;
    }

    partial void OnSeedInputChanged(string value) => SeedError = null;

    partial void OnClubSelectionErrorChanged(string? value) => OnPropertyChanged(nameof(HasClubSelectionError));

    partial void OnCareerNameErrorChanged(string? value) => OnPropertyChanged(nameof(HasCareerNameError));

    partial void OnManagerNameErrorChanged(string? value) => OnPropertyChanged(nameof(HasManagerNameError));

    partial void OnSeedErrorChanged(string? value) => OnPropertyChanged(nameof(HasSeedError));

    partial void OnGeneralErrorChanged(string? value) => OnPropertyChanged(nameof(HasGeneralError));

    /// <summary>
    /// Invoked from the view with a crest model; the selection flags and CustomCrestFile refresh
    /// through the field's notifications.
    /// </summary>
    [RelayCommand]
    private void SelectCrestModel(CrestModel model) => CustomCrestModel = model;

    /// <summary>
    /// Built fresh from the current field values on each call, so CreateCareer sends whatever the
    /// custom fields hold at that moment.
    /// </summary>
    private CustomClubOptions GetCustomClubOptions() => new(CustomName, CustomAbbreviation, CustomPrimaryColor.Hex, CustomSecondaryColor.Hex)
    {
        StadiumName = CustomStadiumName,
        CrestModel = CustomCrestModel
    };

    /// <summary>
    /// Prepare returns one error per field plus the club, which is null on failure. All four errors
    /// are overwritten, so fields that are now valid lose their old message.
    /// </summary>
    private bool TrySelectCustomClub()
    {
        if (_pack is null) { ClubSelectionError = "Carregue o pacote de clubes para continuar."; return false; }
        var prepared = GetCustomClubOptions().Prepare(_pack);
        CustomNameError = prepared.NameError;
        CustomAbbreviationError = prepared.AbbreviationError;
        CustomColorError = prepared.ColorError;
        CustomStadiumNameError = prepared.StadiumNameError;
        var customClub = prepared.Club;
        if (customClub is null) { SelectedClub = null; return false; }
        // Bypasses SelectClub, so the pack clubs' IsSelected flags and _lastPackClub are left
        // unchanged.
        ApplyClubSelection(new ClubChoiceViewModel(customClub, _sessionService.PackDirectory));
        return true;
    }

    [RelayCommand]
    private void SelectClub(ClubChoiceViewModel? club)
    {
        if (club is null)
            return;

        foreach (var candidate in _allClubs)
            candidate.IsSelected = candidate == club;

        _lastPackClub = club;
        ApplyClubSelection(club);
    }

    /// <summary>
    /// The auto name is applied when the user has not customized the name or has left it blank. For
    /// example, a typed "Rumo" survives a change of club, while an untouched "Carreira Alfa"
    /// becomes "Carreira Beta".
    /// </summary>
    private void ApplyClubSelection(ClubChoiceViewModel club)
    {
        SelectedClub = club;
        ClubSelectionError = null;

        if (!_careerNameEditedManually || string.IsNullOrWhiteSpace(CareerName))
        {
            CareerName = $"Carreira {club.ShortName}";
            // Setting CareerName above fires OnCareerNameChanged, which leaves the flag alone for
            // an auto name, so it is reset explicitly here.
            _careerNameEditedManually = false;
        }
    }

    [RelayCommand]
    private void SelectDifficulty(string? difficultyKey)
    {
        // Null or unrecognized keys fall back to Normal.
        SelectedDifficulty = difficultyKey switch
        {
            "Easy" => DifficultyLevel.Easy,
            "Hard" => DifficultyLevel.Hard,
            _ => DifficultyLevel.Normal
        };
    }

    [RelayCommand]
    private void SelectSquadMode(string? squadModeKey)
    {
        // Any key other than "Fictional", null included, selects Real.
        SelectedSquadMode = squadModeKey == "Fictional"
            ? SquadMode.Fictional
            : SquadMode.Real;
    }

    [RelayCommand]
    private void NextStep()
    {
        GeneralError = null;

        if (CurrentStep == 1)
        {
            if (IsCustomClub && !TrySelectCustomClub()) return;
            if (SelectedClub is null)
            {
                ClubSelectionError = "Escolha um clube ou crie o seu para continuar.";
                return;
            }

            ClubSelectionError = null;
            CurrentStep = 2;
            return;
        }

        if (CurrentStep == 2)
        {
            if (!ValidateStep2())
                return;

            CurrentStep = 3;
        }
    }

    [RelayCommand]
    private void PreviousStep()
    {
        GeneralError = null;

        // Never goes below step 1.
        if (CurrentStep > 1)
            CurrentStep--;
    }

    [RelayCommand]
    private void Cancel() => _onCancel();

    [RelayCommand]
    private void CreateCareer()
    {
        if (IsCreating)
            return;

        GeneralError = null;

        if (SelectedClub is null)
        {
            CurrentStep = 1;
            ClubSelectionError = "Selecione um clube para iniciar a carreira.";
            return;
        }

        if (!ValidateStep2())
        {
            CurrentStep = 2;
            return;
        }

        // ValidateStep2 already resolved the seed once; this second call obtains the value to use,
        // and with blank input it generates a new random seed that differs from the discarded one.
        if (!TryResolveSeed(out var resolvedSeed))
        {
            CurrentStep = 2;
            IsAdvancedExpanded = true;
            return;
        }

        IsCreating = true;

        try
        {
            // ProtectAgainstSacking is passed negated, so this option carries the opposite of the
            // checkbox.
            var options = new NewCareerOptions(
                CareerName.Trim(),
                ManagerName.Trim(),
                SelectedClub.Id,
                resolvedSeed,
                SelectedDifficulty,
                !ProtectAgainstSacking,
                SaveId: null,
                CustomClub: IsCustomClub ? GetCustomClubOptions() : null,
                SquadMode: SelectedSquadMode);

            // Exceptions from the service or from the callback are both caught and shown as
            // GeneralError, and IsCreating is always reset in the finally block.
            var context = _sessionService.CreateCareer(options);
            _onCareerCreated(context);
        }
        catch (Exception ex)
        {
            GeneralError = "Não foi possível criar a carreira: " + ex.Message;
        }
        finally
        {
            IsCreating = false;
        }
    }

    /// <summary>
    /// Runs once from the constructor. _pack is assigned only after the starting slot text is
    /// built, so if GetStartingSlot or the text fails, custom clubs stay unavailable and the club
    /// list stays empty.
    /// </summary>
    private void LoadClubs()
    {
        try
        {
            var pack = _sessionService.LoadClubPack();
            var customSlot = new ClubChoiceViewModel(CustomClubOptions.GetStartingSlot(pack), _sessionService.PackDirectory);
            // The cup name is appended only when the pack defines a cup.
            CustomClubStartingSlot = $"Estreia: {customSlot.DivisionLabel}{(pack.Info.Cup is { } cup ? $" e {cup.Name}" : "")}. Seu clube substitui {customSlot.ShortName} nesta carreira.";
            _pack = pack;
            _allClubs.Clear();
            // Clubs are sorted by reputation from highest to lowest, and ties are broken by
            // ShortName under a case-insensitive pt-BR comparer.
            foreach (var club in pack.Clubs.OrderByDescending(c => c.InitialReputation).ThenBy(c => c.ShortName, StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"), true)))
                _allClubs.Add(new ClubChoiceViewModel(club, _sessionService.PackDirectory));

            ApplyClubFilter();
        }
        catch (Exception ex)
        {
            GeneralError = "Não foi possível carregar os clubes do pacote local: " + ex.Message;
        }
    }

    /// <summary>
    /// Keeps the order of _allClubs and matches the trimmed term as a case-insensitive substring of
    /// any of five fields; an empty or whitespace-only term shows every club.
    /// </summary>
    private void ApplyClubFilter()
    {
        FilteredClubs.Clear();
        var term = ClubFilterText.Trim();

        foreach (var club in _allClubs)
        {
            if (string.IsNullOrEmpty(term) ||
                club.ShortName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                club.Name.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                club.Abbreviation.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                club.State.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                club.DivisionLabel.Contains(term, StringComparison.OrdinalIgnoreCase))
            {
                FilteredClubs.Add(club);
            }
        }
    }

    /// <summary>
    /// Runs every check without stopping early so all step 2 errors appear at once, and a bad seed
    /// also opens the advanced section where the seed is entered.
    /// </summary>
    private bool ValidateStep2()
    {
        var valid = true;

        if (string.IsNullOrWhiteSpace(CareerName))
        {
            CareerNameError = "Informe um nome para a carreira (ex.: Rumo ao Título).";
            valid = false;
        }
        else
        {
            CareerNameError = null;
        }

        if (string.IsNullOrWhiteSpace(ManagerName))
        {
            ManagerNameError = "Informe o nome do técnico para aparecer nos jogos e notícias.";
            valid = false;
        }
        else
        {
            ManagerNameError = null;
        }

        if (!TryResolveSeed(out _))
        {
            IsAdvancedExpanded = true;
            valid = false;
        }

        return valid;
    }

    /// <summary>
    /// Blank input yields a random seed. "42" and " +7 " parse to 42 and 7, while "0", "-5", "abc"
    /// or a value above ulong.MaxValue set SeedError and return false with seed 0.
    /// </summary>
    private bool TryResolveSeed(out ulong seed)
    {
        if (string.IsNullOrWhiteSpace(SeedInput))
        {
            SeedError = null;
            seed = GenerateAutoSeed();
            return true;
        }

        if (ulong.TryParse(SeedInput.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out seed) &&
            seed > 0)
        {
            SeedError = null;
            return true;
        }

        SeedError = "A seed deve ser um número inteiro positivo (ex.: 2026352). Deixe em branco para gerar automaticamente.";
        seed = 0;
        return false;
    }

    /// <summary>
    /// Fills 8 bytes from the cryptographic random generator and reads them as a ulong. A zero
    /// result is replaced by a fixed nonzero value so automatic seeds pass the same seed &gt; 0
    /// rule as typed ones.
    /// </summary>
    private static ulong GenerateAutoSeed()
    {
        Span<byte> buffer = stackalloc byte[8];
        RandomNumberGenerator.Fill(buffer);
        var value = BitConverter.ToUInt64(buffer);
        return value == 0 ? 3522026UL : value;
    }
}
