/*
 * Builds the display model for one player row in the transfer market. The constructor derives
 * labels, brushes and formatted money and contract text from the row snapshot. Most remaining
 * properties pass straight through to the row for binding. Whether an offer can be made, and the
 * reason shown when it cannot, are decided by the caller and only stored here.
 */
using Avalonia.Media;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed class MarketPlayerItemViewModel
{
    public MarketPlayerItemViewModel(
        MarketPlayerRowSnapshot row,
        string packDirectory,
        bool canMakeOffer,
        string offerDisabledReason)
    {
        Row = row;
        PackDirectory = packDirectory;
        CanMakeOffer = canMakeOffer;
        OfferDisabledReason = offerDisabledReason;

        // Free agents get a hire label instead of an offer label. The same flag also replaces the
        // market value and contract text below.
        ActionLabel = row.IsFreeAgent ? "Contratar" : "Fazer Oferta";
        PositionLabel = row.PrimaryPosition.ToString();
        PreferredFootLabel = SquadFormationLayout.GetPreferredFootLabel(row.PreferredFoot);

        // Same position-to-color grouping as the incoming offer rows.
        var posColorHex = row.PrimaryPosition switch
        {
            Position.GOL => "#F59E0B",
            Position.ZAG or Position.LE or Position.LD => "#3B82F6",
            Position.VOL or Position.MEI => "#10B981",
            _ => "#EF4444"
        };
        PositionBrush = new SolidColorBrush(Color.Parse(posColorHex));

        // Overall thresholds are checked top-down: 80 and above, 72–79, 64–71 and below 64 each
        // get their own color. For example, 72 lands in the second band and 63 in the last.
        var overallColorHex = row.Overall >= 80 ? "#10B981" :
                              row.Overall >= 72 ? "#38BDF8" :
                              row.Overall >= 64 ? "#F59E0B" : "#94A3B8";
        OverallBrush = new SolidColorBrush(Color.Parse(overallColorHex));

        MarketValueDisplay = row.IsFreeAgent
            ? "Livre (sem passe)"
            : FinancialEngine.FormatCurrency(row.MarketValue);
        SalaryDisplay = FinancialEngine.FormatCurrency(row.MonthlySalary) + "/mês";
        ContractDisplay = row.IsFreeAgent
            ? "Sem contrato"
            : $"Até Temp. {row.ContractEndSeason}";
        // Null, empty or whitespace-only secondary positions give empty text and a false
        // HasSecondaryPositions. Both use the same test, so they stay in step.
        SecondaryPositionsText = string.IsNullOrWhiteSpace(row.SecondaryPositions)
            ? string.Empty
            : "Sec: " + row.SecondaryPositions;
        HasSecondaryPositions = !string.IsNullOrWhiteSpace(row.SecondaryPositions);
    }

    public MarketPlayerRowSnapshot Row { get; }
    public string PackDirectory { get; }
    public bool CanMakeOffer { get; }
    public string OfferDisabledReason { get; }
    public string ActionLabel { get; }

    // Delegações para binding
    public int PlayerId => Row.PlayerId;
    public string Name => Row.Name;
    public int Age => Row.Age;
    public string PositionLabel { get; }
    public string PreferredFootLabel { get; }
    public IBrush PositionBrush { get; }
    public int Overall => Row.Overall;
    public IBrush OverallBrush { get; }
    public int Potential => Row.Potential;
    public string ClubShortName => Row.ClubShortName;
    public string ClubAbbreviation => Row.ClubAbbreviation;
    public string ClubPrimaryColor => Row.ClubPrimaryColor;
    public string ClubSecondaryColor => Row.ClubSecondaryColor;
    public string? ClubCrestFile => Row.ClubCrestFile;
    public bool IsFreeAgent => Row.IsFreeAgent;
    public bool IsListedForSale => Row.IsListedForSale;
    public bool IsRivalClub => Row.IsRivalClub;
    public bool IsOnLoan => Row.IsOnLoan;
    public string MarketValueDisplay { get; }
    public string SalaryDisplay { get; }
    public string ContractDisplay { get; }
    public string SecondaryPositionsText { get; }
    public bool HasSecondaryPositions { get; }
}
