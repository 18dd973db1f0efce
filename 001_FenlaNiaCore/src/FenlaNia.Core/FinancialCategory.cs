namespace FenlaNia.Core;

/// <summary>Reason a finance ledger entry exists.</summary>
public enum FinancialCategory
{
    /// <summary>
    /// Values are implicit by position; inserting or reordering members changes later members'
    /// integers.
    /// </summary>
    TicketSales,
    Sponsorship,
    TvRights,
    Prize,
    Wages,
    TransferIn,
    TransferOut,
    Maintenance,
}
