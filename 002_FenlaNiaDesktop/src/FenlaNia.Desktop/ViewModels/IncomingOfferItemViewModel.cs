/*
 * Wraps an incoming transfer offer snapshot for display. The constructor computes the position
 * label, position brush and formatted fee, value, salary and contract strings once. Buyer and
 * player details are read from the snapshot and its Offer on each access.
 */
using Avalonia.Media;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed class IncomingOfferItemViewModel
{
    public IncomingOfferItemViewModel(IncomingOfferSnapshot snapshot, string packDirectory)
    {
        Snapshot = snapshot;
        PackDirectory = packDirectory;
        Offer = snapshot.Offer;

        PositionLabel = Offer.PlayerPosition.ToString();
        // GOL, the ZAG/LE/LD group and the VOL/MEI group each get their own color. Every other
        // position falls to the default arm.
        PositionBrush = new SolidColorBrush(Color.Parse(Offer.PlayerPosition switch
        {
            Position.GOL => "#F59E0B",
            Position.ZAG or Position.LE or Position.LD => "#3B82F6",
            Position.VOL or Position.MEI => "#10B981",
            _ => "#EF4444"
        }));

        OfferedFeeDisplay = FinancialEngine.FormatCurrency(Offer.OfferedFee);
        FairValueDisplay = FinancialEngine.FormatCurrency(Offer.FairValue);
        OfferedSalaryDisplay = FinancialEngine.FormatCurrency(Offer.OfferedMonthlySalary) + "/mês";
        ContractDisplay = $"{Offer.ContractSeasons} temp.";
    }

    public IncomingOfferSnapshot Snapshot { get; }
    public FenlaNia.Core.Market.IncomingTransferOffer Offer { get; }
    public string PackDirectory { get; }

    public string PositionLabel { get; }
    public IBrush PositionBrush { get; }

    public string BuyerClubName => Offer.BuyerClubName;
    public string BuyerClubAbbreviation => Snapshot.BuyerClubAbbreviation;
    public string BuyerPrimaryColor => Snapshot.BuyerPrimaryColor;
    public string BuyerSecondaryColor => Snapshot.BuyerSecondaryColor;
    public string? BuyerCrestFile => Snapshot.BuyerCrestFile;
    public bool IsRivalry => Snapshot.IsRivalry;
    public string PlayerName => Offer.PlayerName;
    public int PlayerOverall => Offer.PlayerOverall;
    public string OfferedFeeDisplay { get; }
    public string FairValueDisplay { get; }
    public string OfferedSalaryDisplay { get; }
    public string ContractDisplay { get; }
    /// <summary>
    /// Joins buyer club id, player id and round number with colons: buyer 7, player 120, round 3
    /// gives "7:120:3". Two offers from the same buyer for the same player in the same round
    /// produce the same key.
    /// </summary>
    public string OfferKey => $"{Offer.BuyerClubId}:{Offer.PlayerId}:{Offer.RoundNumber}";
}
