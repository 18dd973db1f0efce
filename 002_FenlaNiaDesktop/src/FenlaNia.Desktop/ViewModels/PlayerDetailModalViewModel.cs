/*
 * Builds every display value for a player detail modal from one PlayerDetailSnapshot inside the
 * constructor. Each public property is get-only, so nothing changes after construction and no
 * change notification is raised. Labels combine snapshot fields with formatting helpers from
 * SquadFormationLayout, ClubVisualHelper and FinancialEngine. Two callbacks drive the commands:
 * Close runs the close action, and MakeOffer closes the modal first and then runs the optional
 * offer action. The visibility of the offer section is derived from the canMakeOffer flag, the
 * presence of the offer callback and the hint text.
 */
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Modal com detalhes profundos de um jogador — atributos, status, desempenho e contrato.
/// </summary>
public sealed partial class PlayerDetailModalViewModel : ObservableObject
{
    private readonly Action _onClose;
    private readonly Action? _onMakeOffer;

    public PlayerDetailModalViewModel(
        PlayerDetailSnapshot player,
        string packDirectory,
        Action onClose,
        Action? onMakeOffer = null,
        bool canMakeOffer = false,
        string? makeOfferButtonText = null,
        string? offerUnavailableHint = null)
    {
        ArgumentNullException.ThrowIfNull(player);
        // Close and MakeOffer both call this, so it is required; the offer callback may be null.
        _onClose = onClose ?? throw new ArgumentNullException(nameof(onClose));
        _onMakeOffer = onMakeOffer;
        PlayerId = player.PlayerId;

        // Identidade
        Name = player.Name;
        // A blank full name falls back to the short name, so the label is never empty when Name is
        // set.
        FullName = string.IsNullOrWhiteSpace(player.FullName) ? player.Name : player.FullName;
        AgeLabel = $"{player.Age} anos";
        HeightLabel = $"{player.HeightCm} cm";
        PreferredFoot = player.PreferredFoot;
        PreferredFootLabel = SquadFormationLayout.GetPreferredFootLabel(player.PreferredFoot);

        // Posição
        PrimaryPosition = player.PrimaryPosition;
        PrimaryPositionCode = player.PrimaryPosition.ToString();
        PrimaryPositionFull = SquadFormationLayout.GetPositionFullName(player.PrimaryPosition);
        SecondaryPositionsLabel = string.IsNullOrWhiteSpace(player.SecondaryPositions)
            ? "Nenhuma"
            : player.SecondaryPositions;
        // Both badge brushes are built once from the sector hex strings for the primary position.
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(
            SquadFormationLayout.GetSectorBadgeBackgroundHex(player.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(
            SquadFormationLayout.GetSectorBadgeTextHex(player.PrimaryPosition)));

        // Valores globais
        Overall = player.Overall;
        Potential = player.Potential;
        PotentialStars = ClubVisualHelper.FormatStars(
            SquadFormationLayout.CalculatePotentialStars(player.Potential));
        PackDirectory = packDirectory;

        // Clube
        ClubId = player.ClubId;
        ClubName = player.ClubName;
        ClubShortName = player.ClubShortName;
        ClubAbbreviation = player.ClubAbbreviation;
        ClubPrimaryColor = player.ClubPrimaryColor;
        ClubSecondaryColor = player.ClubSecondaryColor;
        ClubCrestFile = player.ClubCrestFile;
        IsFreeAgent = player.IsFreeAgent;
        IsPlayerClub = player.IsPlayerClub;
        IsRetired = player.IsRetired;
        // Retirement takes precedence over free-agent status; otherwise the club name is shown.
        ClubDisplayLabel = player.IsRetired
            ? "Aposentado"
            : player.IsFreeAgent
                ? "Agente Livre (Sem clube)"
                : player.ClubName;

        // Status
        var energy = (int)Math.Round(Math.Clamp(player.Energy, 0, 100), MidpointRounding.AwayFromZero);
        EnergyLabel = $"{energy}%";
        MoraleLabel = $"{(int)Math.Round(Math.Clamp(player.Morale, 0, 100), MidpointRounding.AwayFromZero)}/100";
        // Precedence is retired, then suspension, then injury. A player suspended for 2 rounds and
        // injured for 3 shows "Suspenso (2 rod.)". IsUnavailable is true in any of these three
        // cases.
        AvailabilityLabel = player.IsRetired
            ? "Aposentado"
            : player.SuspendedRounds > 0
                ? $"Suspenso ({player.SuspendedRounds} rod.)"
                : player.InjuryRounds > 0
                    ? $"Lesionado ({player.InjuryRounds} rod.)"
                    : "Disponível";
        IsUnavailable = player.IsRetired || player.SuspendedRounds > 0 || player.InjuryRounds > 0;
        IsListedForSale = player.IsListedForSale;
        IsOnLoan = player.IsOnLoan;

        // A missing origin club falls back to "clube de origem", and a missing end season falls
        // back to the current season number.
        LoanSummaryText = player.IsOnLoan
            ? $"Emprestado pelo {player.LoanOriginClubShortName ?? "clube de origem"} • {player.LoanWageSharePercent}% do salário • retorna fim da Temp. {player.LoanEndSeason ?? player.CurrentSeasonNumber}"
            : string.Empty;

        // Financeiro
        SalaryDisplay = player.IsFreeAgent
            ? "Sem contrato ativo"
            : FinancialEngine.FormatCurrency(player.MonthlySalary) + "/mês";
        MarketValueDisplay = player.IsFreeAgent
            ? "Livre (sem passe)"
            : FinancialEngine.FormatCurrency(player.MarketValue);
        ContractDisplay = player.IsFreeAgent
            ? "Sem contrato"
            : SquadFormationLayout.FormatContractLabel(
                player.ContractEndSeason,
                player.CurrentSeasonNumber,
                player.SeasonYearLabel);

        // Atributos técnicos
        AerialRating = player.AerialRating;

        var attributes = new List<AttributeBarViewModel>();
        // The third constructor argument is true for Goleiro only for GOL players, and true for
        // every other attribute only for non-GOL players.
        var isPureGk = player.PrimaryPosition == FenlaNia.Core.Position.GOL;

        attributes.Add(new AttributeBarViewModel("Goleiro", player.Goalkeeping, isPureGk));
        attributes.Add(new AttributeBarViewModel("Velocidade", player.Velocity, !isPureGk));
        attributes.Add(new AttributeBarViewModel("Finalização", player.Finishing, !isPureGk));
        attributes.Add(new AttributeBarViewModel("Passe", player.Passing, !isPureGk));
        attributes.Add(new AttributeBarViewModel("Técnica", player.Technique, !isPureGk));
        attributes.Add(new AttributeBarViewModel("Defesa", player.Defense, !isPureGk));
        attributes.Add(new AttributeBarViewModel("Força", player.Strength, !isPureGk));
        attributes.Add(new AttributeBarViewModel("Resistência", player.Stamina, !isPureGk));

        Attributes = attributes;

        // Desempenho na temporada
        MatchesPlayed = player.MatchesPlayed;
        MinutesPlayed = player.MinutesPlayed;
        Goals = player.Goals;
        Assists = player.Assists;
        YellowCards = player.YellowCards;
        RedCards = player.RedCards;
        // Formatted only when at least one match was played, with the pt-BR decimal comma: 6.84
        // gives "6,8". With no matches a dash is shown.
        AverageRatingDisplay = player.MatchesPlayed > 0
            ? player.AverageRating.ToString("0.0", CultureInfo.GetCultureInfo("pt-BR"))
            : "—";
        ManOfTheMatchAwards = player.ManOfTheMatchAwards;

        // Proposta (contratar / agente livre)
        CanMakeOffer = canMakeOffer && _onMakeOffer is not null;
        // With no explicit text, free agents get "Contratar" and contracted players get "Fazer
        // Oferta".
        MakeOfferButtonText = makeOfferButtonText ?? (player.IsFreeAgent ? "Contratar" : "Fazer Oferta");
        OfferUnavailableHint = offerUnavailableHint ?? string.Empty;
        // The hint shows only when no offer is possible and the hint is not blank. The section
        // shows when either an offer or a hint is available. Example: canMakeOffer true, no
        // callback and a hint gives CanMakeOffer false, the hint visible and the section visible.
        HasOfferUnavailableHint = !CanMakeOffer && !string.IsNullOrWhiteSpace(OfferUnavailableHint);
        ShowMakeOfferSection = CanMakeOffer || HasOfferUnavailableHint;
    }

    public int PlayerId { get; }

    // Identidade
    public string Name { get; }
    public string FullName { get; }
    public string AgeLabel { get; }
    public string HeightLabel { get; }
    public PreferredFoot PreferredFoot { get; }
    public string PreferredFootLabel { get; }
    public Position PrimaryPosition { get; }
    public string PrimaryPositionCode { get; }
    public string PrimaryPositionFull { get; }
    public string SecondaryPositionsLabel { get; }
    public IBrush PositionBadgeBrush { get; }
    public IBrush PositionTextBrush { get; }
    public int Overall { get; }
    public int Potential { get; }
    public string PotentialStars { get; }
    public string PackDirectory { get; }
    public int? ClubId { get; }
    public string ClubName { get; }
    public string ClubShortName { get; }
    public string ClubAbbreviation { get; }
    public string? ClubPrimaryColor { get; }
    public string? ClubSecondaryColor { get; }
    public string? ClubCrestFile { get; }
    public bool IsFreeAgent { get; }
    public bool IsPlayerClub { get; }
    public bool IsRetired { get; }
    public string ClubDisplayLabel { get; }
    public string EnergyLabel { get; }
    public string MoraleLabel { get; }
    public string AvailabilityLabel { get; }
    public bool IsUnavailable { get; }
    public bool IsListedForSale { get; }
    public bool IsOnLoan { get; }
    public string LoanSummaryText { get; }
    public string SalaryDisplay { get; }
    public string MarketValueDisplay { get; }
    public string ContractDisplay { get; }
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
    public bool ShowMakeOfferSection { get; }
    public bool CanMakeOffer { get; }
    public string MakeOfferButtonText { get; }
    public string OfferUnavailableHint { get; }
    public bool HasOfferUnavailableHint { get; }

    [RelayCommand]
    private void Close() => _onClose();

    [RelayCommand]
    private void MakeOffer()
    {
        // Guards against the command running when no offer is possible, including when the
        // callback is null.
        if (!CanMakeOffer)
            return;

        // The modal is closed before the offer callback runs.
        _onClose();
        _onMakeOffer?.Invoke();
    }
}
