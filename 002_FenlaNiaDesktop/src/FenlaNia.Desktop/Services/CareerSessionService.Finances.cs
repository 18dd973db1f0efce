/*
 * Builds read-only views of a career save's club finances and news feed, and marks news items as
 * read. Each public method opens its own database context for the given save, so callers need no
 * setup order. The finance view mixes stored transactions for the current season with forecasts
 * from FinancialEngine and TransferMarketService. The news methods list current-season headlines,
 * and write the read flag back only when something changes.
 */
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Core.Seasons;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
    public FinancesSnapshot LoadFinances(string saveId)
    {
        // The career context is loaded first because it supplies the total rounds, current league
        // round and season summary used below.
        var context = LoadCareer(saveId);
        using var db = _saveGameManager.OpenDbContext(saveId);

        var metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);
        var playerClub = db.Clubs.AsNoTracking().Include(c => c.Players).Single(c => c.Id == metadata.PlayerClubId);
        // Season may be null; every later query that depends on it falls back to an empty list
        // instead of throwing.
        var season = db.Seasons.AsNoTracking().SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);

        var activePlayers = playerClub.Players.Where(p => !p.IsRetired).ToList();
        // The payroll also counts players this club has loaned out, since their wage share can
        // stay with the origin club.
        var outgoingLoanees = db.Players.AsNoTracking()
            .Where(p => !p.IsRetired && p.LoanOriginClubId == playerClub.Id)
            .Select(p => new { p.MonthlySalary, p.IsRetired, p.LoanWageSharePercent })
            .ToList();
        var playerWageBillMonthly = TransferMarketService.CalculateClubMonthlyPayroll(
            activePlayers.Select(p => (p.MonthlySalary, p.IsRetired, p.LoanOriginClubId, p.LoanWageSharePercent)),
            outgoingLoanees.Select(p => (p.MonthlySalary, p.IsRetired, p.LoanWageSharePercent)));

        var closingPreview = FinancialEngine.CalculateMonthlyClosing(new MonthlyClosingInput(
            playerClub.Id,
            playerClub.Reputation,
            playerClub.MonthlySponsorAmount,
            playerClub.MonthlyTvRightsAmount,
            playerWageBillMonthly,
            IsPlayerControlled: true,
            metadata.Difficulty));

        // Newest round first, with ties broken by descending Id, so the history and the batch
        // grouping below both start from the latest entries.
        var transactions = season is null
            ? new List<FinancialTransactionEntity>()
            : db.FinancialTransactions
                .AsNoTracking()
                .Where(t => t.SeasonId == season.Id && t.ClubId == playerClub.Id)
                .OrderByDescending(t => t.RoundNumber).ThenByDescending(t => t.Id)
                .ToList();

        var transactionHistory = transactions.Select(t => new FinancialTransactionSnapshot(
            t.Id, t.RoundNumber, t.Category, FormatFinancialCategory(t.Category), t.Amount, t.Description)).ToList();

        // Only the four closing categories count toward the last closing's delta, so ticket sales
        // and other one-off entries are left out. If no closing has been recorded, both values
        // stay null.
        var latestBatch = transactions
            .Where(t => t.Category is FinancialCategory.Sponsorship or FinancialCategory.TvRights or FinancialCategory.Wages or FinancialCategory.Maintenance)
            .GroupBy(t => t.RoundNumber)
            .OrderByDescending(g => g.Key)
            .FirstOrDefault();

        var lastRoundBalanceDelta = latestBatch?.Sum(t => t.Amount);
        var lastRoundNumber = latestBatch?.Key;

        var ticketSalesEntries = transactions.Where(t => t.Category is
            FinancialCategory.TicketSales).ToList();

        long ticketingRoundEstimate;
        // When ticket sales exist, the estimate is the average entry doubled: entries of 300 and
        // 500 average 400, giving 800.
        if (ticketSalesEntries.Count > 0)
        {
            var averageRoundAmount = ticketSalesEntries.Average(t => t.Amount);
            ticketingRoundEstimate = (long)Math.Round(averageRoundAmount * 2d, MidpointRounding.AwayFromZero);
        }
        else
        {
            // With no ticket history, a synthetic match is priced with a capacity of at least 1000
            // and fixed league inputs, then multiplied by two matches per round.
            var capacity = Math.Max(1000, playerClub.StadiumCapacity);
            const int matchesPerRound = 2;
            const int occupancyPercentFallback = 70;
            ticketingRoundEstimate = FinancialEngine.CalculateTicketSales(new TicketSalesInput(
                capacity,
                playerClub.Reputation,
                HomePosition: 10,
                AwayReputation: occupancyPercentFallback,
                TotalClubs: 20,
                IsDerby: false,
                IsPlayerControlled: true,
                metadata.Difficulty)).GrossRevenue * matchesPerRound;
        }

        // Only the closing-schedule fields of this snapshot are used in the result.
        var roundCashFlowEstimate = BuildFinanceMarketSnapshot(playerClub, metadata, context.TotalRounds, context.CurrentLeagueRound);

        // The projection adds the preview's revenue to the ticketing estimate. Expenses are not
        // subtracted here; they are returned separately as TotalExpense.
        var projectedBalanceDelta = closingPreview.TotalRevenue + ticketingRoundEstimate;

        return new FinancesSnapshot(
            context,
            playerClub.Balance,
            metadata.CurrentRound,
            context.TotalRounds,
            roundCashFlowEstimate.NextClosingRound,
            roundCashFlowEstimate.RoundsUntilClosing,
            roundCashFlowEstimate.IsFinalProportionalClosing,
            lastRoundBalanceDelta,
            lastRoundNumber,
            closingPreview.WagesExpense,
            activePlayers.Count,
            closingPreview.SponsorshipRevenue,
            closingPreview.TvRightsRevenue,
            ticketingRoundEstimate,
            closingPreview.MaintenanceExpense,
            projectedBalanceDelta,
            closingPreview.TotalExpense,
            transactionHistory
        );
    }

    public NewsCenterSnapshot LoadNewsCenter(string saveId)
    {
        var context = LoadCareer(saveId);
        using var db = _saveGameManager.OpenDbContext(saveId);

        var metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);
        var season = db.Seasons.AsNoTracking().SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);
        // The round map exists only with a season; otherwise each badge falls back to the plain
        // "R{n}" label.
        var roundMap = season is null ? null : SeasonRoundDisplayMap.Build(db, season.Id);
        var items = season is null
            ? new List<NewsHeadlineSnapshot>()
            : db.NewsItems
                .AsNoTracking()
                .Where(n => n.SeasonId == season.Id)
                .OrderByDescending(n => n.RoundNumber)
                .ThenByDescending(n => n.Id)
                .AsEnumerable()
                .Select(n => new NewsHeadlineSnapshot(
                    n.Id,
                    n.RoundNumber,
                    n.Category,
                    FormatNewsCategory(n.Category),
                    n.Headline,
                    n.Body,
                    n.IsRead,
                    n.RelatedClubId == metadata.PlayerClubId,
                    roundMap?.FormatNewsRoundBadge(n.RoundNumber) ?? $"R{n.RoundNumber}"))
                .ToList();

        return new NewsCenterSnapshot(
            context,
            season?.YearLabel ?? context.Summary.CurrentSeasonYearLabel,
            context.CurrentLeagueRound,
            context.LeagueTotalRounds,
            items.Count(i => !i.IsRead),
            items,
            context.IsCurrentRoundCup,
            context.CurrentCupStageLabel);
    }

    public void MarkNewsAsRead(string saveId, int newsId)
    {
        using var db = _saveGameManager.OpenDbContext(saveId);
        var newsItem = db.NewsItems.SingleOrDefault(n => n.Id == newsId);
        // A missing id or an item that is already read returns early, so the save is neither
        // written nor touched.
        if (newsItem is null || newsItem.IsRead)
        {
            return;
        }

        newsItem.IsRead = true;
        SaveGameManager.SaveChangesAndTouch(db);
    }

    public int MarkAllNewsAsRead(string saveId)
    {
        using var db = _saveGameManager.OpenDbContext(saveId);
        // All unread items in the save are marked, not just the current season's, and the return
        // value is how many changed.
        var unread = db.NewsItems.Where(n => !n.IsRead).ToList();
        if (unread.Count == 0)
        {
            // With nothing unread, this returns 0 without saving or touching the save.
            return 0;
        }

        foreach (var item in unread)
        {
            item.IsRead = true;
        }

        SaveGameManager.SaveChangesAndTouch(db);
        return unread.Count;
    }
}
