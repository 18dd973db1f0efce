/*
 * Builds the read-only player card shown for one squad member and runs its actions: renaming,
 * listing for sale, and contract renewal. The constructor does all the formatting once from a
 * SquadPlayerSnapshot plus the club's current set-piece takers. Most displayed values stay fixed
 * for the card's lifetime. Only the rename and renewal inputs and the renewal feedback are
 * observable. Renames, sale toggles, renewal offers and closing are passed to callbacks from the
 * caller, keyed by PlayerId. The renewal flow keeps an attempt counter and any counter-offer
 * between calls to SubmitRenewal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence.Market;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class PlayerCardViewModel : ObservableObject
{
    /// <summary>
    /// Used for currency input with dot grouping and for the one-decimal average rating, whatever
    /// the machine's locale.
    /// </summary>
    private static readonly CultureInfo BrazilianCulture = CultureInfo.GetCultureInfo("pt-BR");

    private readonly Action<int, string> _onRename;
    private readonly Action<int, bool> _onToggleListForSale;
    /// <summary>
    /// Optional: when null, CanRenewContract is false and SubmitRenewal does nothing. Its arguments
    /// are player id, monthly salary, seasons, and attempt number.
    /// </summary>
    private readonly Func<int, long, int, int, CareerContractRenewalOutcome>? _onSubmitRenewal;
    private readonly Action _onClose;
    /// <summary>
    /// Kept so the salary presets can be recomputed from the demanded salary after the user edits
    /// the input.
    /// </summary>
    private readonly long _expectedRenewalSalary;

    [ObservableProperty]
    private string _renameInput;

    [ObservableProperty]
    private string? _renameError;

    [ObservableProperty]
    private bool _hasRenameError;

    [ObservableProperty]
    private string _renewalSalaryInput = string.Empty;

    /// <summary>
    /// HasRenewalFeedback is computed from this, so it needs its own change notification.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRenewalFeedback))]
    private string? _renewalFeedback;

    [ObservableProperty]
    private int _renewalSeasons = 3;

    /// <summary>
    /// Starts at 1. It goes up after each rejection that comes with a counter-offer and resets to 1
    /// on success.
    /// </summary>
    [ObservableProperty]
    private int _renewalAttempt = 1;

    [ObservableProperty]
    private bool _isRenewalFeedbackError;

    /// <summary>
    /// Null when there is no counter-offer. The two dependent properties let the view show or hide
    /// the accept panel.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRenewalCounterOffer))]
    [NotifyPropertyChangedFor(nameof(RenewalCounterMessage))]
    private ContractRenewalCounterOffer? _pendingRenewalCounter;

    public PlayerCardViewModel(
        SquadPlayerSnapshot player,
        int currentSeasonNumber,
        string seasonYearLabel,
        int? penaltyTakerId,
        int? freeKickTakerId,
        int? cornerTakerId,
        Action<int, string> onRename,
        Action<int, bool> onToggleListForSale,
        Action onClose,
        FenlaNia.Core.DifficultyLevel difficulty = FenlaNia.Core.DifficultyLevel.Easy,
        Func<int, long, int, int, CareerContractRenewalOutcome>? onSubmitRenewal = null)
    {
        ArgumentNullException.ThrowIfNull(player);

        // The required callbacks are checked before any state is set, so a bad call fails without
        // building a partial card.
        _onRename = onRename ?? throw new ArgumentNullException(nameof(onRename));
        _onToggleListForSale = onToggleListForSale ?? throw new ArgumentNullException(nameof(onToggleListForSale));
        _onSubmitRenewal = onSubmitRenewal;
        _onClose = onClose ?? throw new ArgumentNullException(nameof(onClose));

        PlayerId = player.PlayerId;
        Name = player.Name;
        // A blank full name falls back to the short name.
        FullName = string.IsNullOrWhiteSpace(player.FullName) ? player.Name : player.FullName;
        _renameInput = player.Name;
        AgeLabel = $"{player.Age} anos";
        HeightLabel = $"{player.HeightCm} cm";

        PreferredFoot = player.PreferredFoot;
        PreferredFootLabel = SquadFormationLayout.GetPreferredFootLabel(player.PreferredFoot);
        PrimaryPositionCode = player.PrimaryPosition.ToString();
        PrimaryPositionFull = SquadFormationLayout.GetPositionFullName(player.PrimaryPosition);
        SecondaryPositionsLabel = string.IsNullOrWhiteSpace(player.SecondaryPositions)
            ? "Nenhuma"
            : player.SecondaryPositions;
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(player.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(player.PrimaryPosition)));

        Overall = player.Overall;
        Potential = player.Potential;
        PotentialStars = ClubVisualHelper.FormatStars(SquadFormationLayout.CalculatePotentialStars(player.Potential));
        // Energy and morale are clamped to 0–100 and rounded half away from zero, so 72.5 shows as
        // "73%".
        var energy = (int)Math.Round(Math.Clamp(player.Energy, 0, 100), MidpointRounding.AwayFromZero);
        EnergyLabel = $"{energy}%";
        MoraleLabel = $"{(int)Math.Round(Math.Clamp(player.Morale, 0, 100), MidpointRounding.AwayFromZero)}/100";

        // Slots 1–11 are starters and slots 12–18 are the bench, numbered from 1. For example,
        // slot 14 gives "banco 3". Any other slot, including 0, means the player is not in the
        // squad list.
        RoleLabel = player.LineupSlot switch
        {
            >= 1 and <= 11 => "Titular",
            >= 12 and <= 18 => $"Reserva (banco {player.LineupSlot - 11})",
            _ => "Não relacionado"
        };

        // Suspension takes precedence over injury in the label. IsUnavailable is true if either
        // count is positive.
        AvailabilityLabel = player.SuspendedRounds > 0
            ? $"Suspenso ({player.SuspendedRounds} rod.)"
            : player.InjuryRounds > 0
                ? $"Lesionado ({player.InjuryRounds} rod.)"
                : "Disponível";
        IsUnavailable = player.SuspendedRounds > 0 || player.InjuryRounds > 0;

        SalaryDisplay = FinancialEngine.FormatCurrency(player.MonthlySalary);
        MarketValueDisplay = FinancialEngine.FormatCurrency(player.MarketValue);
        ContractDisplay = SquadFormationLayout.FormatContractLabel(
            player.ContractEndSeason,
            currentSeasonNumber,
            seasonYearLabel);
        IsOnLoan = player.IsOnLoan;
        // Loan fallbacks: a missing origin name shows a generic phrase, and a missing end season
        // shows the current season.
        LoanSummaryText = player.IsOnLoan
            ? $"Emprestado pelo {player.LoanOriginClubShortName ?? "clube de origem"} • {player.LoanWageSharePercent}% do salário • retorna fim da Temp. {player.LoanEndSeason ?? currentSeasonNumber}"
            : string.Empty;
        IsListedForSale = player.IsListedForSale;
        // Loaned players can never be listed. ToggleListForSale checks this flag as well as the
        // view.
        CanToggleListForSale = !player.IsOnLoan;
        ListForSaleButtonText = player.IsOnLoan
            ? "Emprestado (não pode listar para venda)"
            : player.IsListedForSale
                ? "Remover da Lista de Venda"
                : "Listar para Venda";

        (long expectedSalary, int minSeasons, int maxSeasons) = TransferMarketService.CalculateRenewalDemands(
            new MarketPlayerSnapshot(
                player.PlayerId,
                player.Name,
                player.Age,
                player.PrimaryPosition,
                null,
                player.Overall,
                player.Potential,
                1,
                player.MonthlySalary,
                player.ContractEndSeason,
                player.MarketValue,
                player.IsListedForSale,
                false,
                100,
                player.Morale,
                0,
                0,
                null,
                player.LoanOriginClubId,
                player.LoanEndSeason,
                player.LoanWageSharePercent),
            difficulty);
        // The demand calculation returns the salary the player expects and the allowed range of
        // contract lengths, given the difficulty.
        _expectedRenewalSalary = expectedSalary;
        ExpectedRenewalSalaryDisplay = FinancialEngine.FormatCurrency(expectedSalary) + "/mês";
        // This is the shortest length that moves the end date past the current one. Example:
        // season 5, contract ending 6, min 1, max 4 gives max(1, 6−5+2) = 3.
        int minExtendingSeasons = Math.Max(minSeasons, player.ContractEndSeason - currentSeasonNumber + 2);
        // The range minSeasons..maxSeasons is filtered to lengths whose final season (current + s
        // − 1) lies beyond the current contract end. With the numbers above, 5+s−1 > 6 keeps {3,
        // 4}. An inverted range produces an empty list.
        RenewalSeasonOptions = Enumerable.Range(minSeasons, Math.Max(0, maxSeasons - minSeasons + 1))
            .Where(s => currentSeasonNumber + s - 1 > player.ContractEndSeason)
            .ToList();
        // All three conditions are needed. An empty option list means no length would extend the
        // contract.
        CanRenewContract = !player.IsOnLoan && _onSubmitRenewal is not null && RenewalSeasonOptions.Count > 0;
        // The loan message takes priority. When only the callback is missing, the hint is empty.
        RenewalUnavailableHint = player.IsOnLoan
            ? "Atleta emprestado: renovação disponível apenas no clube de origem."
            : RenewalSeasonOptions.Count == 0
                ? "Contrato já está na duração máxima permitida para a idade."
                : string.Empty;
        // The field is written directly so the constructor raises no change events. It picks the
        // first option at or above min(minExtendingSeasons, maxSeasons), or else the first option;
        // in the example it picks 3. With no options it falls back to minSeasons.
        _renewalSeasons = RenewalSeasonOptions.Count > 0
            ? RenewalSeasonOptions.FirstOrDefault(s => s >= Math.Min(minExtendingSeasons, maxSeasons), RenewalSeasonOptions[0])
            : minSeasons;
        // The salary box starts prefilled with the demanded salary in pt-BR grouping.
        _renewalSalaryInput = FormatCurrencyInput(expectedSalary);

        AerialRating = SquadFormationLayout.CalculateAerialRating(
            player.PrimaryPosition,
            player.HeightCm,
            player.Strength,
            player.Goalkeeping);

        // The third argument is true for goalkeeping only when the player is a GOL, and true for
        // each outfield attribute only when the player is not.
        bool isGoalkeeper = player.PrimaryPosition == Position.GOL;
        Attributes =
        [
            new AttributeBarViewModel("Goleiro", player.Goalkeeping, isGoalkeeper),
            new AttributeBarViewModel("Velocidade", player.Velocity, !isGoalkeeper),
            new AttributeBarViewModel("Finalização", player.Finishing, !isGoalkeeper),
            new AttributeBarViewModel("Passe", player.Passing, !isGoalkeeper),
            new AttributeBarViewModel("Técnica", player.Technique, !isGoalkeeper),
            new AttributeBarViewModel("Defesa", player.Defense, !isGoalkeeper),
            new AttributeBarViewModel("Força", player.Strength, !isGoalkeeper),
            new AttributeBarViewModel("Resistência", player.Stamina, !isGoalkeeper)
        ];

        MatchesPlayed = player.MatchesPlayed;
        MinutesPlayed = player.MinutesPlayed;
        Goals = player.Goals;
        Assists = player.Assists;
        YellowCards = player.YellowCards;
        RedCards = player.RedCards;
        // With no matches the average is shown as a dash rather than a meaningless 0.0.
        AverageRatingDisplay = player.MatchesPlayed > 0
            ? player.AverageRating.ToString("0.0", BrazilianCulture)
            : "—";
        ManOfTheMatchAwards = player.ManOfTheMatchAwards;

        // Taker ids are nullable, and a null never equals PlayerId. A player can hold several
        // roles, listed as penalty, free kick, corner.
        var setPieceBadges = new List<string>(3);
        if (penaltyTakerId == player.PlayerId) setPieceBadges.Add("Pênalti");
        if (freeKickTakerId == player.PlayerId) setPieceBadges.Add("Falta");
        if (cornerTakerId == player.PlayerId) setPieceBadges.Add("Escanteio");
        SetPieceSummary = setPieceBadges.Count > 0 ? string.Join(", ", setPieceBadges) : "Nenhum";
    }

    public int PlayerId { get; }
    public string Name { get; }
    public string FullName { get; }
    public string AgeLabel { get; }
    public string HeightLabel { get; }
    public PreferredFoot PreferredFoot { get; }
    public string PreferredFootLabel { get; }
    public string PrimaryPositionCode { get; }
    public string PrimaryPositionFull { get; }
    public string SecondaryPositionsLabel { get; }
    public IBrush PositionBadgeBrush { get; }
    public IBrush PositionTextBrush { get; }
    public int Overall { get; }
    public int Potential { get; }
    public string PotentialStars { get; }
    public string EnergyLabel { get; }
    public string MoraleLabel { get; }
    public string RoleLabel { get; }
    public string AvailabilityLabel { get; }
    public bool IsUnavailable { get; }
    public string SalaryDisplay { get; }
    public string MarketValueDisplay { get; }
    public string ContractDisplay { get; }
    public bool IsListedForSale { get; }
    public bool IsOnLoan { get; }
    public string LoanSummaryText { get; }
    public bool CanToggleListForSale { get; }
    public string ListForSaleButtonText { get; }
    public bool CanRenewContract { get; }
    public string RenewalUnavailableHint { get; }
    public string ExpectedRenewalSalaryDisplay { get; }
    public IReadOnlyList<int> RenewalSeasonOptions { get; }
    public bool HasRenewalFeedback => !string.IsNullOrWhiteSpace(RenewalFeedback);
    public bool HasRenewalCounterOffer => PendingRenewalCounter is not null;
    public string RenewalCounterMessage => PendingRenewalCounter?.Message ?? string.Empty;

    public int AerialRating { get; }
    public IReadOnlyList<AttributeBarViewModel> Attributes { get; }
    public int MatchesPlayed { get; }
    public int MinutesPlayed { get; }
    public int Goals { get; }
    public int Assists { get; }
    public int YellowCards { get; }
    public int RedCards { get; }
    public string AverageRatingDisplay { get; }
    public int ManOfTheMatchAwards { get; }
    public string SetPieceSummary { get; }

    [RelayCommand]
    private void Rename()
    {
        // Validation and the callback both use the trimmed name, so surrounding spaces are never
        // saved.
        string normalized = (RenameInput ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            RenameError = "Digite o novo nome do jogador.";
            HasRenameError = true;
            return;
        }

        // The 120-character limit matches the check in OnRenameInputChanged, which clears this
        // error.
        if (normalized.Length > 120)
        {
            RenameError = "O nome deve ter no máximo 120 caracteres.";
            HasRenameError = true;
            return;
        }

        RenameError = null;
        HasRenameError = false;
        _onRename(PlayerId, normalized);
    }

    [RelayCommand]
    private void ToggleListForSale()
    {
        if (!CanToggleListForSale)
        {
            return;
        }

        // The new state is the negation of the snapshot's flag. IsListedForSale is get-only, so
        // this card does not update itself afterwards.
        _onToggleListForSale(PlayerId, !IsListedForSale);
    }

    [RelayCommand]
    private void SetRenewalSalaryPreset(string? preset)
    {
        // Presets round to the nearest 1,000. Example with an expectation of 123,456: plus10 gives
        // 135,801.6 → 136,000, and minus5 gives 117,283.2 → 117,000. minus5 never goes below
        // 15,000. Unknown or null presets use the expectation.
        long suggested = preset switch
        {
            "expected" => _expectedRenewalSalary,
            "plus10" => (long)(Math.Round(_expectedRenewalSalary * 1.10 / 1000d, MidpointRounding.AwayFromZero) * 1000d),
            "minus5" => Math.Max(15_000L, (long)(Math.Round(_expectedRenewalSalary * 0.95 / 1000d, MidpointRounding.AwayFromZero) * 1000d)),
            _ => _expectedRenewalSalary
        };
        RenewalSalaryInput = FormatCurrencyInput(suggested);
    }

    [RelayCommand]
    private void SubmitRenewal()
    {
        if (!CanRenewContract || _onSubmitRenewal is null)
        {
            return;
        }

        // Only digits are kept, so grouping dots from the formatted input ("12.500") are dropped
        // before parsing. Too many digits to fit in a long also fail here and show the same error.
        string raw = new string((RenewalSalaryInput ?? string.Empty).Where(char.IsDigit).ToArray());
        if (string.IsNullOrEmpty(raw) || !long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long proposedSalary) || proposedSalary <= 0)
        {
            IsRenewalFeedbackError = true;
            RenewalFeedback = "Informe um salário mensal válido e maior que zero.";
            return;
        }

        // The current RenewalAttempt is sent, so the callee can tell a first offer from one made
        // after a counter-offer.
        CareerContractRenewalOutcome outcome = _onSubmitRenewal(PlayerId, proposedSalary, RenewalSeasons, RenewalAttempt);
        if (!outcome.Succeeded)
        {
            IsRenewalFeedbackError = true;
            RenewalFeedback = outcome.Evaluation.Message;
            // This is assigned even when null, which clears any earlier counter-offer. The attempt
            // count only advances when a new counter-offer arrives.
            PendingRenewalCounter = outcome.Evaluation.CounterOffer;
            if (outcome.Evaluation.CounterOffer is not null)
            {
                RenewalAttempt++;
            }

            return;
        }

        // On success the counter-offer and attempt count are cleared, so a later renewal starts
        // fresh.
        IsRenewalFeedbackError = false;
        PendingRenewalCounter = null;
        RenewalAttempt = 1;
        RenewalFeedback = outcome.Evaluation.Message;
    }

    [RelayCommand]
    private void AcceptRenewalCounter()
    {
        if (PendingRenewalCounter is null)
        {
            return;
        }

        // Copies the player's requested terms into the inputs and submits them through the normal
        // path. The attempt number was already raised when the counter-offer arrived.
        RenewalSalaryInput = FormatCurrencyInput(PendingRenewalCounter.RequestedMonthlySalary);
        RenewalSeasons = PendingRenewalCounter.RequestedSeasons;
        SubmitRenewal();
    }

    [RelayCommand]
    private void Close() => _onClose();

    /// <summary>
    /// "N0" uses pt-BR grouping, for example 1234567 → "1.234.567".
    /// </summary>
    public static string FormatCurrencyInput(long value) => value.ToString("N0", BrazilianCulture);

    public void NormalizeRenewalSalaryInput()
    {
        // Input with no digits, or too many to parse, fails TryParse and is left as typed.
        if (long.TryParse(new string((RenewalSalaryInput ?? string.Empty).Where(char.IsDigit).ToArray()), NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed))
        {
            RenewalSalaryInput = FormatCurrencyInput(parsed);
        }
    }

    /// <summary>
    /// Clears a rename error as soon as the text would pass validation. An invalid edit never sets
    /// an error; only Rename does.
    /// </summary>
    partial void OnRenameInputChanged(string value)
    {
        if (HasRenameError && !string.IsNullOrWhiteSpace(value) && value.Trim().Length <= 120)
        {
            RenameError = null;
            HasRenameError = false;
        }
    }
}
