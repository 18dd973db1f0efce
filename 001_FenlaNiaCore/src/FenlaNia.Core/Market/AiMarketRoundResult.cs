/*
 * Groups one market round's results, tagged with its season and round numbers, into read-only
 * collections.
 */
namespace FenlaNia.Core.Market;

/// <summary>
/// Record equality compares these collections by reference, not by their contents.
/// </summary>
public sealed record AiMarketRoundResult(
    int SeasonNumber,
    int RoundNumber,
    IReadOnlyList<ExecutedTransferRecord> CompletedTransfers,
    IReadOnlyList<IncomingTransferOffer> IncomingOffersForPlayerClub,
    IReadOnlyDictionary<int, bool> UpdatedSaleListings,
    IReadOnlyList<FenlaNia.Core.News.NewsDraft> GeneratedNews);
