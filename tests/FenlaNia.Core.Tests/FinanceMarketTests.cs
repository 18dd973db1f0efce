/*
 * Tests for the finance engine and the transfer market. They run fixed inputs through
 * FinancialEngine, TransferMarketService and AiClubService and pin the results to exact numbers.
 * The sellers and buyers come from TestData.MClub snapshots, and the seeded AI rounds must give
 * the same result on every run. Many expectations come from one hard-coded case each, so a change
 * to a formula usually breaks several exact asserts at once.
 */
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;

namespace FenlaNia.Core.Tests;

public class FinanceMarketTests
{
    /// <summary>
    /// An empty rivalry set, so the AI market calls in these tests never skip a pair of clubs for
    /// being rivals.
    /// </summary>
    private static readonly HashSet<(int ClubAId, int ClubBId)> NoRivals = [];

    [Fact]
    public void Monthly_closing_books_revenue_wages_and_maintenance_for_the_period()
    {
        // Full period: revenue is 2,000,000 + 3,000,000 = 5,000,000. Expense is wages 4,000,000
        // plus maintenance 600,000 = 4,600,000, which leaves a net result of 400,000.
        var input = new MonthlyClosingInput(7, 55, 2_000_000, 3_000_000, 4_000_000, true, DifficultyLevel.Normal);
        var full = FinancialEngine.CalculateMonthlyClosing(input);
        Assert.True(full is { ClubId: 7, SponsorshipRevenue: 2_000_000, TvRightsRevenue: 3_000_000, WagesExpense: 4_000_000, MaintenanceExpense: 600_000 });
        Assert.Equal(400_000, full.NetResult);

        // A factor of 0.5 halves every line: revenue 5,000,000 becomes 2,500,000 and expense
        // 4,600,000 becomes 2,300,000.
        var half = FinancialEngine.CalculateMonthlyClosing(input with { PeriodFactor = 0.5 });
        Assert.Equal((2_500_000, 2_300_000), (half.TotalRevenue, half.TotalExpense));
        Assert.True(FinancialEngine.CalculateMonthlyClosing(input with { Difficulty = DifficultyLevel.Easy }).TotalRevenue > full.TotalRevenue);

        // Over a 38-round season, round 8 closes a full month and round 9 closes none. The last
        // round, 38, closes a half month with factor 0.5.
        Assert.True(FinancialEngine.TryGetMonthlyClosingFactor(8, 38, out var f8) && f8 == 1.0);
        Assert.False(FinancialEngine.TryGetMonthlyClosingFactor(9, 38, out _));
        Assert.True(FinancialEngine.TryGetMonthlyClosingFactor(38, 38, out var f38) && f38 == 0.5);
    }

    [Fact]
    public void Ticket_sales_follow_reputation_table_position_and_derby()
    {
        var input = new TicketSalesInput(40_000, 90, 1, 90, 20, false, false, DifficultyLevel.Normal);
        var sales = FinancialEngine.CalculateTicketSales(input);
        // Occupancy is attendance over the first argument: 35,200 / 40,000 = 0.88. The asserts pin
        // the gross revenue exactly, so any change to the price or rounding rules shows up here.
        Assert.Equal((35_200, 46L, 1_619_000L), (sales.Attendance, sales.AverageTicketPrice, sales.GrossRevenue));
        Assert.Equal(0.88, sales.OccupancyRate, 6);

        var derby = FinancialEngine.CalculateTicketSales(input with { IsDerby = true });
        // The derby raises attendance to 39,200, which is 98% of 40,000.
        Assert.Equal((39_200, 2_254_000L), (derby.Attendance, derby.GrossRevenue));
        // Lower home and away reputation and a bottom place cut attendance to 16,000 and the
        // average price to 22.
        var smallClub = FinancialEngine.CalculateTicketSales(input with { HomeReputation = 50, HomePosition = 20, AwayReputation = 50 });
        Assert.Equal((16_000, 22L), (smallClub.Attendance, smallClub.AverageTicketPrice));
    }

    [Fact]
    public void League_and_cup_prizes_follow_position_division_and_difficulty()
    {
        // Top of 20 pays 45,000,000 and bottom pays 6,000,000. The 10-club cases give the same two
        // amounts, so the prize follows relative position rather than the raw place.
        Assert.Equal(45_000_000, FinancialEngine.CalculateLeaguePrize(1, 20, false, DifficultyLevel.Normal));
        Assert.Equal(6_000_000, FinancialEngine.CalculateLeaguePrize(20, 20, false, DifficultyLevel.Normal));
        // A second-division winner gets 18,000,000.
        Assert.Equal(18_000_000, FinancialEngine.CalculateLeaguePrize(1, 20, false, DifficultyLevel.Normal, divisionLevel: 2));
        Assert.Equal(45_000_000, FinancialEngine.CalculateLeaguePrize(1, 10, false, DifficultyLevel.Normal));
        Assert.Equal(6_000_000, FinancialEngine.CalculateLeaguePrize(10, 10, false, DifficultyLevel.Normal));
        Assert.Equal(56_250_000, FinancialEngine.CalculateLeaguePrize(1, 20, true, DifficultyLevel.Easy));

        // The three cup cases pin 25,000,000, 10,000,000 and 31,250,000 for the flag and
        // difficulty combinations shown.
        Assert.Equal(25_000_000, FinancialEngine.CalculateCupPrize(true, false, DifficultyLevel.Hard));
        Assert.Equal(10_000_000, FinancialEngine.CalculateCupPrize(false, true, DifficultyLevel.Normal));
        Assert.Equal(31_250_000, FinancialEngine.CalculateCupPrize(true, true, DifficultyLevel.Easy));
    }

    [Fact]
    public void Difficulty_moves_initial_cash_and_wages_as_the_wizard_promises()
    {
        // From 80,000,000 with the flag set, Easy gives 100,000,000 (x1.25) and Hard gives
        // 68,000,000 (x0.85). With the flag cleared, Hard leaves the 80,000,000 unchanged.
        Assert.Equal(100_000_000, FinancialEngine.CalculateInitialCash(80_000_000, true, DifficultyLevel.Easy));
        Assert.Equal(68_000_000, FinancialEngine.CalculateInitialCash(80_000_000, true, DifficultyLevel.Hard));
        Assert.Equal(80_000_000, FinancialEngine.CalculateInitialCash(80_000_000, false, DifficultyLevel.Hard));

        // Easy leaves the wage at the Normal value and only Hard raises it.
        long wage = FinancialEngine.CalculateMonthlySalary(75, 27, true, DifficultyLevel.Normal);
        Assert.Equal(wage, FinancialEngine.CalculateMonthlySalary(75, 27, true, DifficultyLevel.Easy));
        Assert.True(FinancialEngine.CalculateMonthlySalary(75, 27, true, DifficultyLevel.Hard) > wage);
    }

    [Fact]
    public void Transfer_window_and_fair_value()
    {
        // Round 18 still has both windows open. From round 19 only free agents can be signed, and
        // by round 31 both windows are shut.
        Assert.True(TransferMarketService.GetWindowStatus(18) is { IsClubTransferOpen: true, IsFreeAgentOpen: true });
        Assert.True(TransferMarketService.GetWindowStatus(19) is { IsClubTransferOpen: false, IsFreeAgentOpen: true });
        Assert.True(TransferMarketService.GetWindowStatus(31) is { IsClubTransferOpen: false, IsFreeAgentOpen: false });
        // Round 5 is the fourth entry of the list, so it maps to league round 4.
        Assert.Equal(4, TransferMarketService.ResolveLeagueRound(5, [1, 2, 3, 5, 6]));

        Assert.Equal(14_330_000, TransferMarketService.CalculateFairMarketValue(75, 25, 75, 1, 3));
        // The same player drops from 14,330,000 to 10,750,000 when the contract is in its last
        // season (season 3 of 3).
        Assert.Equal(10_750_000, TransferMarketService.CalculateFairMarketValue(75, 25, 75, 3, 3)); // last contract season
        Assert.True(TransferMarketService.CalculateFairMarketValue(75, 20, 85, 1, 3) > TransferMarketService.CalculateFairMarketValue(75, 25, 75, 1, 3));
        Assert.True(TransferMarketService.CalculateFairMarketValue(75, 33, 75, 1, 3) < TransferMarketService.CalculateFairMarketValue(75, 25, 75, 1, 3));
    }

    [Fact]
    public void Transfer_offer_is_accepted_countered_refused_or_blocked_by_the_window()
    {
        // The buyer has 100,000,000 in cash, which the 200,000,000 bid below exceeds.
        var buyer = TestData.MClub(1, 75, 100_000_000, 70, isPlayer: true);
        var seller = TestData.MClub(2, 70, 50_000_000, 70);
        var player = seller.Players.First(p => p.PrimaryPosition == Position.CA);
        // Builds an offer for the seller's striker. By default it is made in round 5 with a
        // 300,000 salary, so each assert varies only one term.
        OfferEvaluationResult Offer(long fee, int round = 5, long salary = 300_000) => TransferMarketService.EvaluateOffer(
            new TransferOffer(1, 2, player.Id, fee, salary), buyer, seller, player, 1, round, false, DifficultyLevel.Normal, isPlayerStarter: false);

        var accepted = Offer(6_000_000);
        // The minimum acceptable fee is 95% of the 6,000,000 fair value, which is 5,700,000.
        Assert.True(accepted is { Accepted: true, FairValue: 6_000_000, MinimumAcceptableFee: 5_700_000 }, accepted.Message);

        var low = Offer(4_000_000);
        Assert.Equal(TransferRejectionReason.FeeTooLow, low.Reason);
        // A low bid of 4,000,000 still gets a counter, at 5,990,000, with two rounds left to
        // answer. A bid of 1,000,000 is too far off and gets none.
        Assert.True(low.CounterOffer is { RequestedFee: 5_990_000, RemainingRounds: 2, ExceedsBuyerBalance: false });
        Assert.Null(Offer(1_000_000).CounterOffer);
        Assert.Equal(TransferRejectionReason.SalaryTooLow, Offer(6_000_000, salary: 100_000).Reason);
        Assert.Equal(TransferRejectionReason.ClubWindowClosed, Offer(6_000_000, round: 19).Reason);
        Assert.Equal(TransferRejectionReason.InsufficientFunds, Offer(200_000_000).Reason);

        var freeAgent = TestData.MPlayer(900, null, Position.VOL, 68);
        // Round 25 is past the club window that closes at round 19, but the free-agent window is
        // still open, so a free agent with no selling club can still sign.
        var signing = TransferMarketService.EvaluateOffer(new TransferOffer(1, null, 900, 0, 250_000), buyer, null, freeAgent, 1, 25, false, DifficultyLevel.Normal, false);
        Assert.True(signing.Accepted, signing.Message);
    }

    [Fact]
    public void Loan_is_accepted_at_the_minimum_terms_and_refused_for_rivals_and_starters()
    {
        var borrower = TestData.MClub(1, 75, 100_000_000, 70, isPlayer: true);
        var origin = TestData.MClub(2, 70, 50_000_000, 70);
        var player = origin.Players.First(p => p.PrimaryPosition == Position.PON);
        // The minimum terms come from the fair value at season 1. The loan offers then reuse the
        // same wage share, so only the fee and the flags change between cases.
        var terms = TransferMarketService.CalculateMinimumLoanTerms(player, origin, TransferMarketService.CalculateFairMarketValue(player, 1), true, DifficultyLevel.Normal);
        LoanEvaluationResult Loan(long fee, bool rival = false, bool starter = false, int round = 5) => TransferMarketService.EvaluateLoanOffer(
            new LoanOffer(1, 2, player.Id, fee, terms.WageSharePercent, 1), borrower, origin, player, 1, round, rival, DifficultyLevel.Normal, starter);

        Assert.True(Loan(terms.Fee).Accepted);
        // The minimum terms are a 720,000 fee and a 70% wage share. A third of that fee is
        // refused.
        Assert.Equal((720_000L, 70), terms);
        Assert.Equal(TransferRejectionReason.FeeTooLow, Loan(terms.Fee / 3).Reason);
        Assert.Equal(TransferRejectionReason.RivalRefusedLoan, Loan(terms.Fee, rival: true).Reason);
        Assert.Equal(TransferRejectionReason.PlayerNotAvailableForLoan, Loan(terms.Fee, starter: true).Reason);
        // A rival club, a starter, or round 20 (club window closed) each block the loan even at
        // the minimum fee.
        Assert.Equal(TransferRejectionReason.ClubWindowClosed, Loan(terms.Fee, round: 20).Reason);
    }

    [Fact]
    public void Incoming_counter_is_accepted_answered_with_a_final_offer_or_withdrawn()
    {
        var buyer = TestData.MClub(2, 70, 100_000_000, 70);
        var seller = TestData.MClub(1, 75, 10_000_000, 70, isPlayer: true);
        var player = seller.Players.First(p => p.PrimaryPosition == Position.CA);
        // The incoming offer is from club 2 for the player club's striker and is built with
        // amounts of 5,500,000 and 6,000,000.
        var offer = new IncomingTransferOffer(2, "C2", 1, player.Id, player.Name, player.PrimaryPosition, 70, 5_500_000, 300_000, 3, 6_000_000, 5);
        IncomingCounterEvaluationResult Counter(long fee) =>
            TransferMarketService.EvaluateIncomingCounterOffer(offer, fee, buyer, seller, player, 1, 5, DifficultyLevel.Normal);

        // A counter of 6,200,000 is accepted as asked. A counter of 7,000,000 gets a 6,300,000
        // reply without withdrawing, 10,000,000 makes the buyer walk away, and 0 is rejected as
        // invalid.
        Assert.True(Counter(6_200_000) is { Accepted: true, AcceptedOrCounterFee: 6_200_000 });
        Assert.True(Counter(7_000_000) is { Accepted: false, Withdrawn: false, AcceptedOrCounterFee: 6_300_000, Reason: TransferRejectionReason.FeeTooLow });
        Assert.True(Counter(10_000_000) is { Withdrawn: true, Reason: TransferRejectionReason.NegotiationBrokenDown });
        Assert.Equal(TransferRejectionReason.InvalidFee, Counter(0).Reason);
    }

    [Fact]
    public void Renewal_demands_depend_on_age_and_the_offer_must_extend_and_pay_enough()
    {
        var player = TestData.MPlayer(105, 1, Position.MEI, 70, age: 25) with { ContractEndSeason = 2 };
        // A 25-year-old asks 240,000 a month and accepts at most 5 seasons. At 33 the maximum
        // drops to 3 seasons, and at 35 it drops to 2.
        Assert.Equal((240_000L, 1, 5), TransferMarketService.CalculateRenewalDemands(player, DifficultyLevel.Normal));
        Assert.Equal(3, TransferMarketService.CalculateRenewalDemands(player with { Age = 33 }, DifficultyLevel.Normal).MaximumContractSeasons);
        Assert.Equal(2, TransferMarketService.CalculateRenewalDemands(player with { Age = 35 }, DifficultyLevel.Normal).MaximumContractSeasons);
        ContractRenewalEvaluationResult Renew(long salary, int seasons) =>
            TransferMarketService.EvaluateContractRenewal(new ContractRenewalOffer(1, 105, salary, seasons), player, 1, DifficultyLevel.Normal);

        // The counter for a near miss (200,000) asks for exactly the 240,000 demand. A bid of
        // 100,000 gets no counter at all.
        Assert.True(Renew(250_000, 3).Accepted);
        var low = Renew(200_000, 3);
        Assert.True(low is { Reason: TransferRejectionReason.SalaryTooLow, CounterOffer.RequestedMonthlySalary: 240_000 });
        Assert.Null(Renew(100_000, 3).CounterOffer);
        // One season is rejected as not extending the contract, which already ends in season 2.
        // Six seasons is above the 5-season maximum.
        Assert.Equal(TransferRejectionReason.ContractNotExtended, Renew(250_000, 1).Reason);
        Assert.Equal(TransferRejectionReason.InvalidContractLength, Renew(250_000, 6).Reason);
    }

    [Fact]
    public void Ai_market_round_signs_a_free_keeper_for_a_club_that_lacks_one()
    {
        // Club 3 is built with the extra position arguments that leave it short of a keeper. Clubs
        // 1 and 4 use the default build.
        MarketClubSnapshot[] clubs =
        [
            TestData.MClub(1, 75, 50_000_000, 70, isPlayer: true),
            TestData.MClub(3, 70, 50_000_000, 70, false, Position.GOL, Position.GOL),
            TestData.MClub(4, 70, 50_000_000, 70),
        ];
        MarketPlayerSnapshot[] agents = [TestData.MPlayer(9001, null, Position.GOL, 68, age: 28), TestData.MPlayer(9002, null, Position.CA, 50)];

        // Seed 77 drives the round. The second call with the same arguments must return the same
        // transfers.
        var round = AiClubService.SimulateAiMarketRound(clubs, agents, NoRivals, 1, 5, DifficultyLevel.Normal, 77);

        var signing = Assert.Single(round.CompletedTransfers, t => t.PlayerId == 9001);
        // The keeper joins club 3 for no fee on a contract ending in season 3. The weak striker
        // (overall 50) is not signed.
        Assert.True(signing is { ToClubId: 3, FromClubId: null, Fee: 0, ContractEndSeason: 3 });
        Assert.DoesNotContain(round.CompletedTransfers, t => t.PlayerId == 9002);
        Assert.Contains(round.GeneratedNews, n => n.RelatedPlayerId == 9001 && n.Category == NewsCategory.Transfer);
        Assert.Equal(round.CompletedTransfers, AiClubService.SimulateAiMarketRound(clubs, agents, NoRivals, 1, 5, DifficultyLevel.Normal, 77).CompletedTransfers);
        // In round 31 both windows are shut, so the round completes nothing.
        Assert.Empty(AiClubService.SimulateAiMarketRound(clubs, agents, NoRivals, 1, 31, DifficultyLevel.Normal, 77).CompletedTransfers);
    }

    [Fact]
    public void Ai_clubs_bid_for_a_listed_player_of_the_player_club_when_they_need_the_position()
    {
        var playerClub = TestData.MClub(1, 75, 10_000_000, 70, isPlayer: true);
        var listed = playerClub.Players.First(p => p.PrimaryPosition == Position.CA);
        // Marks only the striker as listed for sale and rebuilds the player list, because the
        // snapshot is an immutable record.
        playerClub = playerClub with { Players = playerClub.Players.Select(p => p.Id == listed.Id ? p with { IsListedForSale = true } : p).ToList() };
        // The buyer is built with a Position.CA argument and a 20,000,000 monthly sponsorship,
        // which gives it both the need and the money to bid.
        var buyer = TestData.MClub(2, 70, 100_000_000, 70, false, Position.CA) with { MonthlySponsorAmount = 20_000_000 };
        MarketClubSnapshot[] clubs = [playerClub, buyer, TestData.MClub(3, 70, 100_000_000, 70)];

        var offer = Assert.Single(AiClubService.GenerateIncomingOffersForPlayerClub(clubs, NoRivals, 1, 5, DifficultyLevel.Normal, 9));
        Assert.True(offer is { BuyerClubId: 2, SellerClubId: 1, FairValue: 6_000_000, RoundNumber: 5 });
        Assert.Equal(listed.Id, offer.PlayerId);
        Assert.InRange(offer.OfferedFee, 5_280_000, 6_120_000); // 88%..102% of the fair value
        // No offers arrive in round 19 (club window closed) or when clubs 1 and 2 are marked as
        // rivals.
        Assert.Empty(AiClubService.GenerateIncomingOffersForPlayerClub(clubs, NoRivals, 1, 19, DifficultyLevel.Normal, 9));
        Assert.Empty(AiClubService.GenerateIncomingOffersForPlayerClub(clubs, new HashSet<(int, int)> { (1, 2) }, 1, 5, DifficultyLevel.Normal, 9));
    }
}
