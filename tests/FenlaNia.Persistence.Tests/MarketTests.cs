/*
 * Tests the player's side of the transfer market through CareerTransferService on a new career at
 * round 1. Each test opens its own copy of the save from CareerFixture.CopyCareer, so what it does
 * never reaches the shared career or the other tests. Target picks the other party: a reserve of
 * the least reputed non-rival club, so a deal is within reach. The usual pattern is to submit an
 * offer that fails, read the terms the service sends back (minimum fee, counter-offer, minimum
 * loan terms or renewal demand), and resubmit exactly those terms. The test then checks players,
 * balances, records and news through the same tracked context.
 */
using FenlaNia.Core;
using FenlaNia.Core.Market;
using FenlaNia.Persistence.Entities;
using FenlaNia.Persistence.Market;
using Microsoft.EntityFrameworkCore;

namespace FenlaNia.Persistence.Tests;

/// <summary>The player's market at round 1 of a new career, each test on its own copy: transfers, loans, incoming offers, renewals.</summary>
public sealed class MarketTests(CareerFixture fx) : IClassFixture<CareerFixture>
{
    /// <summary>
    /// A fixed UTC instant is passed to every submit call, so the results never depend on the
    /// clock.
    /// </summary>
    private static readonly DateTime Now = new(2026, 2, 3, 10, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Id and ClubId come from the shared summary and still hold in each copy, because CopyCareer
    /// copies the save file under the same save id.
    /// </summary>
    private string Id => fx.Career.SaveId;
    private int ClubId => fx.Career.PlayerClubId;

    [Fact]
    public void SubmitPlayerOffer_RejectsALowBidCountersACloseOneAndAcceptsTheCounter()
    {
        // The copy sits in a fresh folder under the fixture's Root, which is deleted when the
        // fixture is disposed. The using only closes the context.
        using var db = fx.CopyCareer().OpenDbContext(Id);
        var (seller, player) = Target(db);
        var buyer = db.Clubs.Single(c => c.Id == ClubId);
        // Both balances are taken before any offer, so the last check shows that the fee moved
        // exactly once over three submissions.
        long buyerBalance = buyer.Balance, sellerBalance = seller.Balance;

        // A zero fee is certain to be refused. The refusal still carries MinimumAcceptableFee,
        // which the next bid is built from.
        var low = CareerTransferService.SubmitPlayerOffer(db, new TransferOffer(ClubId, seller.Id, player.Id, 0, player.MonthlySalary), Now);
        // The bid multiplies before it divides, because 9 / 10 alone is zero in integer
        // arithmetic. For a minimum of 1,000,000 the bid is 900,000, which is close enough to draw
        // a counter.
        var close = CareerTransferService.SubmitPlayerOffer(db, new TransferOffer(ClubId, seller.Id, player.Id, low.Evaluation.MinimumAcceptableFee * 9 / 10, player.MonthlySalary), Now);
        var counter = close.Evaluation.CounterOffer!;
        // The counter's fee, salary and seasons are sent back unchanged as the second attempt.
        var deal = CareerTransferService.SubmitPlayerOffer(db, new TransferOffer(ClubId, seller.Id, player.Id, counter.RequestedFee, counter.RequestedMonthlySalary, counter.ContractSeasons), Now, attemptNumber: 2);

        // The low bid comes back with a null counter while the close bid gets one. Both share the
        // reason FeeTooLow.
        Assert.Equal((false, TransferRejectionReason.FeeTooLow, null), (low.Succeeded, low.Evaluation.Reason, low.Evaluation.CounterOffer));
        Assert.Equal((false, TransferRejectionReason.FeeTooLow), (close.Succeeded, close.Evaluation.Reason));
        Assert.True(deal.Succeeded, deal.Evaluation.Message);
        // player is the entity Target loaded into this context, so it shows the service's changes
        // without a reload. The contract is expected to end in season 1 + N - 1, so 3 seasons
        // signed in season 1 end in season 3.
        Assert.Equal((ClubId, counter.RequestedMonthlySalary, 1 + counter.ContractSeasons - 1), (player.ClubId, player.MonthlySalary, player.ContractEndSeason));
        Assert.Equal((buyerBalance - counter.RequestedFee, sellerBalance + counter.RequestedFee), (buyer.Balance, seller.Balance));
        // Exactly one permanent record at the counter fee means the two refused bids wrote none.
        Assert.Single(db.TransferRecords, t => t.PlayerId == player.Id && t.Kind == TransferKind.Permanent && t.Fee == counter.RequestedFee);
    }

    [Fact]
    public void Market_IsRefusedWithTheClubWindowClosedAndOutsideTheSeason()
    {
        using var db = fx.CopyCareer().OpenDbContext(Id);
        var (seller, player) = Target(db);
        // The bid is generous (ten times the value, twice the salary), so only the window or the
        // phase can explain a refusal.
        var offer = new TransferOffer(ClubId, seller.Id, player.Id, 10 * player.MarketValue, 2 * player.MonthlySalary);
        var metadata = db.CareerMetadata.Single();
        // This jumps to the nineteenth distinct league round number. With rounds 1 to 38 that is
        // round 19, which the test expects to fall outside the club's window.
        metadata.CurrentRound = db.Fixtures.Where(f => f.Competition.Type == CompetitionType.League)
            .Select(f => f.RoundNumber).Distinct().OrderBy(r => r).Skip(18).First();
        // The new round is saved before the service runs.
        db.SaveChanges();

        Assert.Equal(TransferRejectionReason.ClubWindowClosed, CareerTransferService.SubmitPlayerOffer(db, offer, Now).Evaluation.Reason);
        Assert.Equal(TransferRejectionReason.ClubWindowClosed,
            CareerTransferService.SubmitLoanOffer(db, new LoanOffer(ClubId, seller.Id, player.Id, player.MarketValue, 100, 1), 1, Now).Evaluation.Reason);
        (metadata.CurrentRound, metadata.Phase) = (1, CareerPhase.SeasonTransition);
        db.SaveChanges();
        Assert.Equal(TransferRejectionReason.ClubWindowClosed, CareerTransferService.SubmitPlayerOffer(db, offer, Now).Evaluation.Reason);
        // The player is still with the seller, so none of the refused attempts moved him.
        Assert.Equal(seller.Id, player.ClubId);
    }

    [Fact]
    public void SubmitLoanOffer_LoansThePlayerAtTheOriginsMinimumTerms()
    {
        using var db = fx.CopyCareer().OpenDbContext(Id);
        var (origin, player) = Target(db);
        long originBalance = origin.Balance;

        // A zero fee with a 30% wage share is refused. The reply carries the origin's minimum loan
        // fee and minimum wage share.
        var ask = CareerTransferService.SubmitLoanOffer(db, new LoanOffer(ClubId, origin.Id, player.Id, 0, 30, 0), 1, Now);
        var terms = (ask.Evaluation.MinimumLoanFee, ask.Evaluation.MinimumWageSharePercent);
        // The minimum terms are resubmitted unchanged, and the test expects them to be enough.
        var loan = CareerTransferService.SubmitLoanOffer(db, new LoanOffer(ClubId, origin.Id, player.Id, terms.MinimumLoanFee, terms.MinimumWageSharePercent, 0), 2, Now);

        Assert.False(ask.Succeeded);
        Assert.True(loan.Succeeded, loan.Evaluation.Message);
        // The player joins the club, keeps his origin in LoanOriginClubId, has his loan end in
        // season 1, and carries the agreed wage share.
        Assert.Equal((ClubId, origin.Id, 1, terms.MinimumWageSharePercent), (player.ClubId, player.LoanOriginClubId, player.LoanEndSeason, player.LoanWageSharePercent));
        // The origin gains exactly the minimum loan fee.
        Assert.Equal(originBalance + terms.MinimumLoanFee, origin.Balance);
        Assert.Single(db.TransferRecords, t => t.PlayerId == player.Id && t.Kind == TransferKind.Loan);
    }

    [Fact]
    public void IncomingOffers_ForListedPlayersAreAcceptedOrCountered()
    {
        using var db = fx.CopyCareer().OpenDbContext(Id);
        var club = db.Clubs.Include(c => c.Players).Single(c => c.Id == ClubId);
        // The four best outfield players are listed so that AI clubs have targets. Goalkeepers are
        // left out.
        foreach (var p in club.Players.Where(p => p.PrimaryPosition != Position.GOL).OrderByDescending(p => p.Overall).Take(4))
        {
            p.IsListedForSale = true;
        }

        // The listing is saved before incoming offers are gathered.
        db.SaveChanges();
        long balance = club.Balance;

        var offers = CareerTransferService.GetIncomingOffersForPlayerClub(db);
        // At least two offers are needed: the first is accepted and the second countered.
        Assert.True(offers.Count >= 2, $"{offers.Count} offers");
        var sold = CareerTransferService.AcceptIncomingOffer(db, offers[0], Now);
        // The counter asks 10,000 over the bid, for example 2,000,000 becoming 2,010,000, and the
        // test expects the buyer to take it.
        long counterFee = offers[1].OfferedFee + 10_000;
        var countered = CareerTransferService.CounterIncomingOffer(db, offers[1], counterFee, 1, Now);

        Assert.True(sold.Succeeded, sold.Evaluation.Message);
        Assert.True(countered.Succeeded, countered.Evaluation.Message);
        var players = db.Players.ToDictionary(p => p.Id);
        Assert.Equal((offers[0].BuyerClubId, offers[1].BuyerClubId), (players[offers[0].PlayerId].ClubId, players[offers[1].PlayerId].ClubId));
        // The balance rises by the accepted bid plus the countered fee.
        Assert.Equal(balance + offers[0].OfferedFee + counterFee, club.Balance);
    }

    [Fact]
    public void SubmitContractRenewal_CountersALowSalaryAndAcceptsTheDemand()
    {
        using var db = fx.CopyCareer().OpenDbContext(Id);
        // This takes the squad player under 32 whose contract ends first, with Id breaking ties,
        // so each run picks the same player.
        var player = db.Players.Where(p => p.ClubId == ClubId && p.Age < 32).OrderBy(p => p.ContractEndSeason).ThenBy(p => p.Id).First();
        // The demand is computed directly from a snapshot at Normal difficulty. The test then
        // expects the service's counter to ask exactly this salary.
        long demand = TransferMarketService.CalculateRenewalDemands(CareerTransferService.ToPlayerSnapshot(player), DifficultyLevel.Normal).MinimumMonthlySalary;

        // The offer is 90% of the demand, for example 45,000 against 50,000.
        var low = CareerTransferService.SubmitContractRenewal(db, new ContractRenewalOffer(ClubId, player.Id, demand * 9 / 10, 3), 1, Now);
        var counter = low.Evaluation.CounterOffer!;
        var renewed = CareerTransferService.SubmitContractRenewal(db, new ContractRenewalOffer(ClubId, player.Id, counter.RequestedMonthlySalary, counter.RequestedSeasons), 2, Now);

        Assert.Equal((false, TransferRejectionReason.SalaryTooLow, demand), (low.Succeeded, low.Evaluation.Reason, counter.RequestedMonthlySalary));
        Assert.True(renewed.Succeeded, renewed.Evaluation.Message);
        // After renewing on the counter's terms, the salary equals the demand and the contract
        // runs to season 3.
        Assert.Equal((demand, 3), (player.MonthlySalary, player.ContractEndSeason));
        Assert.Contains(db.NewsItems, n => n.RelatedPlayerId == player.Id && n.Category == NewsCategory.Transfer);
    }

    /// <summary>A reserve (not a starter, not a goalkeeper) of the least reputed club that is no rival of the player's club.</summary>
    private (ClubEntity Club, PlayerEntity Player) Target(CareerDbContext db)
    {
        // Each rivalry row holds a pair of clubs. A + B - ClubId gives the other side: for the
        // pair 5 and 9 with club 5, the rival is 9.
        var rivals = db.ClubRivalries.Where(r => r.ClubAId == ClubId || r.ClubBId == ClubId).Select(r => r.ClubAId + r.ClubBId - ClubId).ToList();
        // Players are loaded because the snapshot and the player choice both read them.
        // Reputation, then Id, makes the pick stable.
        var club = db.Clubs.Include(c => c.Players).Where(c => c.Id != ClubId && !rivals.Contains(c.Id)).OrderBy(c => c.Reputation).ThenBy(c => c.Id).First();
        // Starters are judged by the AI's own rule, so the target is someone the seller treats as
        // a reserve.
        var starters = AiClubService.IdentifyStarterIds(CareerTransferService.ToClubSnapshot(club));
        // The best of those reserves is taken, with Id breaking ties.
        return (club, club.Players.Where(p => p.PrimaryPosition != Position.GOL && !starters.Contains(p.Id)).OrderByDescending(p => p.Overall).ThenBy(p => p.Id).First());
    }
}
