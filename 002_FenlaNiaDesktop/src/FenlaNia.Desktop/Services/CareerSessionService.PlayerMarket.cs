/*
 * Reads one career save and turns its entities into snapshots for the player detail page and the
 * transfer market, and passes the user's transfer, loan, counter-offer and renewal actions to
 * CareerTransferService. Each public method opens its own CareerDbContext from the save manager
 * and disposes it before returning, so no context or tracked entity outlives a call. The read
 * paths use no-tracking queries and take the current season, the user's club and the difficulty
 * from the single metadata row with Id 1. LoadMarket fills two club lookups once, and its local
 * mapping functions read them together with the rivalry set.
 */
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Market;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;
using FenlaNia.Persistence.Market;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
    /// <summary>Carrega um atleta para a página de detalhe.</summary>
    public PlayerDetailSnapshot? LoadPlayerDetail(string saveId, int playerId)
    {
        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);

        // Single throws if the save holds no metadata row with Id 1, or more than one, so a save
        // without that row fails here rather than returning a partial snapshot.
        CareerMetadataEntity metadata = db.CareerMetadata
            .AsNoTracking()
            .Single(m => m.Id == 1);

        // Club and LoanOriginClub are loaded in the same query because the snapshot reads the
        // club's name, colours and crest and the loan origin's short name.
        PlayerEntity? player = db.Players
            .AsNoTracking()
            .Include(p => p.Club)
            .Include(p => p.LoanOriginClub)
            .SingleOrDefault(p => p.Id == playerId);

        // An unknown player id yields null instead of an exception, so the caller must handle a
        // player that no longer exists.
        if (player is null)
        {
            return null;
        }

        // With no season row for the current number, the stats stay empty and the year label below
        // falls back to the season number in invariant-culture text.
        SeasonEntity? season = db.Seasons
            .AsNoTracking()
            .SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);

        // The query can return several stat rows for one player in the season, and every figure
        // below is the sum over all of them.
        IReadOnlyList<PlayerSeasonStatEntity> seasonStats = season is null
            ? []
            : db.PlayerSeasonStats
                .AsNoTracking()
                .Where(s => s.SeasonId == season.Id && s.PlayerId == player.Id)
                .ToList();

        int matches = seasonStats.Sum(s => s.MatchesPlayed);
        int minutes = seasonStats.Sum(s => s.MinutesPlayed);
        int goals = seasonStats.Sum(s => s.Goals);
        int assists = seasonStats.Sum(s => s.Assists);
        int yellow = seasonStats.Sum(s => s.YellowCards);
        int red = seasonStats.Sum(s => s.RedCards);
        int motm = seasonStats.Sum(s => s.ManOfTheMatchAwards);
        int ratedMatches = seasonStats.Sum(s => s.RatedMatchesCount);
        double ratingSum = seasonStats.Sum(s => s.RatingSum);
        // The preferred average weights each rated match equally, e.g. rows with RatingSum 14.0
        // over 2 rated matches and 7.5 over 1 give 21.5 / 3 ≈ 7.17. If no row counts rated matches
        // but matches were played, it averages the per-row AverageRating of rows with matches and
        // a positive rating. DefaultIfEmpty makes that average 0 instead of throwing when no row
        // qualifies. With no matches at all the value is 0.
        double seasonAverageRating = ratedMatches > 0
            ? ratingSum / ratedMatches
            : matches > 0
                ? seasonStats
                    .Where(s => s.MatchesPlayed > 0 && s.AverageRating > 0)
                    .Select(s => s.AverageRating)
                    .DefaultIfEmpty()
                    .Average()
                : 0;

        // A player with no club is a free agent, and gets the club placeholders ("Agente Livre",
        // "LIV" and default colours) in the snapshot.
        ClubEntity? club = player.Club;
        bool isFreeAgent = club is null;
        bool isPlayerClub = club is not null && club.Id == metadata.PlayerClubId;

        // A blank FullName falls back to Name. The aerial rating is not stored on the entity; it
        // is computed here from position, height, strength and goalkeeping each time the detail
        // loads.
        return new PlayerDetailSnapshot(
            player.Id,
            player.Name,
            string.IsNullOrWhiteSpace(player.FullName) ? player.Name : player.FullName!,
            player.Age,
            player.HeightCm,
            player.PreferredFoot,
            player.PrimaryPosition,
            player.SecondaryPositions,
            player.Overall,
            player.Potential,
            player.Velocity,
            player.Finishing,
            player.Passing,
            player.Technique,
            player.Defense,
            player.Strength,
            player.Stamina,
            player.Goalkeeping,
            SquadFormationLayout.CalculateAerialRating(
                player.PrimaryPosition,
                player.HeightCm,
                player.Strength,
                player.Goalkeeping),
            player.Energy,
            player.Morale,
            player.InjuryRounds,
            player.YellowCardsAccumulated,
            player.SuspendedRounds,
            player.IsRetired,
            club?.Id,
            club?.Name ?? "Agente Livre",
            club?.ShortName ?? "Sem clube",
            club?.Abbreviation ?? "LIV",
            club?.PrimaryColor ?? "#334155",
            club?.SecondaryColor ?? "#94A3B8",
            club?.CrestFile,
            isFreeAgent,
            isPlayerClub,
            metadata.CurrentSeasonNumber,
            season?.YearLabel ?? metadata.CurrentSeasonNumber.ToString(System.Globalization.CultureInfo.InvariantCulture),
            player.MonthlySalary,
            player.ContractEndSeason,
            player.MarketValue,
            player.IsListedForSale,
            player.LineupSlot,
            player.LoanOriginClubId,
            player.LoanOriginClub?.ShortName,
            player.LoanEndSeason,
            player.LoanWageSharePercent,
            matches,
            minutes,
            goals,
            assists,
            yellow,
            red,
            seasonAverageRating,
            motm);
    }

    public MarketSnapshot LoadMarket(string saveId)
    {
        // LoadCareer runs before this method's own context is opened. Its result is passed into
        // the snapshot unchanged, and its CurrentLeagueRound drives the transfer window status.
        ActiveCareerContext career = LoadCareer(saveId);

        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);

        CareerMetadataEntity metadata = db.CareerMetadata
            .AsNoTracking()
            .Single(m => m.Id == 1);

        // Players are included with each club so the user's squad size and goalkeeper count can be
        // counted from memory further down.
        List<ClubEntity> clubs = db.Clubs
            .AsNoTracking()
            .Include(c => c.Players)
            .OrderBy(c => c.Id)
            .ToList();

        // The club lookups are keyed by club id. They back the seller lookups, the offer mapping
        // and the transfer mapping, so the clubs are read only once.
        Dictionary<int, ClubEntity> clubsById = clubs.ToDictionary(c => c.Id);

        Dictionary<int, MarketClubSnapshot> marketClubs = clubs.ToDictionary(
            c => c.Id,
            CareerTransferService.ToClubSnapshot);

        // The indexer throws KeyNotFoundException if the metadata points to a club that is not in
        // the save.
        ClubEntity playerClub = clubsById[metadata.PlayerClubId];

        // Each rivalry is stored as one ordered pair, and AreRivals checks both orders.
        HashSet<(int ClubAId, int ClubBId)> rivalries = db.ClubRivalries
            .AsNoTracking()
            .Select(r => new ValueTuple<int, int>(r.ClubAId, r.ClubBId))
            .ToHashSet();

        // The list holds every non-retired player outside the user's club, sorted by overall, then
        // market value, both descending, then by name. A player whose ClubId is null is handled in
        // the loop as a free agent.
        List<PlayerEntity> listPlayers = db.Players
            .AsNoTracking()
            .Where(p => !p.IsRetired && p.ClubId != playerClub.Id)
            .OrderByDescending(p => p.Overall)
            .ThenByDescending(p => p.MarketValue)
            .ThenBy(p => p.Name)
            .ToList();

        var marketPlayers = new List<MarketPlayerRowSnapshot>(listPlayers.Count);

        foreach (PlayerEntity player in listPlayers)
        {
            // A ClubId with no matching club is treated the same as no club, so the row shows as a
            // free agent.
            ClubEntity? club = player.ClubId is not null && clubsById.TryGetValue(player.ClubId.Value, out ClubEntity? c)
                ? c
                : null;

            MarketClubSnapshot? sellerClub = club is not null && marketClubs.TryGetValue(club.Id, out MarketClubSnapshot? mc)
                ? mc
                : null;

            // The fair value is recomputed from overall, age, potential and contract length
            // against the current season. The row carries both this value and the stored
            // MarketValue.
            long marketValue = TransferMarketService.CalculateFairMarketValue(
                player.Overall,
                player.Age,
                player.Potential,
                metadata.CurrentSeasonNumber,
                player.ContractEndSeason);

            // The expected salary is always computed as if the buyer were the user's club, at the
            // save's difficulty.
            long expectedSalary = TransferMarketService.CalculateExpectedSalary(
                player.Overall,
                player.Age,
                isBuyerPlayerControlled: true,
                metadata.Difficulty);

            // A player with no seller club keeps these defaults: a minimum loan fee of 0 and a 70%
            // wage share. Only players at a club get terms from CalculateMinimumLoanTerms.
            long loanMinimumFee = 0;
            int loanWageSharePercent = 70;
            if (sellerClub is not null)
            {
                (loanMinimumFee, loanWageSharePercent) = TransferMarketService.CalculateMinimumLoanTerms(
                    CareerTransferService.ToPlayerSnapshot(player),
                    sellerClub,
                    marketValue,
                    isBorrowerPlayerControlled: true,
                    metadata.Difficulty);
            }

            marketPlayers.Add(new MarketPlayerRowSnapshot(
                player.Id,
                player.Name,
                player.Age,
                player.PrimaryPosition,
                player.SecondaryPositions,
                player.Overall,
                player.Potential,
                club?.Id,
                club?.ShortName ?? "Sem clube",
                club?.Abbreviation ?? "LIV",
                club?.PrimaryColor ?? "#334155",
                club?.SecondaryColor ?? "#94A3B8",
                club?.CrestFile,
                player.MonthlySalary,
                player.ContractEndSeason,
                player.MarketValue,
                marketValue,
                expectedSalary,
                player.IsListedForSale,
                IsFreeAgent: club is null,
                IsRivalClub: club is not null && AreRivals(playerClub.Id, club.Id, rivalries),
                IsOnLoan: player.LoanOriginClubId is not null,
                loanMinimumFee,
                loanWageSharePercent,
                player.PreferredFoot));
        }

        // Each incoming offer gets its buyer club's colours, crest and rivalry flag through
        // MapIncomingOffer.
        List<IncomingOfferSnapshot> incomingOffers = CareerTransferService
            .GetIncomingOffersForPlayerClub(db)
            .Select(MapIncomingOffer)
            .ToList();

        SeasonEntity? season = db.Seasons
            .AsNoTracking()
            .SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);

        // Only the 100 most recent transfers of the current season are shown, newest round first,
        // with higher ids first within a round. AsEnumerable moves the mapping into memory so the
        // local function can run on each row.
        List<LeagueTransferSnapshot> leagueTransfers = season is null
            ? []
            : db.TransferRecords
                .AsNoTracking()
                .Include(t => t.Player)
                .Where(t => t.SeasonId == season.Id)
                .OrderByDescending(t => t.RoundNumber)
                .ThenByDescending(t => t.Id)
                .Take(100)
                .AsEnumerable()
                .Select(MapLeagueTransfer)
                .ToList();

        // The squad size and goalkeeper count exclude retired players still linked to the club.
        List<PlayerEntity> squadPlayers = playerClub.Players
            .Where(p => !p.IsRetired)
            .ToList();

        // There are two views of the window. GetWindowStatus depends only on the league round,
        // while the kind, headline and detail also depend on the career phase.
        TransferWindowStatus windowStatus = TransferMarketService.GetWindowStatus(career.CurrentLeagueRound);
        (TransferWindowStatusKind windowStatusKind, string windowHeadline, string windowDetail) =
            ResolveTransferWindowStatus(metadata.Phase, career.CurrentLeagueRound);

        // The squad limits of 28 and 18 are fixed here and go to the UI with the current squad
        // count.
        return new MarketSnapshot(
            career,
            playerClub.Id,
            playerClub.ShortName,
            playerClub.Balance,
            squadPlayers.Count,
            MaxSquadSize: 28,
            MinSquadSize: 18,
            squadPlayers.Count(p => p.PrimaryPosition == Position.GOL),
            windowStatus,
            windowStatusKind,
            windowHeadline,
            windowDetail,
            metadata.Difficulty,
            metadata.CurrentSeasonNumber,
            marketPlayers,
            incomingOffers,
            leagueTransfers);

        IncomingOfferSnapshot MapIncomingOffer(IncomingTransferOffer offer)
        {
            // The indexer throws if an offer names a buyer club that is not in the save. A missing
            // crest becomes an empty string.
            ClubEntity buyer = clubsById[offer.BuyerClubId];
            return new IncomingOfferSnapshot(
                offer,
                buyer.Abbreviation,
                buyer.PrimaryColor,
                buyer.SecondaryColor,
                buyer.CrestFile ?? string.Empty,
                AreRivals(playerClub.Id, buyer.Id, rivalries));
        }

        LeagueTransferSnapshot MapLeagueTransfer(TransferRecordEntity transfer)
        {
            // A transfer with no club on either side, or with an id that is not found, shows "Sem
            // clube" and "LIV" on that side.
            ClubEntity? from = transfer.FromClubId is { } fromId ? clubsById.GetValueOrDefault(fromId) : null;
            ClubEntity? to = transfer.ToClubId is { } toId ? clubsById.GetValueOrDefault(toId) : null;
            return new LeagueTransferSnapshot(
                transfer.Id,
                transfer.RoundNumber,
                transfer.PlayerId,
                transfer.Player.Name,
                transfer.Player.PrimaryPosition,
                transfer.Player.Overall,
                transfer.FromClubId,
                from?.ShortName ?? "Sem clube",
                from?.Abbreviation ?? "LIV",
                transfer.ToClubId,
                to?.ShortName ?? "Sem clube",
                to?.Abbreviation ?? "LIV",
                transfer.Fee,
                transfer.MonthlySalary,
                InvolvesPlayerClub: transfer.FromClubId == playerClub.Id || transfer.ToClubId == playerClub.Id,
                transfer.Kind);
        }
    }

    /// <summary>
    /// Checks both orders, e.g. with the stored pair (3, 7), AreRivals(7, 3, …) matches on the
    /// second Contains.
    /// </summary>
    private static bool AreRivals(int clubId, int otherClubId, HashSet<(int ClubAId, int ClubBId)> rivalries) =>
        rivalries.Contains((clubId, otherClubId)) || rivalries.Contains((otherClubId, clubId));

    public FenlaNia.Persistence.Market.CareerTransferOutcome SubmitMarketOffer(
        string saveId,
        TransferOffer offer,
        int attemptNumber = 1)
    {
        // A null offer throws before the save is opened. The context lives only for this one
        // submission, and attemptNumber is passed on unchanged.
        ArgumentNullException.ThrowIfNull(offer);

        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        return CareerTransferService.SubmitPlayerOffer(db, offer, attemptNumber: attemptNumber);
    }

    public FenlaNia.Persistence.Market.CareerLoanOutcome SubmitLoanOffer(
        string saveId,
        LoanOffer offer,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(offer);

        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        return CareerTransferService.SubmitLoanOffer(db, offer, attemptNumber);
    }

    public FenlaNia.Persistence.Market.CareerTransferOutcome AcceptIncomingMarketOffer(
        string saveId,
        IncomingTransferOffer offer)
    {
        // Accepting works the same way: the check runs first, and the transfer service applies the
        // offer inside this call's own context.
        ArgumentNullException.ThrowIfNull(offer);

        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        return CareerTransferService.AcceptIncomingOffer(db, offer);
    }

    public FenlaNia.Persistence.Market.CareerIncomingCounterOutcome CounterIncomingMarketOffer(
        string saveId,
        IncomingTransferOffer offer,
        long counterFee,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(offer);

        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        // The counter fee and attempt number go straight to the transfer service. This method only
        // opens and disposes the context.
        return CareerTransferService.CounterIncomingOffer(db, offer, counterFee, attemptNumber);
    }
    public FenlaNia.Persistence.Market.CareerContractRenewalOutcome SubmitContractRenewal(
        string saveId,
        ContractRenewalOffer offer,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(offer);

        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        // Renewals follow the same pattern: check for null, open the save, delegate to the
        // transfer service, then dispose.
        return CareerTransferService.SubmitContractRenewal(db, offer, attemptNumber);
    }
}
