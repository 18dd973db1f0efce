/*
 * Turns a league transfer snapshot into display values for one row of a transfer list. All text
 * and brushes are built once in the constructor from the round, position, clubs, transfer kind,
 * fee, salary and whether the player's club is involved. Player name, overall and that flag are
 * read from the snapshot on each access.
 */
using Avalonia.Media;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed class LeagueTransferItemViewModel
{
    public LeagueTransferItemViewModel(LeagueTransferSnapshot snapshot)
    {
        Snapshot = snapshot;
        RoundBadge = $"R{snapshot.RoundNumber}";
        PositionLabel = snapshot.Position.ToString();
        RouteText = snapshot.FromClubName + " → " + snapshot.ToClubName;
        // Loans and other kinds show the formatted fee only when it is above zero, otherwise a
        // plain loan or free label. Loan returns never show a fee. FreeAgent falls into the
        // default arm here, so a free agent with a positive fee shows that fee.
        FeeDisplay = snapshot.Kind switch
        {
            TransferKind.Loan => snapshot.Fee > 0 ? "Emp. " + FinancialEngine.FormatCurrency(snapshot.Fee) : "Empréstimo",
            TransferKind.LoanReturn => "Retorno emp.",
            _ => snapshot.Fee > 0 ? FinancialEngine.FormatCurrency(snapshot.Fee) : "Livre"
        };
        KindBadge = snapshot.Kind switch
        {
            TransferKind.Loan => "EMPRÉSTIMO",
            TransferKind.LoanReturn => "RETORNO",
            TransferKind.FreeAgent => "LIVRE",
            _ => "COMPRA"
        };
        // The background and text brushes use matching switch arms, as does KindBadge. A new
        // TransferKind must be added to all three or it takes the default purchase look.
        KindBadgeBrush = new SolidColorBrush(Color.Parse(snapshot.Kind switch
        {
            TransferKind.Loan => "#1E3A5F",
            TransferKind.LoanReturn => "#312E81",
            TransferKind.FreeAgent => "#11382D",
            _ => "#1E293B",
        }));
        KindBadgeTextBrush = new SolidColorBrush(Color.Parse(snapshot.Kind switch
        {
            TransferKind.Loan => "#7DD3FC",
            TransferKind.LoanReturn => "#C4B5FD",
            TransferKind.FreeAgent => "#6EE7B7",
            _ => "#CBD5E1",
        }));
        SalaryDisplay = FinancialEngine.FormatCurrency(snapshot.MonthlySalary) + "/mês";
        RowBackgroundBrush = snapshot.InvolvesPlayerClub
            ? new SolidColorBrush(Color.Parse("#14322B"))
            : new SolidColorBrush(Color.Parse("#11192B"));
    }

    public LeagueTransferSnapshot Snapshot { get; }
    public string RoundBadge { get; }
    public string KindBadge { get; }
    public IBrush KindBadgeBrush { get; }
    public IBrush KindBadgeTextBrush { get; }
    public string PositionLabel { get; }
    public string PlayerName => Snapshot.PlayerName;
    public int Overall => Snapshot.Overall;
    public string RouteText { get; }
    public string FeeDisplay { get; }
    public string SalaryDisplay { get; }
    public bool InvolvesPlayerClub => Snapshot.InvolvesPlayerClub;
    public IBrush RowBackgroundBrush { get; }
}
