/*
 * Turns a precomputed SeasonTransitionPreview into the view model for a three-step season-turnover
 * wizard: podium and awards, squad changes, then new finances and confirmation. The constructor
 * builds almost every display value once. After that, only the contract-renewal choices change.
 * RecalculateRenewalProjections is handed to every renewal row and rewrites the projected squad
 * size, goalkeeper count, payroll and the squad warning. CurrentStep drives the step flags and
 * titles. ConfirmAndStartNextSeason sends the renewed player ids to the session service and passes
 * the result to the completion callback, or shows the failure in ErrorMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core.Finance;
using FenlaNia.Persistence.Orchestration;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class SeasonTransitionViewModel : ObservableObject
{
    /// <summary>
    /// Supplies PackDirectory for the podium items and performs the transition itself in
    /// ConfirmAndStartNextSeason.
    /// </summary>
    private readonly CareerSessionService _sessionService;
    /// <summary>
    /// Not null-checked, unlike the other constructor arguments; it is passed unchanged to
    /// ExecuteSeasonTransition.
    /// </summary>
    private readonly string _saveId;
    private readonly Action<SeasonTransitionResult> _onTransitionCompleted;
    private readonly Action _onReturnToShell;

    /// <summary>
    /// Set for the duration of ConfirmAndStartNextSeason and checked at its start so a second
    /// confirm returns early.
    /// </summary>
    [ObservableProperty]
    private bool _isExecuting;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasErrorMessage))]
    private string? _errorMessage;

    /// <summary>
    /// This and the next four projection fields are written only by RecalculateRenewalProjections;
    /// they hold 0 until its first call at the end of the constructor.
    /// </summary>
    [ObservableProperty]
    private int _renewSelectedCount;

    /// <summary>
    /// Every expiring contract that is not ticked for renewal counts as released, so the two counts
    /// always add up to ExpiringContracts.Count.
    /// </summary>
    [ObservableProperty]
    private int _releaseSelectedCount;

    [ObservableProperty]
    private int _projectedSquadCount;

    [ObservableProperty]
    private int _projectedGoalkeepersCount;

    /// <summary>
    /// Null when the projected squad meets both minimums; HasSquadSafetyWarning follows it through
    /// the notify attribute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSquadSafetyWarning))]
    private string? _squadSafetyWarning;

    // ── Step Management ─────────────────────────────────────────────────────
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsStep1))]
    [NotifyPropertyChangedFor(nameof(IsStep2))]
    [NotifyPropertyChangedFor(nameof(IsStep3))]
    [NotifyPropertyChangedFor(nameof(StepTitle))]
    [NotifyPropertyChangedFor(nameof(StepSubtitle))]
    private int _currentStep = 1;

    [ObservableProperty]
    private string _projectedMonthlyPayrollDisplay = string.Empty;

    [ObservableProperty]
    private string _projectedSquadSummary = string.Empty;

    public SeasonTransitionViewModel(
        CareerSessionService sessionService,
        string saveId,
        SeasonTransitionPreview preview,
        Action<SeasonTransitionResult> onTransitionCompleted,
        Action onReturnToShell)
    {
        // Four arguments are rejected when null, and saveId is not; the preview null check also
        // guards every later preview access in this constructor.
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _saveId = saveId;
        Preview = preview ?? throw new ArgumentNullException(nameof(preview));
        _onTransitionCompleted = onTransitionCompleted ?? throw new ArgumentNullException(nameof(onTransitionCompleted));
        _onReturnToShell = onReturnToShell ?? throw new ArgumentNullException(nameof(onReturnToShell));

        // Read before the podium items are built, because each item receives it.
        PackDirectory = _sessionService.PackDirectory;

        // The champion is wrapped separately from the Podium list, so the view can show it on its
        // own.
        Champion = new TransitionPodiumItemViewModel(preview.Champion, PackDirectory);
        Podium = new ObservableCollection<TransitionPodiumItemViewModel>(
            preview.Podium.Select(p => new TransitionPodiumItemViewModel(p, PackDirectory)));

        IsPlayerChampion = preview.IsPlayerChampion;
        HeaderBreadcrumb = $"Temporada {preview.FinishedSeasonYearLabel} › Virada de Temporada";
        CelebrationHeadline = preview.IsPlayerChampion
            ? $"🏆 {preview.PlayerClubShortName} é Campeão da Temporada {preview.FinishedSeasonYearLabel}!"
            : $"Temporada {preview.FinishedSeasonYearLabel} encerrada — {preview.Champion.ClubShortName} levantou a taça!";

        PlayerPositionBadge = $"{preview.PlayerFinalPosition}º lugar";
        // The "+#;-#;0" format gives a goal difference of 12 as "+12", -3 as "-3" and 0 as "0".
        PlayerCampaignSummary = $"{preview.PlayerPoints} pontos • {preview.PlayerWins}V {preview.PlayerDraws}E {preview.PlayerLosses}D • Saldo {preview.PlayerGoalDifference:+#;-#;0}";
        PlayerPrizeDisplay = FinancialEngine.FormatCurrency(preview.PlayerPrizeAmount);

        TopScorer = preview.TopScorer != null
            ? new TransitionAwardItemViewModel("Artilheiro da Temporada", "⚽", preview.TopScorer, isTopScorer: true)
            : null;
        PlayerOfTheSeason = preview.PlayerOfTheSeason != null
            ? new TransitionAwardItemViewModel("Craque da Temporada", "⭐", preview.PlayerOfTheSeason, isTopScorer: false)
            : null;

        // Players whose overall did not change are dropped. The rest are sorted by delta, largest
        // first, and ties go to the higher new overall. With deltas +3, +1, -1 and -4, the rows
        // run +3, +1, -1, -4, so the declines sit at the bottom.
        var developmentOutcomes = preview.PlayerClubDevelopments
            .Where(d => d.OverallDelta != 0)
            .OrderByDescending(d => d.OverallDelta)
            .ThenByDescending(d => d.NewOverall)
            .ToList();
        // Both counts come from the filtered list, so unchanged players appear in neither.
        EvolvedCount = developmentOutcomes.Count(d => d.OverallDelta > 0);
        DeclinedCount = developmentOutcomes.Count(d => d.OverallDelta < 0);
        Developments = new ObservableCollection<TransitionDevelopmentRowViewModel>(
            developmentOutcomes.Select(d => new TransitionDevelopmentRowViewModel(d)));

        Retirements = new ObservableCollection<TransitionRetirementRowViewModel>(
            preview.PlayerClubRetirements.Select(r => new TransitionRetirementRowViewModel(r)));
        // A league-wide figure, unlike Retirements, which only holds the player's club.
        LeagueRetirementsNote = preview.TotalLeagueRetirements == 0
            ? "Nenhuma aposentadoria registrada na liga nesta temporada."
            : $"{preview.TotalLeagueRetirements} atleta(s) se aposentaram em toda a liga.";

        YouthIntake = new ObservableCollection<TransitionYouthRowViewModel>(
            preview.PlayerClubYouthIntake.Select(y => new TransitionYouthRowViewModel(y)));
        // Counted from the preview's intake, which holds the same entries as YouthIntake.
        WonderkidsCount = preview.PlayerClubYouthIntake.Count(y => y.IsWonderkid);

        // Each row gets the recalculation callback. RenewAll and ReleaseAll only flip row flags,
        // so the projections depend on the rows invoking it.
        ExpiringContracts = new ObservableCollection<TransitionRenewalRowViewModel>(
            preview.ExpiringContracts.Select(c => new TransitionRenewalRowViewModel(c, RecalculateRenewalProjections)));

        var projection = preview.FinanceProjection;
        OldTvRightsDisplay = FinancialEngine.FormatCurrency(projection.OldMonthlyTvRights);
        NewTvRightsDisplay = FinancialEngine.FormatCurrency(projection.NewMonthlyTvRights);
        // A delta of exactly zero gets the green brush while its text reads "Sem variação".
        var tvDelta = projection.NewMonthlyTvRights - projection.OldMonthlyTvRights;
        TvRightsDeltaText = FormatMoneyDelta(tvDelta);
        TvRightsDeltaBrush = new SolidColorBrush(Color.Parse(tvDelta >= 0 ? "#34D399" : "#F87171"));
        TvRightsRuleSummary = $"Recalculado pela regra 60/40 considerando o {projection.PreviousPosition}º lugar na temporada {preview.FinishedSeasonYearLabel}.";

        OldSponsorDisplay = FinancialEngine.FormatCurrency(projection.OldMonthlySponsor);
        NewSponsorDisplay = FinancialEngine.FormatCurrency(projection.NewMonthlySponsor);
        var sponsorDelta = projection.NewMonthlySponsor - projection.OldMonthlySponsor;
        SponsorDeltaText = FormatMoneyDelta(sponsorDelta);
        SponsorDeltaBrush = new SolidColorBrush(Color.Parse(sponsorDelta >= 0 ? "#34D399" : "#F87171"));
        ReputationSummaryText = projection.NewReputation == projection.OldReputation
            ? $"Reputação mantida em {projection.NewReputation}"
            : $"Reputação: {projection.OldReputation} → {projection.NewReputation}";
        // Only the new sponsor and TV figures are summed; the old values play no part.
        ProjectedTotalRecurringRevenueDisplay = FinancialEngine.FormatCurrency(projection.NewMonthlySponsor + projection.NewMonthlyTvRights);

        StartNextSeasonButtonText = $"▶ Iniciar Temporada {preview.NextSeasonYearLabel}";
        // The round count and transfer-window range are fixed text, not read from the preview.
        NextSeasonCalendarSummary = $"Temporada {preview.NextSeasonYearLabel} ({preview.CompetitionName}) • 38 rodadas • Janela de transferências aberta (R1–R18) • Backup automático antes da virada.";

        // Fills the renewal projections from the rows' initial selection, so the view never shows
        // the fields' zero defaults.
        RecalculateRenewalProjections();
    }

    public SeasonTransitionPreview Preview { get; }
    public string PackDirectory { get; }

    public string HeaderBreadcrumb { get; }
    public string CelebrationHeadline { get; }
    public bool IsPlayerChampion { get; }

    public TransitionPodiumItemViewModel Champion { get; }
    public ObservableCollection<TransitionPodiumItemViewModel> Podium { get; }

    public string PlayerPositionBadge { get; }
    public string PlayerCampaignSummary { get; }
    public string PlayerPrizeDisplay { get; }

    public TransitionAwardItemViewModel? TopScorer { get; }
    public TransitionAwardItemViewModel? PlayerOfTheSeason { get; }
    /// <summary>
    /// The awards are null when the preview has no top scorer or player of the season, and these
    /// flags let the view hide them.
    /// </summary>
    public bool HasTopScorer => TopScorer is not null;
    public bool HasPlayerOfTheSeason => PlayerOfTheSeason is not null;

    public int EvolvedCount { get; }
    public int DeclinedCount { get; }
    /// <summary>
    /// Computed on each get from the collections; they raise no change notification of their own.
    /// </summary>
    public int RetirementsCount => Retirements.Count;
    public int YouthCount => YouthIntake.Count;
    public int WonderkidsCount { get; }
    public int ExpiringContractsCount => ExpiringContracts.Count;
    public bool HasDevelopments => Developments.Count > 0;
    public bool HasRetirements => Retirements.Count > 0;
    public bool HasYouthIntake => YouthIntake.Count > 0;
    public bool HasWonderkid => WonderkidsCount > 0;
    public bool HasExpiringContracts => ExpiringContracts.Count > 0;
    public string LeagueRetirementsNote { get; }

    public ObservableCollection<TransitionDevelopmentRowViewModel> Developments { get; }
    public ObservableCollection<TransitionRetirementRowViewModel> Retirements { get; }
    public ObservableCollection<TransitionYouthRowViewModel> YouthIntake { get; }
    public ObservableCollection<TransitionRenewalRowViewModel> ExpiringContracts { get; }

    public string OldTvRightsDisplay { get; }
    public string NewTvRightsDisplay { get; }
    public string TvRightsDeltaText { get; }
    public IBrush TvRightsDeltaBrush { get; }
    public string TvRightsRuleSummary { get; }

    public string OldSponsorDisplay { get; }
    public string NewSponsorDisplay { get; }
    public string SponsorDeltaText { get; }
    public IBrush SponsorDeltaBrush { get; }
    public string ReputationSummaryText { get; }
    public string ProjectedTotalRecurringRevenueDisplay { get; }

    public string StartNextSeasonButtonText { get; }
    public string NextSeasonCalendarSummary { get; }

    /// <summary>
    /// Refreshed through the NotifyPropertyChangedFor attributes on _currentStep, as are StepTitle
    /// and StepSubtitle.
    /// </summary>
    public bool IsStep1 => CurrentStep == 1;
    public bool IsStep2 => CurrentStep == 2;
    public bool IsStep3 => CurrentStep == 3;
    public bool HasErrorMessage => !string.IsNullOrWhiteSpace(ErrorMessage);
    public bool HasSquadSafetyWarning => !string.IsNullOrWhiteSpace(SquadSafetyWarning);

    /// <summary>
    /// Any value other than 1 or 2 falls to the step 3 text.
    /// </summary>
    public string StepTitle => CurrentStep switch
    {
        1 => $"Passo 1 de 3 — Pódio & Premiação ({Preview.FinishedSeasonYearLabel})",
        2 => $"Passo 2 de 3 — Resumo do Elenco ({Preview.PlayerClubShortName})",
        _ => $"Passo 3 de 3 — Nova Temporada ({Preview.NextSeasonYearLabel})"
    };

    public string StepSubtitle => CurrentStep switch
    {
        1 => "Confira o campeão, sua posição final, premiação recebida e os destaques individuais.",
        2 => "Veja evoluções, quedas, aposentadorias, novos jovens da base e decida as renovações em 1 clique.",
        _ => "Confira as novas cotas de Direitos de TV e Patrocínio e dê o pontapé inicial na próxima temporada."
    };

    /// <summary>
    /// Rebuilds every projection from scratch using the current row selections and the preview's
    /// fixed totals, so it can run any number of times in any order.
    /// </summary>
    private void RecalculateRenewalProjections()
    {
        // Materialised once, because the count, the salary sum and the goalkeeper count all read
        // it.
        var selected = ExpiringContracts.Where(c => c.IsRenewSelected).ToList();
        RenewSelectedCount = selected.Count;
        ReleaseSelectedCount = ExpiringContracts.Count - selected.Count;

        // The whole youth intake is always counted, as it cannot be deselected here.
        long youthSalaryTotal = Preview.PlayerClubYouthIntake.Sum(y => y.MonthlySalary);
        long renewedSalaryTotal = selected.Sum(r => r.Candidate.RenewalMonthlySalary);
        // Example: a base payroll of 1,000,000, two renewals at 50,000 and 30,000, and youth
        // salaries of 20,000 give 1,100,000.
        long projectedPayroll = Preview.FinanceProjection.BasePayrollWithoutExpiring + renewedSalaryTotal + youthSalaryTotal;

        int youthGoalkeepers = Preview.PlayerClubYouthIntake.Count(y => y.PrimaryPosition == Core.Position.GOL);
        int renewedGoalkeepers = selected.Count(r => r.Position == Core.Position.GOL);

        // Example: 15 remaining players, 2 renewals and 1 youth player give 18, exactly the
        // minimum, so that alone raises no warning.
        ProjectedSquadCount = Preview.RemainingSquadWithoutExpiring + selected.Count + Preview.PlayerClubYouthIntake.Count;
        ProjectedGoalkeepersCount = Preview.RemainingGoalkeepersWithoutExpiring + renewedGoalkeepers + youthGoalkeepers;

        ProjectedMonthlyPayrollDisplay = FinancialEngine.FormatCurrency(projectedPayroll);
        ProjectedSquadSummary = $"{ProjectedSquadCount} atletas ({ProjectedGoalkeepersCount} GOL) • {RenewSelectedCount} renovado(s), {ReleaseSelectedCount} liberado(s) e {YouthCount} da base";

        // Either shortfall triggers the warning, for example 20 players with 1 goalkeeper. The
        // warning does not disable confirmation.
        if (ProjectedSquadCount < 18 ||
            ProjectedGoalkeepersCount < 2)
        {
            SquadSafetyWarning = $"Atenção: com esta seleção o elenco ficaria com {ProjectedSquadCount} atletas e {ProjectedGoalkeepersCount} goleiro(s). " +
                                 $"O mínimo da liga é {18} atletas e {2} goleiros — jovens emergenciais da base completarão as vagas se você prosseguir.";
        }
        else
        {
            // Cleared once a selection meets both minimums again, which hides the warning through
            // HasSquadSafetyWarning.
            SquadSafetyWarning = null;
        }
    }

    [RelayCommand]
    private void RenewAll()
    {
        // Only sets the row flags; it does not call the recalculation directly.
        foreach (var renewal in ExpiringContracts)
            renewal.IsRenewSelected = true;
    }

    [RelayCommand]
    private void ReleaseAll()
    {
        foreach (var renewal in ExpiringContracts)
            renewal.IsRenewSelected = false;
    }

    [RelayCommand]
    private void NextStep()
    {
        // Clears any leftover confirmation error when changing steps; the step is clamped to 3.
        ErrorMessage = null;
        if (CurrentStep < 3)
            CurrentStep++;
    }

    [RelayCommand]
    private void PreviousStep()
    {
        // Clears any leftover confirmation error in the same way; the step is clamped to 1.
        ErrorMessage = null;
        if (CurrentStep > 1)
            CurrentStep--;
    }

    [RelayCommand]
    private void BackToShell()
    {
        // Leaves the wizard without running the transition.
        _onReturnToShell();
    }

    [RelayCommand]
    private void ConfirmAndStartNextSeason()
    {
        // Returns early while a transition is already running.
        if (IsExecuting)
            return;

        IsExecuting = true;
        ErrorMessage = null;

        try
        {
            // The ids are read from the row flags at confirm time, so the last selection the user
            // made is what gets sent.
            var renewedPlayerIds = ExpiringContracts
                .Where(c => c.IsRenewSelected)
                .Select(c => c.PlayerId)
                .ToList();

            // If ExecuteSeasonTransition throws, the completion callback never runs. An exception
            // thrown by the callback itself is caught below as well.
            var result = _sessionService.ExecuteSeasonTransition(_saveId, renewedPlayerIds);
            _onTransitionCompleted(result);
        }
        catch (Exception ex)
        {
            // The exception text is appended to the Portuguese prefix and shown through
            // HasErrorMessage.
            ErrorMessage = "Não foi possível concluir a virada de temporada: " + ex.Message;
        }
        finally
        {
            // Runs on both success and failure, so the confirm guard never stays set.
            IsExecuting = false;
        }
    }

    /// <summary>
    /// A positive delta of 5,000 becomes "▲ +" plus the formatted amount plus "/mês". A negative
    /// delta is passed unchanged, so its sign is whatever FormatCurrency produces. Zero returns
    /// "Sem variação".
    /// </summary>
    private static string FormatMoneyDelta(long delta)
    {
        if (delta > 0)
            return "▲ +" + FinancialEngine.FormatCurrency(delta) + "/mês";
        if (delta < 0)
            return "▼ " + FinancialEngine.FormatCurrency(delta) + "/mês";
        return "Sem variação";
    }
}
