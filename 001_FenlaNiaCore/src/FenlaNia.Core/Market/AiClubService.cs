/*
 * Runs one transfer-market round for the computer-run clubs and builds transfer offers for the
 * player-controlled club. SimulateAiMarketRound copies every club into a MutableClubState and
 * first resets each computer club's sale listings. It then walks buyers in a seeded, shuffled
 * order with clubs holding a critical need first. Each buyer tries a free agent before buying from
 * another computer club. After every signing the buyer's snapshot is rebuilt, so later need,
 * budget and salary checks see the new squad and balance. The updated clubs are then passed to
 * GenerateIncomingOffersForPlayerClub, and all random draws come from a Xoshiro256StarStar seeded
 * from the career seed, season and round.
 */
using FenlaNia.Core.Finance;
using FenlaNia.Core.Lineups;
using FenlaNia.Core.News;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.Market;

public static class AiClubService
{
    /// <summary>
    /// The needs loop stops for a buyer once this many signings are made, so each club signs at
    /// most one player per round.
    /// </summary>
    private const int MaxSigningsPerClubPerRound = 1;
    /// <summary>
    /// Checked before a buyer's turn only. Once this many transfers exist, only clubs with a
    /// critical need still buy, so the round total can go above this value.
    /// </summary>
    private const int MaxLeagueTransfersPerRound = 8;
    /// <summary>
    /// Minimum cash kept back on non-critical signings, even when projected monthly costs are low
    /// or fully covered by revenue.
    /// </summary>
    private const long SafetyCashReserveFloor = 2_000_000;

    /// <summary>
    /// Rates every non-retired player as fully fit: energy 100, morale 50, no suspension or injury.
    /// The result therefore depends only on overall ratings and positions, not on current
    /// condition. The bench is capped at 7.
    /// </summary>
    public static AutoLineupResult SelectReferenceLineup(MarketClubSnapshot club)
    {
        ArgumentNullException.ThrowIfNull(club);

        var candidates = club.Players
            .Where(p => !p.IsRetired)
            .Select(p => new LineupCandidate(
                PlayerId: p.Id,
                Name: p.Name,
                PrimaryPosition: p.PrimaryPosition,
                SecondaryPosition: p.SecondaryPosition,
                Overall: p.Overall,
                Energy: 100.0,
                Morale: 50.0,
                SuspendedRounds: 0,
                InjuryRounds: 0))
            .ToList();

        return AutoLineupSelector.SelectBestLineup(candidates, club.Formation, maxBench: 7);
    }

    /// <summary>
    /// Starter ids from the reference lineup. Sellers use them to shield first-team players from
    /// being poached.
    /// </summary>
    public static HashSet<int> IdentifyStarterIds(MarketClubSnapshot club)
    {
        var autoLineup = SelectReferenceLineup(club);
        return autoLineup.Starters.Select(s => s.Player.PlayerId).ToHashSet();
    }

    /// <summary>
    /// Flags a position when it is numerically below quota, when a slot is filled out of position,
    /// or when its weakest starter is more than 5 below the starter average. Priority starts from
    /// one base (100, 80 or 60, whichever applies first) and adds 15 per missing player. Example:
    /// quota 4, count 2, short squad, and one out-of-position starter gives 60 + 2*15 + 25 = 115.
    /// </summary>
    public static IReadOnlyList<ClubSquadNeed> AnalyzeSquadNeeds(MarketClubSnapshot club)
    {
        ArgumentNullException.ThrowIfNull(club);

        var activePlayers = club.Players.Where(p => !p.IsRetired).ToList();
        var autoLineup = SelectReferenceLineup(club);
        // With no starters the club's TargetSquadLevel stands in for the average. No position then
        // has a weakest starter, so quality deficits are all zero.
        var avgStarterOvr = autoLineup.Starters.Count > 0
            ? autoLineup.Starters.Average(s => s.Player.Overall)
            : club.TargetSquadLevel;

        var needs = new List<ClubSquadNeed>();
        // A squad under 18 active players is short, which turns any numeric deficit into a
        // high-priority need.
        var shortSquad = activePlayers.Count < 18;

        foreach (var (position, quota) in SquadComposition.Quota)
        {
            var count = activePlayers.Count(p => p.PrimaryPosition == position);
            var numericDeficit = Math.Max(0, quota - count);

            var starters = autoLineup.Starters.Where(s => s.SlotPosition == position).ToList();
            // Null when no starter occupies a slot of this position, which also leaves the quality
            // deficit at zero.
            var weakest = starters.Count > 0 ? starters.Min(s => s.Player.Overall) : (double?)null;
            // A starter whose primary position differs from the slot marks a gap, worth 25
            // priority points.
            var hasGap = starters.Any(s => s.Player.PrimaryPosition != position);
            // Example: average 70, weakest 62 gives a deficit of 8, which adds (8 - 5) * 4 + 10 =
            // 22 priority.
            var qualityDeficit = weakest.HasValue ? avgStarterOvr - weakest.Value : 0.0;

            var weakStarter = hasGap || qualityDeficit > 5.0;
            // Only a goalkeeper shortage (fewer than two) gets the top base of 100.
            var critical = position == Position.GOL && count < 2;
            // IsCritical is filled from this wider test, so an empty position or a short squad
            // with a deficit also counts as critical downstream. Critical needs get the larger
            // budget, the looser target rule, and access to starters and rival sellers.
            var needsNeed = critical || (shortSquad && numericDeficit > 0) || count == 0;

            if (numericDeficit > 0 || weakStarter || needsNeed)
            {
                var priority = 0.0;
                if (critical) priority += 100;
                else if (count == 0) priority += 80;
                else if (shortSquad && numericDeficit > 0) priority += 60;

                priority += numericDeficit * 15;
                if (hasGap) priority += 25;
                if (qualityDeficit > 5.0) priority += (qualityDeficit - 5.0) * 4 + 10;

                needs.Add(new ClubSquadNeed(
                    Position: position,
                    CurrentCount: count,
                    IdealCount: quota,
                    NumericDeficit: numericDeficit,
                    WeakestStarterOverall: weakest,
                    TeamAverageStarterOverall: avgStarterOvr,
                    IsCritical: needsNeed,
                    PriorityScore: priority));
            }
        }

        // Critical needs come first, then higher priority. Position breaks ties so the order is
        // repeatable.
        return needs
            .OrderByDescending(n => n.IsCritical)
            .ThenByDescending(n => n.PriorityScore)
            .ThenBy(n => n.Position)
            .ToList();
    }

    /// <summary>
    /// Critical needs may spend 60% of the balance. Other needs are also limited to the balance
    /// minus a reserve, where the reserve is the larger of 2,000,000 and twice the net monthly
    /// shortfall. Example: balance 3,000,000 and no shortfall gives a cap of 1,800,000 and
    /// 1,000,000 spendable, so 1,000,000 is returned. Results are rounded down to 10,000.
    /// </summary>
    public static long ComputeMaxSingleSigningBudget(MarketClubSnapshot club, bool isCriticalNeed)
    {
        ArgumentNullException.ThrowIfNull(club);

        // A zero or negative balance allows no spending at all, whatever the need.
        if (club.Balance <= 0)
            return 0;

        var softCapShare = (long)Math.Floor(club.Balance * 0.6);

        if (isCriticalNeed)
        {
            return Math.Max(0, RoundDownToTenThousand(softCapShare));
        }

        var currentSalaries = club.Players.Where(p => !p.IsRetired).Sum(p => p.MonthlySalary);
        var maintenance = FinancialEngine.CalculateMonthlyMaintenance(club.Reputation);
        var monthlyRevenueEstimate = club.MonthlySponsorAmount + club.MonthlyTvRightsAmount;
        // Net monthly shortfall. It is clamped to zero when sponsor and TV money cover wages and
        // maintenance.
        var projectedMonthlyExpenses = Math.Max(0, currentSalaries + maintenance - monthlyRevenueEstimate);
        var safetyFromExpenses = Math.Max(SafetyCashReserveFloor, projectedMonthlyExpenses * 2);
        var spendableByReserve = Math.Max(0, club.Balance - safetyFromExpenses);
        var finalBudget = Math.Min(softCapShare, spendableByReserve);

        return Math.Max(0, RoundDownToTenThousand(finalBudget));
    }

    /// <summary>
    /// Lists players only from squads above 19 active, and at most active minus 18 of them (22
    /// active gives up to 4). Within each position over quota, with goalkeepers held at least at
    /// two, it picks non-starters not on loan: lowest overall first, then oldest, then lowest id.
    /// Positions earlier in SquadComposition.Quota use the overall cap first.
    /// </summary>
    public static HashSet<int> ComputeDesiredSaleListings(MarketClubSnapshot club)
    {
        ArgumentNullException.ThrowIfNull(club);

        var active = club.Players.Where(p => !p.IsRetired).ToList();
        var desired = new HashSet<int>();

        if (active.Count <= 19)
            return desired;

        var autoLineup = SelectReferenceLineup(club);
        var starterIds = autoLineup.Starters.Select(s => s.Player.PlayerId).ToHashSet();

        // The cap keeps the club at 18 active players at minimum even if every desired listing
        // sells.
        var excessCount = active.Count - 18;

        foreach (var (position, quota) in SquadComposition.Quota)
        {
            var byPosition = active.Where(p => p.PrimaryPosition == position).ToList();
            var targetForPos = position == Position.GOL ? Math.Max(2, quota) : quota;
            var excessInPos = byPosition.Count - targetForPos;

            if (excessInPos > 0)
            {
                var candidates = byPosition
                    .Where(p => !starterIds.Contains(p.Id) && !p.IsOnLoan)
                    .OrderBy(p => p.Overall)
                    .ThenByDescending(p => p.Age)
                    .ThenBy(p => p.Id)
                    .Take(excessInPos);

                foreach (var c in candidates)
                {
                    if (desired.Count >= excessCount) break;
                    desired.Add(c.Id);
                }
            }
        }

        return desired;
    }

    /// <summary>
    /// Generates incoming transfer offers for the player's club.
    /// </summary>
    public static IReadOnlyList<IncomingTransferOffer> GenerateIncomingOffersForPlayerClub(
        IReadOnlyList<MarketClubSnapshot> clubs,
        IReadOnlySet<(int ClubAId, int ClubBId)> rivalries,
        int seasonNumber,
        int roundNumber,
        DifficultyLevel difficulty,
        ulong careerSeed,
        int? windowLeagueRound = null)
    {
        ArgumentNullException.ThrowIfNull(clubs);
        ArgumentNullException.ThrowIfNull(rivalries);

        // An explicit league round for the window check overrides roundNumber. roundNumber itself
        // is still stamped on each offer.
        var windowR = windowLeagueRound ?? roundNumber;
        if (!TransferMarketService.IsClubTransferWindowOpen(windowR))
            return Array.Empty<IncomingTransferOffer>();

        var playerClub = clubs.FirstOrDefault(c => c.IsPlayerControlled);
        if (playerClub == null) return Array.Empty<IncomingTransferOffer>();

        var playerClubActive = playerClub.Players.Where(p => !p.IsRetired).ToList();
        // The player's club only receives offers while it has more than 18 active players.
        if (playerClubActive.Count <= 18) return Array.Empty<IncomingTransferOffer>();

        var playerClubGoalkeepers = playerClubActive.Count(p => p.PrimaryPosition == Position.GOL);

        // Only players listed for sale and not on loan are offered. A goalkeeper qualifies only if
        // the club has more than two. Strongest players are processed first, so they get first
        // pick of buyers.
        var listedPlayers = playerClubActive
            .Where(p => p.IsListedForSale && !p.IsOnLoan)
            .Where(p => p.PrimaryPosition != Position.GOL || playerClubGoalkeepers > 2)
            .OrderByDescending(p => p.Overall)
            .ThenBy(p => p.Id)
            .ToList();

        if (listedPlayers.Count == 0) return Array.Empty<IncomingTransferOffer>();

        // Uses a different constant from the round simulation, so offer draws come from a separate
        // stream. Season and round are packed into one value.
        var rngSeed = SeedDerivation.DeriveSubSeed(careerSeed, 5282233420830297671UL, (ulong)seasonNumber << 16 | (uint)roundNumber);
        var rng = new Xoshiro256StarStar(rngSeed);

        var aiBuyers = clubs.Where(c => !c.IsPlayerControlled).OrderBy(c => c.Id).ToList();
        // Needs are computed once per call. Offers do not change any squad, so they stay valid for
        // every listed player.
        var needsByClub = aiBuyers.ToDictionary(c => c.Id, AnalyzeSquadNeeds);

        var offers = new List<IncomingTransferOffer>();
        // A buyer that has made one offer is skipped for the remaining players, so each club makes
        // at most one offer per call.
        var usedBuyerIds = new HashSet<int>();

        foreach (var listed in listedPlayers)
        {
            var fairValue = TransferMarketService.CalculateFairMarketValue(listed, seasonNumber);

            // A buyer must have under 28 active players, not be a rival, and have a need at the
            // player's position. It must also pass the target and salary checks and be able to
            // spend at least 85% of fair value. Best priority comes first, then richer clubs, then
            // lower id.
            var potentialBuyers = aiBuyers
                .Where(c => !usedBuyerIds.Contains(c.Id))
                .Where(c => c.Players.Count(p => !p.IsRetired) < 28)
                .Where(c => !IsRivalry(c.Id, playerClub.Id, rivalries))
                .Select(c => new { Club = c, Need = needsByClub[c.Id].FirstOrDefault(n => n.Position == listed.PrimaryPosition) })
                .Where(x => x.Need is not null)
                .Where(x => IsTargetSuitableForClub(listed, x.Club, x.Need!))
                .Where(x => 
                {
                    var maxBudget = ComputeMaxSingleSigningBudget(x.Club, x.Need!.IsCritical);
                    var maxRatio = (long)Math.Round(fairValue * 0.85, MidpointRounding.AwayFromZero);
                    return maxBudget >= maxRatio && CanAffordSalary(x.Club, listed, difficulty);
                })
                .OrderByDescending(x => x.Need!.PriorityScore)
                .ThenByDescending(x => x.Club.Balance)
                .ThenBy(x => x.Club.Id)
                .ToList();

            if (potentialBuyers.Count == 0) continue;

            // The buyer is drawn at random from the top three candidates at most.
            var topCount = Math.Min(3, potentialBuyers.Count);
            var chosenIndex = rng.NextInt(0, topCount);
            var chosen = potentialBuyers[chosenIndex];

            var maxBudget = ComputeMaxSingleSigningBudget(chosen.Club, chosen.Need!.IsCritical);

            // The factor is 0.88 plus 0.14 times the draw, moved up 0.05 on Easy or down 0.04 on
            // Hard. Example: draw 0.5 on Normal gives 0.95, so a fair value of 5,000,000 bids
            // 4,750,000.
            var bidFactor = 0.88 + (rng.NextDouble() * 0.14);
            if (difficulty == DifficultyLevel.Easy) bidFactor += 0.05;
            else if (difficulty == DifficultyLevel.Hard) bidFactor -= 0.04;

            var proposedFee = Math.Min(maxBudget, RoundToNearestTenThousand(fairValue * bidFactor));
            // The 100,000 floor is applied after the budget cap, so it takes precedence when the
            // budget is lower.
            proposedFee = Math.Max(100_000, proposedFee);

            var proposedSalary = TransferMarketService.CalculateMinimumAcceptableSalary(listed, chosen.Club, false, difficulty);
            var contractLength = ChooseContractLength(listed.Age);

            offers.Add(new IncomingTransferOffer(
                BuyerClubId: chosen.Club.Id,
                BuyerClubName: chosen.Club.ShortName,
                SellerClubId: playerClub.Id,
                PlayerId: listed.Id,
                PlayerName: listed.Name,
                PlayerPosition: listed.PrimaryPosition,
                PlayerOverall: listed.Overall,
                OfferedFee: proposedFee,
                OfferedMonthlySalary: proposedSalary,
                ContractSeasons: contractLength,
                FairValue: fairValue,
                RoundNumber: roundNumber));

            usedBuyerIds.Add(chosen.Club.Id);
            // At most four offers are produced per round.
            if (offers.Count >= 4) break;
        }

        return offers;
    }

    public static AiMarketRoundResult SimulateAiMarketRound(
        IReadOnlyList<MarketClubSnapshot> clubs,
        IReadOnlyList<MarketPlayerSnapshot> freeAgents,
        IReadOnlySet<(int ClubAId, int ClubBId)> rivalries,
        int seasonNumber,
        int roundNumber,
        DifficultyLevel difficulty,
        ulong careerSeed,
        int? windowLeagueRound = null)
    {
        ArgumentNullException.ThrowIfNull(clubs);
        ArgumentNullException.ThrowIfNull(freeAgents);
        ArgumentNullException.ThrowIfNull(rivalries);

        var windowR = windowLeagueRound ?? roundNumber;
        var clubOpen = TransferMarketService.IsClubTransferWindowOpen(windowR);
        var freeOpen = TransferMarketService.IsFreeAgentSigningOpen(windowR);

        // With both windows closed nothing runs, and no listings, transfers, offers or news are
        // produced.
        if (!clubOpen && !freeOpen)
            return new AiMarketRoundResult(seasonNumber, roundNumber, Array.Empty<ExecutedTransferRecord>(), Array.Empty<IncomingTransferOffer>(), new Dictionary<int, bool>(), Array.Empty<NewsDraft>());

        var simSeed = SeedDerivation.DeriveSubSeed(careerSeed, 5566821097645818185UL, (ulong)seasonNumber << 16 | (uint)roundNumber);
        var rng = new Xoshiro256StarStar(simSeed);

        // Working copies hold the changing balances and squads. Only unattached, non-retired free
        // agents are kept, ordered by id so candidate order does not depend on input order.
        var workingClubs = clubs.ToDictionary(c => c.Id, c => new MutableClubState(c));
        var workingSnapshots = freeAgents.OrderBy(p => p.Id).Where(p => !p.IsRetired && p.ClubId == null).ToList();

        var listingChanges = new Dictionary<int, bool>();

        // Refreshes sale listings for computer clubs only. listingChanges records just the players
        // whose flag actually flips.
        foreach (var state in workingClubs.Values.Where(c => !c.IsPlayerControlled).OrderBy(c => c.Id))
        {
            var desiredListings = ComputeDesiredSaleListings(state.ToSnapshot());
            for (var i = 0; i < state.Players.Count; i++)
            {
                var p = state.Players[i];
                if (p.IsRetired) continue;
                var desired = desiredListings.Contains(p.Id);
                if (p.IsListedForSale != desired)
                {
                    state.Players[i] = p with { IsListedForSale = desired };
                    listingChanges[p.Id] = desired;
                }
            }
        }

        var aiClubIds = workingClubs.Values
            .Where(c => !c.IsPlayerControlled)
            .Select(c => c.Id)
            .OrderBy(id => id)
            .ToList();

        // Shuffling an id-sorted list makes buyer order depend only on the seeded generator.
        Shuffle(aiClubIds, rng);

        var executed = new List<ExecutedTransferRecord>();
        var generatedNews = new List<NewsDraft>();
        var transferredThisRound = new HashSet<int>();

        // The LINQ sort is stable, so clubs with a critical need move to the front while keeping
        // their shuffled order. It uses squads after the listing refresh.
        var orderedClubIds = aiClubIds.OrderByDescending(id => workingClubs[id].ToSnapshot() is { } s && AnalyzeSquadNeeds(s).Any(n => n.IsCritical)).ToList();

        foreach (var buyerClubId in orderedClubIds)
        {
            // Once the league cap is reached, only buyers that still have a critical need at their
            // turn are allowed through.
            if (executed.Count >= MaxLeagueTransfersPerRound && !AnalyzeSquadNeeds(workingClubs[buyerClubId].ToSnapshot()).Any(n => n.IsCritical))
                continue;

            var buyerState = workingClubs[buyerClubId];
            var buyerSnapshot = buyerState.ToSnapshot();
            // Squads of 28 or more active players never buy.
            if (buyerSnapshot.Players.Count(p => !p.IsRetired) >= 28) continue;

            var needs = AnalyzeSquadNeeds(buyerSnapshot);
            if (needs.Count == 0) continue;

            var signingsMade = 0;
            foreach (var need in needs)
            {
                if (signingsMade >= MaxSigningsPerClubPerRound) break;
                // A quality-only need (not critical, no numeric deficit) is pursued when the draw
                // is at most 0.45. Because the draw happens only here, changing this test shifts
                // every later random value in the round.
                if (!need.IsCritical && need.NumericDeficit == 0 && rng.NextDouble() > 0.45) continue;

                // The budget comes from the snapshot current at this need. A free-agent signing
                // costs no fee, but it changes the wage bill used by later checks.
                var maxBudget = ComputeMaxSingleSigningBudget(buyerSnapshot, need.IsCritical);

                // Free agents are tried first. On success, continue skips the purchase path, and
                // the one-signing cap ends the loop on the next need.
                if (freeOpen && TrySignFreeAgent(buyerState, buyerSnapshot, need, workingSnapshots, transferredThisRound, 
                    seasonNumber, roundNumber, windowR, difficulty, out var faRecord) && faRecord is not null)
                {
                    executed.Add(faRecord);
                    generatedNews.Add(TransferMarketService.BuildTransferNews(faRecord));
                    transferredThisRound.Add(faRecord.PlayerId);
                    // Rebuilds the snapshot so any further checks see the new player.
                    buyerSnapshot = buyerState.ToSnapshot();
                    signingsMade++;
                    continue;
                }

                // Purchases need the club window open and at least 100,000 to spend.
                if (clubOpen && maxBudget >= 100_000 && TryBuyFromAiClub(buyerState, buyerSnapshot, need, maxBudget, 
                    workingClubs, rivalries, transferredThisRound, seasonNumber, roundNumber, windowR, difficulty, rng, out var aiRecord) && aiRecord is not null)
                {
                    executed.Add(aiRecord);
                    generatedNews.Add(TransferMarketService.BuildTransferNews(aiRecord));
                    transferredThisRound.Add(aiRecord.PlayerId);
                    buyerSnapshot = buyerState.ToSnapshot();
                    signingsMade++;
                }
            }
        }

        // Offers are built from the post-round state, so they see updated listings and squads.
        // Clubs that filled a position this round may no longer need it.
        var incomingOffers = GenerateIncomingOffersForPlayerClub(workingClubs.Values.OrderBy(c => c.Id).Select(c => c.ToSnapshot()).ToList(), rivalries, seasonNumber, roundNumber, difficulty, careerSeed, windowR);

        return new AiMarketRoundResult(seasonNumber, roundNumber, executed, incomingOffers, listingChanges, generatedNews);
    }

    /// <summary>
    /// Considers free agents at the needed position who have not moved this round and pass the
    /// target check. Salary affordability is waived for critical needs. Candidates are tried in
    /// descending score, with id breaking ties. Each gets a zero-fee offer at the minimum
    /// acceptable salary, and the first accepted one signs.
    /// </summary>
    private static bool TrySignFreeAgent(MutableClubState buyerState, MarketClubSnapshot buyerSnapshot, ClubSquadNeed need, List<MarketPlayerSnapshot> freeAgents, HashSet<int> transferredThisRound, int seasonNumber, int roundNumber, int windowRound, DifficultyLevel difficulty, out ExecutedTransferRecord? executed)
    {
        executed = null;
        var candidates = freeAgents
            .Where(p => !p.IsRetired && p.PrimaryPosition == need.Position && !transferredThisRound.Contains(p.Id))
            .Where(p => IsTargetSuitableForClub(p, buyerSnapshot, need))
            .Where(p => CanAffordSalary(buyerSnapshot, p, difficulty) || need.IsCritical)
            .OrderByDescending(p => ScoreTargetForClub(p, buyerSnapshot, need))
            .ThenBy(p => p.Id)
            .ToList();

        foreach (var candidate in candidates)
        {
            var offerSalary = TransferMarketService.CalculateMinimumAcceptableSalary(candidate, buyerSnapshot, true, difficulty);
            var contractYears = ChooseContractLength(candidate.Age);
            var offer = new TransferOffer(buyerSnapshot.Id, null, candidate.Id, 0, offerSalary, contractYears);
            var evaluation = TransferMarketService.EvaluateOffer(offer, buyerSnapshot, null, candidate, seasonNumber, windowRound, false, difficulty, false);

            if (evaluation.Accepted)
            {
                // The contract covers the current season. Example: season 3 with 4 years ends in
                // season 6.
                var endSeason = seasonNumber + contractYears - 1;
                var newMarketValue = TransferMarketService.CalculateFairMarketValue(candidate.Overall, candidate.Age, candidate.Potential, seasonNumber, endSeason);

                // Removing the player from the shared list stops later buyers in the same round
                // from signing them again.
                freeAgents.RemoveAll(p => p.Id == candidate.Id);
                
                // The signed player joins with a fresh contract, is unlisted, and has no lineup
                // slot. The buyer's balance is unchanged because the fee is zero.
                buyerState.Players.Add(candidate with
                {
                    ClubId = buyerState.Id,
                    MonthlySalary = offerSalary,
                    ContractEndSeason = endSeason,
                    MarketValue = newMarketValue,
                    IsListedForSale = false,
                    LineupSlot = null
                });

                executed = new ExecutedTransferRecord(seasonNumber, roundNumber, candidate.Id, candidate.Name, candidate.PrimaryPosition, candidate.Overall, null, null, buyerState.Id, buyerState.ShortName, 0, offerSalary, endSeason, 0, TransferKind.Permanent, null, null);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gathers players at the needed position from every other computer club with more than 18
    /// active players. Rival sellers are skipped unless the need is critical. Each candidate's fee
    /// is the seller's computed minimum, which must fit maxBudget. The top four by score are then
    /// tried in a cycle starting at a random offset, and the first accepted offer is executed.
    /// </summary>
    private static bool TryBuyFromAiClub(MutableClubState buyerState, MarketClubSnapshot buyerSnapshot, ClubSquadNeed need, long maxBudget, Dictionary<int, MutableClubState> workingClubs, IReadOnlySet<(int ClubAId, int ClubBId)> rivalries, HashSet<int> transferredThisRound, int seasonNumber, int roundNumber, int windowRound, DifficultyLevel difficulty, Xoshiro256StarStar rng, out ExecutedTransferRecord? executed)
    {
        executed = null;
        var candidates = new List<(MutableClubState SellerState, MarketClubSnapshot SellerSnapshot, MarketPlayerSnapshot Player, bool IsStarter, bool IsRival, long FairValue, long AcceptedFee, double Score)>();

        foreach (var sellerState in workingClubs.Values)
        {
            if (sellerState.Id == buyerState.Id || sellerState.IsPlayerControlled) continue;

            var sellerSnapshot = sellerState.ToSnapshot();
            var sellerActive = sellerSnapshot.Players.Where(p => !p.IsRetired).ToList();
            if (sellerActive.Count <= 18) continue;

            var sellerSameCount = sellerActive.Count(p => p.PrimaryPosition == need.Position);
            // For a goalkeeper need the seller must keep more than two goalkeepers. Other
            // positions pass this test freely.
            var isSellerGoalkeeperSafe = need.Position != Position.GOL || sellerSameCount > 2;
            if (!isSellerGoalkeeperSafe) continue;

            var starterIds = IdentifyStarterIds(sellerSnapshot);
            var rival = IsRivalry(buyerState.Id, sellerState.Id, rivalries);
            if (rival && !need.IsCritical) continue;

            foreach (var player in sellerActive)
            {
                if (player.PrimaryPosition != need.Position || player.IsOnLoan || transferredThisRound.Contains(player.Id)) continue;
                var isStarter = starterIds.Contains(player.Id);
                
                // An unlisted starter is only approached for a non-critical need when the buyer's
                // weakest starter exists and the player beats it by more than 4. Critical needs
                // and listed starters skip this rule.
                if (isStarter && !player.IsListedForSale && !need.IsCritical)
                {
                    if (need.WeakestStarterOverall.HasValue && player.Overall <= need.WeakestStarterOverall.Value + 4.0) continue;
                    if (!need.WeakestStarterOverall.HasValue) continue;
                }

                if (!IsTargetSuitableForClub(player, buyerSnapshot, need)) continue;
                if (!CanAffordSalary(buyerSnapshot, player, difficulty) && !need.IsCritical) continue;

                var fairValue = TransferMarketService.CalculateFairMarketValue(player, seasonNumber);
                var acceptedMinimum = TransferMarketService.CalculateMinimumAcceptableFee(player, sellerSnapshot, fairValue, isStarter, rival, false, difficulty);
                if (acceptedMinimum > maxBudget) continue;

                var candidateScore = ScoreTargetForClub(player, buyerSnapshot, need);
                if (player.IsListedForSale) candidateScore += 6.0;
                if (!isStarter) candidateScore += 3.0;
                // Cheaper deals score higher. Example: a 2,000,000 fee against a 4,000,000 budget
                // costs 2 points. Math.Max keeps the divisor at least 1.
                candidateScore -= (double)acceptedMinimum / Math.Max(1, maxBudget) * 4.0;

                candidates.Add((sellerState, sellerSnapshot, player, isStarter, rival, fairValue, acceptedMinimum, candidateScore));
            }
        }

        if (candidates.Count == 0) return false;

        var topCandidates = candidates.OrderByDescending(c => c.Score).ThenBy(c => c.Player.Id).Take(4).ToList();
        var offset = rng.NextInt(0, topCandidates.Count);

        for (var i = 0; i < topCandidates.Count; i++)
        {
            var chosen = topCandidates[(offset + i) % topCandidates.Count];
            // Offers the seller's minimum, which the earlier filter already kept within budget.
            var proposedFee = Math.Min(maxBudget, chosen.AcceptedFee);
            var proposedSalary = TransferMarketService.CalculateMinimumAcceptableSalary(chosen.Player, buyerSnapshot, false, difficulty);
            var contractLength = ChooseContractLength(chosen.Player.Age);

            var offer = new TransferOffer(buyerSnapshot.Id, chosen.SellerSnapshot.Id, chosen.Player.Id, proposedFee, proposedSalary, contractLength);
            var evaluation = TransferMarketService.EvaluateOffer(offer, buyerSnapshot, chosen.SellerSnapshot, chosen.Player, seasonNumber, windowRound, chosen.IsRival, difficulty, chosen.IsStarter);

            if (evaluation.Accepted)
            {
                var endSeason = seasonNumber + contractLength - 1;
                var newMarketValue = TransferMarketService.CalculateFairMarketValue(chosen.Player.Overall, chosen.Player.Age, chosen.Player.Potential, seasonNumber, endSeason);

                // The fee moves between the working balances, and the player leaves the seller's
                // list before joining the buyer with a fresh contract.
                buyerState.Balance -= proposedFee;
                chosen.SellerState.Balance += proposedFee;

                chosen.SellerState.Players.RemoveAll(p => p.Id == chosen.Player.Id);
                buyerState.Players.Add(chosen.Player with
                {
                    ClubId = buyerState.Id,
                    MonthlySalary = proposedSalary,
                    ContractEndSeason = endSeason,
                    MarketValue = newMarketValue,
                    IsListedForSale = false,
                    LineupSlot = null
                });

                executed = new ExecutedTransferRecord(seasonNumber, roundNumber, chosen.Player.Id, chosen.Player.Name, chosen.Player.PrimaryPosition, chosen.Player.Overall, chosen.SellerState.Id, chosen.SellerState.ShortName, buyerState.Id, buyerState.ShortName, proposedFee, proposedSalary, endSeason, chosen.FairValue, TransferKind.Permanent, null, null);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the strictest rule that applies. With TargetSquadLevel 70: a critical need accepts
    /// overall 56 or more (never below 55). A quality-only need with a weakest starter of 64 needs
    /// 67. Any other need needs 63.
    /// </summary>
    private static bool IsTargetSuitableForClub(MarketPlayerSnapshot candidate, MarketClubSnapshot buyer, ClubSquadNeed need)
    {
        if (need.IsCritical) return candidate.Overall >= Math.Max(55, buyer.TargetSquadLevel - 14);
        if (need.NumericDeficit == 0 && need.WeakestStarterOverall is not null) return candidate.Overall >= need.WeakestStarterOverall.Value + 3.0;
        return candidate.Overall >= buyer.TargetSquadLevel - 7;
    }

    /// <summary>
    /// Starts from overall, rewards youth potential, and penalises age over 31. It also rewards
    /// beating the weakest starter and penalises players far above the squad level. Example: age
    /// 21, overall 68, potential 80, weakest 64, target 70 gives 68 + 4.2 + 2 = 74.2. Overall 82 at
    /// target 70 loses (12 - 8) * 1.2 = 4.8.
    /// </summary>
    private static double ScoreTargetForClub(MarketPlayerSnapshot candidate, MarketClubSnapshot buyer, ClubSquadNeed need)
    {
        double score = candidate.Overall;
        if (candidate.Age <= 23) score += (candidate.Potential - candidate.Overall) * 0.35;
        else if (candidate.Age >= 32) score -= (candidate.Age - 31) * 1.5;

        if (need.WeakestStarterOverall is not null && candidate.Overall > need.WeakestStarterOverall.Value)
            score += (candidate.Overall - need.WeakestStarterOverall.Value) * 0.5;

        var overPriced = candidate.Overall - buyer.TargetSquadLevel;
        if (overPriced > 8) score -= (overPriced - 8) * 1.2;
        return score;
    }

    /// <summary>
    /// The wage bill plus the candidate's expected salary plus maintenance must stay within 105% of
    /// sponsor and TV income. Example: 1,000,000 revenue allows 1,050,000 in monthly costs.
    /// </summary>
    private static bool CanAffordSalary(MarketClubSnapshot buyer, MarketPlayerSnapshot candidate, DifficultyLevel difficulty)
    {
        var addedSalary = TransferMarketService.CalculateExpectedSalary(candidate.Overall, candidate.Age, buyer.IsPlayerControlled, difficulty);
        var currentSalaries = buyer.Players.Where(p => !p.IsRetired).Sum(p => p.MonthlySalary);
        var monthlyRevenue = buyer.MonthlySponsorAmount + buyer.MonthlyTvRightsAmount;
        var maintenance = FinancialEngine.CalculateMonthlyMaintenance(buyer.Reputation);
        return (currentSalaries + addedSalary + maintenance) <= (long)Math.Round(monthlyRevenue * 1.05, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Ages up to 24 get 4 seasons, 25 to 29 get 3, 30 to 33 get 2, and older players get 1.
    /// </summary>
    private static int ChooseContractLength(int age) => age switch { <= 24 => 4, <= 29 => 3, <= 33 => 2, _ => 1 };
    /// <summary>
    /// The key is normalised to (smaller id, larger id), so argument order does not matter. It only
    /// matches rivalry entries stored in that order.
    /// </summary>
    private static bool IsRivalry(int club1Id, int club2Id, IReadOnlySet<(int ClubAId, int ClubBId)> rivalries)
    {
        var key = (Math.Min(club1Id, club2Id), Math.Max(club1Id, club2Id));
        return rivalries.Contains(key);
    }

    /// <summary>
    /// Walks from the end of the list, swapping each item with an index from rng.NextInt(0, i + 1).
    /// The result depends only on the generator state.
    /// </summary>
    private static void Shuffle<T>(List<T> items, Xoshiro256StarStar rng)
    {
        for (var i = items.Count - 1; i > 0; i--)
        {
            var swapIndex = rng.NextInt(0, i + 1);
            (items[i], items[swapIndex]) = (items[swapIndex], items[i]);
        }
    }

    /// <summary>
    /// Rounds half away from zero. Example: 4,755,000 becomes 4,760,000.
    /// </summary>
    private static long RoundToNearestTenThousand(double value) => (long)(Math.Round(value / 10_000, MidpointRounding.AwayFromZero) * 10_000);
    /// <summary>
    /// Integer division drops the remainder. Example: 1,239,999 becomes 1,230,000.
    /// </summary>
    private static long RoundDownToTenThousand(long value) => value / 10_000 * 10_000;

    /// <summary>
    /// Working copy of a club, in which only Balance and the player list change during a round.
    /// ToSnapshot builds a new snapshot from the current values, which is why callers rebuild
    /// snapshots after each change.
    /// </summary>
    private sealed class MutableClubState
    {
        public MutableClubState(MarketClubSnapshot source)
        {
            Id = source.Id;
            Name = source.Name;
            ShortName = source.ShortName;
            Reputation = source.Reputation;
            Balance = source.Balance;
            TargetSquadLevel = source.TargetSquadLevel;
            IsPlayerControlled = source.IsPlayerControlled;
            Formation = source.Formation;
            MonthlySponsorAmount = source.MonthlySponsorAmount;
            MonthlyTvRightsAmount = source.MonthlyTvRightsAmount;
            // ToList gives this state its own list, so adding or removing players leaves the input
            // snapshot's sequence untouched.
            Players = source.Players.ToList();
        }
        public int Id { get; }
        public string Name { get; }
        public string ShortName { get; }
        public int Reputation { get; }
        public long Balance { get; set; }
        public int TargetSquadLevel { get; }
        public bool IsPlayerControlled { get; }
        public Formation Formation { get; }
        public long MonthlySponsorAmount { get; }
        public long MonthlyTvRightsAmount { get; }
        public List<MarketPlayerSnapshot> Players { get; }
        public MarketClubSnapshot ToSnapshot() => new(Id, Name, ShortName, Reputation, Balance, TargetSquadLevel, IsPlayerControlled, Formation, MonthlySponsorAmount, MonthlyTvRightsAmount, Players);
    }
}
