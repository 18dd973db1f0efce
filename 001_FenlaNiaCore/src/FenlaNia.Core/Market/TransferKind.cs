namespace FenlaNia.Core.Market;

public enum TransferKind
{
    /// Permanent club-to-club transfer (player sold or won via bidding battle).
    Permanent,
    /// Free agent signs with a club — no fee, wages only.
    FreeAgent,
    /// Club-to-club loan (player stays under parent contract; borrowing club pays wages).
    Loan,
    /// Borrowing club recalls a loaned player before the loan's natural end.
    LoanReturn,
}
