/*
 * Runs every transfer-market change on a career save against the EF Core context: user purchases
 * and loans, accepting or countering bids for the user's players, in-season renewals, and the AI
 * market round that runs when a round advances. Each user-facing operation reads the singleton
 * CareerMetadata row (Id 1) and refuses to act outside the InSeason phase. It then loads the
 * season, clubs and player, turns them into snapshots with ToClubSnapshot/ToPlayerSnapshot, and
 * asks TransferMarketService to evaluate. Only on acceptance does it change tracked entities, add
 * finance, transfer and news rows, stamp LastSavedAtUtc, save and commit. Permanent and free-agent
 * moves all go through ApplyTransferEntities, while loans apply their changes inline. The AI round
 * only changes tracked entities and leaves saving to its caller.
 */
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Core.News;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Persistence.Market;

// ---------------------------
//
// - SubmitPlayerOffer: avalia + executa troca de clubes no banco, ajusta saldos e registra registros/notícias
// - SubmitLoanOffer: empréstimo com retenção salarial
// - SubmitContractRenewal: renovação durante a temporada com aumento salarial
// - AcceptIncomingOffer / CounterIncomingOffer: resposta do usuário a ofertas recebidas pelo seu jogador
// - GetIncomingOffersForPlayerClub: ofertas espontâneas de clubes IA pelo jogador do usuário
// - ExecuteAiMarketRoundInTransaction: executa transferências de IA no pipeline de simulação
// - Helpers compartilhados: ResolveWindowRound, ToClubSnapshot, ToPlayerSnapshot, ClearSetPieceTakerIfMatched

public static class CareerTransferService
{
    /// <summary>
    /// Handles a user bid for a player and evaluates it with difficulty, rivalry, starter status
    /// and attemptNumber. When the evaluation accepts, it moves the player and money in one save. A
    /// rejection returns the evaluation with no record and no news, and nothing is written.
    /// </summary>
    public static CareerTransferOutcome SubmitPlayerOffer(
        CareerDbContext db,
        TransferOffer offer,
        DateTime? utcNow = null,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(offer);

        var now = NormalizeUtc(utcNow ?? DateTime.UtcNow);
        // Opens a transaction only when none is active, so tx is null inside an outer transaction
        // and the later tx?.Commit() leaves committing to that outer caller. An early return
        // disposes an owned transaction without committing it.
        using var tx = db.Database.CurrentTransaction is null ? db.Database.BeginTransaction() : null;

        // Every operation reads the career state from the single metadata row with Id 1, and a
        // missing row is treated as a corrupt save and throws.
        var metadata = db.CareerMetadata.SingleOrDefault(m => m.Id == 1)
            ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");

        // Outside InSeason the offer is refused before any lookup, so an unknown club or player Id
        // does not throw in that phase.
        if (metadata.Phase != CareerPhase.InSeason)
        {
            // No evaluation ran, so fair value, fee and salary in the rejection are zero and both
            // flags are false.
            var rej = new OfferEvaluationResult(
                false, TransferRejectionReason.ClubWindowClosed,
                $"Transferências não estão disponíveis na fase '{metadata.Phase}'.",
                0, 0, 0, false, false);
            return new CareerTransferOutcome(false, rej, null, null);
        }

        var season = db.Seasons
            .SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        // Players are included because ToClubSnapshot reads club.Players to build the squad
        // snapshot the evaluator checks.
        var buyerClub = db.Clubs
            .Include(c => c.Players)
            .SingleOrDefault(c => c.Id == offer.BuyerClubId)
            ?? throw new InvalidOperationException($"Clube comprador Id={offer.BuyerClubId} não encontrado.");

        var player = db.Players
            .SingleOrDefault(p => p.Id == offer.PlayerId)
            ?? throw new InvalidOperationException($"Jogador Id={offer.PlayerId} não encontrado.");

        // With no SellerClubId the seller stays null, so the move is treated as a free-agent
        // signing, with no rivalry and no starter check.
        ClubEntity? sellerClub = null;
        if (offer.SellerClubId.HasValue)
        {
            sellerClub = db.Clubs
                .Include(c => c.Players)
                .SingleOrDefault(c => c.Id == offer.SellerClubId.Value);
        }

        var buyerSnapshot = ToClubSnapshot(buyerClub);
        var sellerSnapshot = sellerClub is not null ? ToClubSnapshot(sellerClub) : null;
        var playerSnapshot = ToPlayerSnapshot(player);
        // The rivalry lookup only runs when there is a seller club, and a free-agent signing is
        // never a rivalry.
        var isRivalry = sellerClub is not null && IsRivalryInDb(db, buyerClub.Id, sellerClub.Id);

        // Verifica se o jogador é titular do clube vendedor
        var isCoreStarter = sellerSnapshot is not null
            && AiClubService.IdentifyStarterIds(sellerSnapshot).Contains(player.Id);

        // The evaluator gets the league round derived from the calendar round, not CurrentRound
        // itself, so window rules follow league matchdays even when cup rounds are mixed in.
        var tmEval = TransferMarketService.EvaluateOffer(
            offer, buyerSnapshot, sellerSnapshot, playerSnapshot,
            season.SeasonNumber,
            CareerTransferService.ResolveWindowRound(db, season.Id, metadata.CurrentRound),
            isRivalry,
            metadata.Difficulty,
            isCoreStarter,
            attemptNumber);

        // A rejected offer returns before any entity is touched, so SaveChanges is never reached
        // and nothing is persisted.
        if (!tmEval.Accepted)
            return new CareerTransferOutcome(false, tmEval, null, null);

        // Execute: atualiza saldos, move jogador, registra no banco
        var record = ApplyTransferEntities(db, season, metadata.CurrentRound, buyerClub, sellerClub,
            player, offer.OfferedFee, offer.OfferedMonthlySalary, offer.ContractSeasons, tmEval.FairValue, now, out var newsDraft);

        // The timestamp is set before SaveChanges so the same save writes it along with the
        // transfer rows.
        metadata.LastSavedAtUtc = now;
        // SaveChanges must run before Commit, and the returned record and news draft describe rows
        // that are only persisted once both have run.
        db.SaveChanges();
        tx?.Commit();

        return new CareerTransferOutcome(true, tmEval, record, newsDraft);
    }

    // ---------------------------
    //
    // Aceitar uma oferta de outro clube ao próprio elenco
    // ---------------------------

    public static CareerTransferOutcome AcceptIncomingOffer(
        CareerDbContext db,
        IncomingTransferOffer incomingOffer,
        DateTime? utcNow = null)
    {
        // Accepts a bid that an AI club made for a player of the user's club. No negotiation
        // happens here: the offer is only checked for validity, then carried out at the offered
        // fee, salary and length.
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(incomingOffer);

        var now = NormalizeUtc(utcNow ?? DateTime.UtcNow);
        using var tx = db.Database.CurrentTransaction is null ? db.Database.BeginTransaction() : null;

        var metadata = db.CareerMetadata.SingleOrDefault(m => m.Id == 1)
            ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");

        // In a closed phase the rejection echoes the incoming offer's fair value, fee and salary
        // instead of zeros.
        if (metadata.Phase != CareerPhase.InSeason)
        {
            var rej = new OfferEvaluationResult(
                false, TransferRejectionReason.ClubWindowClosed,
                $"Transferências não estão disponíveis na fase '{metadata.Phase}'.",
                incomingOffer.FairValue, incomingOffer.OfferedFee, incomingOffer.OfferedMonthlySalary, false, false);
            return new CareerTransferOutcome(false, rej, null, null);
        }

        var season = db.Seasons
            .SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        var buyerClubAccept = db.Clubs.Include(c => c.Players).SingleOrDefault(c => c.Id == incomingOffer.BuyerClubId)
            ?? throw new InvalidOperationException($"Clube comprador Id={incomingOffer.BuyerClubId} não encontrado.");
        var sellerClubAccept = db.Clubs.Include(c => c.Players).SingleOrDefault(c => c.Id == incomingOffer.SellerClubId)
            ?? throw new InvalidOperationException($"Clube vendedor Id={incomingOffer.SellerClubId} não encontrado.");
        var player = db.Players.SingleOrDefault(p => p.Id == incomingOffer.PlayerId)
            ?? throw new InvalidOperationException($"Jogador Id={incomingOffer.PlayerId} não encontrado.");

        // Rebuilds the incoming bid as a TransferOffer because ValidateTransfer works on that
        // type.
        var tmOffer = new TransferOffer(incomingOffer.BuyerClubId, incomingOffer.SellerClubId, incomingOffer.PlayerId,
            incomingOffer.OfferedFee, incomingOffer.OfferedMonthlySalary, incomingOffer.ContractSeasons);
        var buyerSnapshot = ToClubSnapshot(buyerClubAccept);
        var sellerSnapshot = ToClubSnapshot(sellerClubAccept);
        var playerSnapshot = ToPlayerSnapshot(player);

        var validationResult = TransferMarketService.ValidateTransfer(tmOffer, buyerSnapshot, sellerSnapshot, playerSnapshot,
            CareerTransferService.ResolveWindowRound(db, season.Id, metadata.CurrentRound));
        // Fair value is computed before the validity check so a rejection can report it too.
        var fairValue = TransferMarketService.CalculateFairMarketValue(playerSnapshot, season.SeasonNumber);
        var isRivalryAccept = IsRivalryInDb(db, buyerClubAccept.Id, sellerClubAccept.Id);

        // Only validity is checked, not whether the price is acceptable, since the user has
        // already agreed to the price.
        if (!validationResult.IsValid)
        {
            var rejection = new OfferEvaluationResult(false, validationResult.Reason, validationResult.Message,
                fairValue, incomingOffer.OfferedFee, incomingOffer.OfferedMonthlySalary,
                false, isRivalryAccept);
            return new CareerTransferOutcome(false, rejection, null, null);
        }

        var record = ApplyTransferEntities(db, season, metadata.CurrentRound, buyerClubAccept, sellerClubAccept,
            player, incomingOffer.OfferedFee, incomingOffer.OfferedMonthlySalary,
            incomingOffer.ContractSeasons, fairValue, now, out var newsDraft);

        metadata.LastSavedAtUtc = now;
        db.SaveChanges();
        tx?.Commit();

        // The success result is built after commit, using the player name and buyer short name
        // from the tracked entities and the fee formatted by FinancialEngine.
        var accepted = new OfferEvaluationResult(true, TransferRejectionReason.None,
            $"{player.Name} foi vendido ao {buyerClubAccept.ShortName} por {FinancialEngine.FormatCurrency(incomingOffer.OfferedFee)}.",
            fairValue, incomingOffer.OfferedFee, incomingOffer.OfferedMonthlySalary,
            true, isRivalryAccept);
        return new CareerTransferOutcome(true, accepted, record, newsDraft);
    }

    // ---------------------------
    //
    // Empréstimo de jogador pelo usuário
    // ---------------------------

    public static CareerLoanOutcome SubmitLoanOffer(
        CareerDbContext db,
        LoanOffer offer,
        int attemptNumber = 1,
        DateTime? utcNow = null)
    {
        // Lends a player from an origin club to a borrower club for the rest of the current
        // season. The loan fee goes to the origin club, and WageSharePercent is stored on the
        // player.
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(offer);

        var now = NormalizeUtc(utcNow ?? DateTime.UtcNow);
        using var tx = db.Database.CurrentTransaction is null ? db.Database.BeginTransaction() : null;

        var metadata = db.CareerMetadata.SingleOrDefault(m => m.Id == 1)
            ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");

        if (metadata.Phase != CareerPhase.InSeason)
        {
            // Rejection built without any evaluation, so its numeric fields are fixed values and
            // both flags are false.
            var rej = new LoanEvaluationResult(false, TransferRejectionReason.ClubWindowClosed,
                $"Empréstimos não estão disponíveis na fase '{metadata.Phase}'.", 0, 70, false, false);
            return new CareerLoanOutcome(false, rej, null, null);
        }

        var season = db.Seasons.SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        var borrower = db.Clubs.Include(c => c.Players).SingleOrDefault(c => c.Id == offer.BorrowerClubId)
            ?? throw new InvalidOperationException($"Clube solicitante Id={offer.BorrowerClubId} não encontrado.");
        var origin = db.Clubs.Include(c => c.Players).SingleOrDefault(c => c.Id == offer.OriginClubId)
            ?? throw new InvalidOperationException($"Clube de origem Id={offer.OriginClubId} não encontrado.");
        var player = db.Players.SingleOrDefault(p => p.Id == offer.PlayerId)
            ?? throw new InvalidOperationException($"Jogador Id={offer.PlayerId} não encontrado.");

        // Preenche o ano de retorno do loan com base na temporada atual
        var offerWithSeason = offer with { LoanEndSeason = season.SeasonNumber };

        var borrowerSnapshot = ToClubSnapshot(borrower);
        var originSnapshot = ToClubSnapshot(origin);
        var playerSnapshot = ToPlayerSnapshot(player);
        var isRivalry = IsRivalryInDb(db, borrower.Id, origin.Id);
        // Starter status is checked on the origin club's squad, because losing a starter affects
        // whether the loan is accepted.
        var isCoreStarter = AiClubService.IdentifyStarterIds(originSnapshot).Contains(player.Id);

        var evaluation = TransferMarketService.EvaluateLoanOffer(
            offerWithSeason, borrowerSnapshot, originSnapshot, playerSnapshot,
            season.SeasonNumber,
            CareerTransferService.ResolveWindowRound(db, season.Id, metadata.CurrentRound),
            isRivalry, metadata.Difficulty, isCoreStarter, attemptNumber);

        // A rejected loan returns before any balance or player change, so nothing is saved.
        if (!evaluation.Accepted)
            return new CareerLoanOutcome(false, evaluation, null, null);

        // Executa o empréstimo: taxa cobrada, jogador troca de clube, retenção salarial
        origin.Balance = origin.Balance + offerWithSeason.LoanFee;
        borrower.Balance = borrower.Balance - offerWithSeason.LoanFee;

        // Remove jogador do clube de origem e anexa ao borrower
        origin.Players.Remove(player);
        ClearSetPieceTakerIfMatched(origin, player.Id);
        if (offerWithSeason.LoanFee > 0)
        {
            // Same sign convention as ApplyTransferEntities: the club receiving money gets a
            // positive TransferOut row, and the paying club gets a negative TransferIn row.
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id, RoundNumber = metadata.CurrentRound,
                ClubId = origin.Id, Category = FinancialCategory.TransferOut,
                Amount = offerWithSeason.LoanFee, Description = $"Taxa de empréstimo de {player.Name} ao {borrower.ShortName}",
                CreatedAtUtc = now
            });
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id, RoundNumber = metadata.CurrentRound,
                ClubId = borrower.Id, Category = FinancialCategory.TransferIn,
                Amount = -offerWithSeason.LoanFee, Description = $"Empréstimo de {player.Name} do {origin.ShortName}",
                CreatedAtUtc = now
            });
        }

        // Marca campos de loan no jogador
        player.ClubId = borrower.Id;
        // Both the foreign key and the navigation are set so the tracked graph and the saved
        // column agree before SaveChanges.
        player.Club = borrower;
        player.LoanOriginClubId = origin.Id;
        player.LoanOriginClub = origin;
        // The loan ends in the current season, matching the LoanEndSeason set on the offer before
        // evaluation.
        player.LoanEndSeason = season.SeasonNumber;
        player.LoanWageSharePercent = offerWithSeason.WageSharePercent;
        player.IsListedForSale = false;
        // Clearing the lineup slot keeps the player out of the origin club's XI, and the borrower
        // must pick him again.
        player.LineupSlot = null;

        // The Contains check stops a second add when fix-up has already put the player into
        // borrower.Players.
        if (!borrower.Players.Contains(player))
            borrower.Players.Add(player);

        // The transfer row stores the player's current salary, since a loan leaves MonthlySalary
        // unchanged.
        db.TransferRecords.Add(new TransferRecordEntity
        {
            SeasonId = season.Id, RoundNumber = metadata.CurrentRound,
            PlayerId = player.Id, FromClubId = origin.Id, ToClubId = borrower.Id,
            Fee = offerWithSeason.LoanFee, MonthlySalary = player.MonthlySalary,
            Kind = TransferKind.Loan
        });

        // Unlike permanent moves, the record carries the player's stored MarketValue rather than a
        // newly computed fair value, and keeps the existing contract end.
        var loanRecord = new ExecutedTransferRecord(
            season.SeasonNumber, metadata.CurrentRound,
            player.Id, player.Name, player.PrimaryPosition, player.Overall,
            origin.Id, origin.ShortName, borrower.Id, borrower.ShortName,
            offerWithSeason.LoanFee, player.MonthlySalary, player.ContractEndSeason,
            player.MarketValue, TransferKind.Loan,
            LoanOriginClubId: origin.Id, LoanEndSeason: season.SeasonNumber,
            LoanWageSharePercent: offerWithSeason.WageSharePercent);

        var news = TransferMarketService.BuildLoanNews(loanRecord);
        db.NewsItems.Add(new NewsItemEntity
        {
            SeasonId = season.Id, RoundNumber = metadata.CurrentRound,
            Category = news.Category, Headline = news.Headline, Body = news.Body,
            RelatedClubId = news.RelatedClubId, RelatedPlayerId = news.RelatedPlayerId,
            IsRead = false, CreatedAtUtc = now
        });

        metadata.LastSavedAtUtc = now;
        db.SaveChanges();
        tx?.Commit();

        return new CareerLoanOutcome(true, evaluation, loanRecord, news);
    }

    // ---------------------------
    //
    // Contraproposta do usuário a uma oferta recebida
    // ---------------------------

    public static CareerIncomingCounterOutcome CounterIncomingOffer(
        CareerDbContext db,
        IncomingTransferOffer incomingOffer,
        long counterFee,
        int attemptNumber = 1,
        DateTime? utcNow = null)
    {
        // Answers an AI bid for the user's player with a different fee. When the evaluator
        // accepts, the transfer is carried out at the fee it returns, with the original bid's
        // salary and contract length.
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(incomingOffer);

        var now = NormalizeUtc(utcNow ?? DateTime.UtcNow);
        using var tx = db.Database.CurrentTransaction is null ? db.Database.BeginTransaction() : null;

        var metadata = db.CareerMetadata.SingleOrDefault(m => m.Id == 1)
            ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");

        if (metadata.Phase != CareerPhase.InSeason)
        {
            // Rejection for a closed phase, built without evaluation, so its amounts are zero.
            var rej = new IncomingCounterEvaluationResult(false, true, 0, 0, 0,
                TransferRejectionReason.ClubWindowClosed,
                $"Negociações não estão disponíveis na fase '{metadata.Phase}'.");
            return new CareerIncomingCounterOutcome(false, rej, null, null);
        }

        var season = db.Seasons.SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        var buyerClub = db.Clubs.Include(c => c.Players).SingleOrDefault(c => c.Id == incomingOffer.BuyerClubId)
            ?? throw new InvalidOperationException($"Clube comprador Id={incomingOffer.BuyerClubId} não encontrado.");
        var sellerClub = db.Clubs.Include(c => c.Players).SingleOrDefault(c => c.Id == incomingOffer.SellerClubId)
            ?? throw new InvalidOperationException($"Clube vendedor Id={incomingOffer.SellerClubId} não encontrado.");
        var player = db.Players.SingleOrDefault(p => p.Id == incomingOffer.PlayerId)
            ?? throw new InvalidOperationException($"Jogador Id={incomingOffer.PlayerId} não encontrado.");

        var buyerSnapshot = ToClubSnapshot(buyerClub);
        var sellerSnapshot = ToClubSnapshot(sellerClub);
        var playerSnapshot = ToPlayerSnapshot(player);

        // The attempt number and difficulty are passed through, so repeated counters on the same
        // bid can be judged differently.
        var result = TransferMarketService.EvaluateIncomingCounterOffer(
            incomingOffer, counterFee,
            buyerSnapshot, sellerSnapshot, playerSnapshot,
            season.SeasonNumber,
            CareerTransferService.ResolveWindowRound(db, season.Id, metadata.CurrentRound),
            metadata.Difficulty, attemptNumber);

        // A refused counter returns the evaluation only, and no entity changes.
        if (!result.Accepted)
            return new CareerIncomingCounterOutcome(false, result, null, null);

        // Fair value is only computed once the counter is accepted, for the record passed to
        // ApplyTransferEntities.
        var fairValue = TransferMarketService.CalculateFairMarketValue(playerSnapshot, season.SeasonNumber);
        // The fee comes from result.AcceptedOrCounterFee, the amount the evaluator settled on,
        // which may differ from both the original bid and counterFee.
        var record = ApplyTransferEntities(db, season, metadata.CurrentRound, buyerClub, sellerClub, player,
            result.AcceptedOrCounterFee, incomingOffer.OfferedMonthlySalary,
            incomingOffer.ContractSeasons, fairValue, now, out var newsDraft);

        metadata.LastSavedAtUtc = now;
        db.SaveChanges();
        tx?.Commit();

        return new CareerIncomingCounterOutcome(true, result, record, newsDraft);
    }

    // ---------------------------
    //
    // Renovação durante a temporada
    // ---------------------------

    public static CareerContractRenewalOutcome SubmitContractRenewal(
        CareerDbContext db,
        ContractRenewalOffer offer,
        int attemptNumber = 1,
        DateTime? utcNow = null)
    {
        // Renews a player's contract during the season with a new salary and length, and publishes
        // a renewal news item when the player accepts.
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(offer);

        var now = NormalizeUtc(utcNow ?? DateTime.UtcNow);
        using var tx = db.Database.CurrentTransaction is null ? db.Database.BeginTransaction() : null;

        var metadata = db.CareerMetadata.SingleOrDefault(m => m.Id == 1)
            ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");

        if (metadata.Phase != CareerPhase.InSeason)
        {
            // Rejection for a closed phase. Its last three numbers are fixed values because no
            // evaluation ran.
            var rej = new ContractRenewalEvaluationResult(
                false, TransferRejectionReason.ClubWindowClosed,
                $"Renovações durante a temporada não estão disponíveis na fase '{metadata.Phase}'.",
                0, 1, 3);
            return new CareerContractRenewalOutcome(false, rej, null, null, null);
        }

        var season = db.Seasons.SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        // The club is loaded without its players because it is only used for the news item's Id
        // and short name.
        var club = db.Clubs.SingleOrDefault(c => c.Id == offer.ClubId)
            ?? throw new InvalidOperationException($"Clube Id={offer.ClubId} não encontrado.");
        var player = db.Players.SingleOrDefault(p => p.Id == offer.PlayerId)
            ?? throw new InvalidOperationException($"Jogador Id={offer.PlayerId} não encontrado.");

        var playerSnapshot = ToPlayerSnapshot(player);
        // The evaluation only sees the player snapshot and the offer, so the club's finances play
        // no part in the decision.
        var evaluation = TransferMarketService.EvaluateContractRenewal(
            offer, playerSnapshot, season.SeasonNumber, metadata.Difficulty, attemptNumber);

        if (!evaluation.Accepted)
            return new CareerContractRenewalOutcome(false, evaluation, null, null, null);

        // Executa a renovação: atualiza salário e duração do contrato
        int newEndSeason = season.SeasonNumber + offer.NewContractSeasons - 1;
        // The current season counts as the first contract season: in season 3 a 2-season renewal
        // ends in season 4, and a 1-season renewal ends this season.
        player.MonthlySalary = offer.OfferedMonthlySalary;
        player.ContractEndSeason = newEndSeason;
        // Market value is recomputed with the new end season because contract length is one of the
        // valuation inputs.
        player.MarketValue = TransferMarketService.CalculateFairMarketValue(
            player.Overall, player.Age, player.Potential, season.SeasonNumber, newEndSeason);
        // Morale rises by 5 and is clamped to 10–100, so 97 becomes 100 and 3 becomes 10.
        player.Morale = Math.Clamp(player.Morale + 5.0, 10.0, 100.0);

        var news = TransferMarketService.BuildRenewalNews(
            metadata.CurrentRound, club.Id, club.ShortName,
            player.Id, player.Name, player.PrimaryPosition,
            offer.OfferedMonthlySalary, newEndSeason);

        db.NewsItems.Add(new NewsItemEntity
        {
            SeasonId = season.Id, RoundNumber = metadata.CurrentRound,
            Category = news.Category, Headline = news.Headline, Body = news.Body,
            RelatedClubId = news.RelatedClubId, RelatedPlayerId = news.RelatedPlayerId,
            IsRead = false, CreatedAtUtc = now
        });

        metadata.LastSavedAtUtc = now;
        db.SaveChanges();
        tx?.Commit();

        // Returns the agreed salary and computed end season so the caller can show them without
        // reloading the player.
        return new CareerContractRenewalOutcome(true, evaluation,
            offer.OfferedMonthlySalary, newEndSeason, news);
    }

    // ---------------------------
    //
    // Ofertas espontâneas de IA para o jogador do usuário
    // ---------------------------

    /// <summary>
    /// Gera as ofertas espontâneas de clubes IA para o jogador do usuário.
    /// </summary>
    public static IReadOnlyList<IncomingTransferOffer> GetIncomingOffersForPlayerClub(CareerDbContext db)
    {
        // Read-only: every query uses AsNoTracking and nothing is saved. If metadata is missing or
        // the phase is not InSeason, it returns an empty list instead of throwing.
        ArgumentNullException.ThrowIfNull(db);

        var metadata = db.CareerMetadata.AsNoTracking().SingleOrDefault(m => m.Id == 1);
        if (metadata is null || metadata.Phase != CareerPhase.InSeason)
            return [];

        // Clubs are ordered by Id and materialised before mapping, so the snapshot conversion runs
        // in memory and the generator, which also gets the career seed, sees the same club order
        // on every call.
        var allClubs = db.Clubs.AsNoTracking().Include(c => c.Players).OrderBy(c => c.Id)
            .ToList().Select(ToClubSnapshot).ToList();

        // Rivalries are passed as (ClubAId, ClubBId) pairs exactly as stored, with no reordering
        // here.
        var rivalries = db.ClubRivalries.AsNoTracking()
            .Select(r => new ValueTuple<int, int>(r.ClubAId, r.ClubBId))
            .ToHashSet();

        var season = db.Seasons.AsNoTracking()
            .Where(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            .Select(s => (int?)s.Id)
            .SingleOrDefault();
        // If the current season row is missing, the window round is null and the generator gets no
        // league round.
        int? windowRound = season is null ? null : ResolveWindowRound(db, season.Value, metadata.CurrentRound);

        return AiClubService.GenerateIncomingOffersForPlayerClub(
            allClubs, rivalries,
            metadata.CurrentSeasonNumber,
            metadata.CurrentRound,
            metadata.Difficulty,
            metadata.CareerSeed,
            windowLeagueRound: windowRound);
    }

    // ---------------------------
    //
    // Rodada de mercado da IA
    // ---------------------------

    /// <summary>
    /// Retorna a rodada de liga correspondente à rodada atual na jornada mista.
    /// </summary>
    public static int ResolveWindowRound(CareerDbContext db, int seasonId, int calendarRound)
    {
        // Maps a calendar round, which may include cup rounds, to the league round used by window
        // checks. It finds the distinct round numbers that have league fixtures in the season and
        // passes them to TransferMarketService.ResolveLeagueRound.
        ArgumentNullException.ThrowIfNull(db);

        var leagueRounds = db.Fixtures.AsNoTracking()
            .Where(f => f.SeasonId == seasonId && f.Competition.Type == CompetitionType.League)
            .Select(f => f.RoundNumber)
            .Distinct()
            .ToList();

        return TransferMarketService.ResolveLeagueRound(calendarRound, leagueRounds);
    }

    /// <summary>
    /// Executa a rodada de mercado da IA no pipeline de avanço de rodada.
    /// Carrega clubes em memória (já rastreados pelo EF) para evitar
    /// múltiplas instâncias do mesmo jogador no mesmo contexto.
    /// </summary>
    public static AiMarketRoundResult ExecuteAiMarketRoundInTransaction(
        CareerDbContext db,
        SeasonEntity season,
        int roundNumber,
        DifficultyLevel difficulty,
        ulong careerSeed,
        IReadOnlyList<ClubEntity> loadedClubs,
        IReadOnlySet<(int, int)> rivalries,
        DateTime utcNow,
        int? windowLeagueRound = null)
    {
        // Runs one AI market round on entities that are already tracked. It changes listings,
        // balances and squads and adds rows, but calls no SaveChanges, so the caller must save
        // inside its own transaction.
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(season);
        ArgumentNullException.ThrowIfNull(loadedClubs);
        ArgumentNullException.ThrowIfNull(rivalries);

        // A caller that has already resolved the league round can pass it in and skip the fixtures
        // query.
        int windowRound = windowLeagueRound ?? ResolveWindowRound(db, season.Id, roundNumber);
        // When both the club window and the free-agent signing window are closed, an empty result
        // is returned and nothing is changed.
        if (!TransferMarketService.IsClubTransferWindowOpen(windowRound) &&
            !TransferMarketService.IsFreeAgentSigningOpen(windowRound))
        {
            return new AiMarketRoundResult(
                season.SeasonNumber, roundNumber,
                [], [],
                new Dictionary<int, bool>(), []);
        }

        // Mapeia IDs para objetos gerenciados pelo EF (sem nova instância do DB)
        var clubsDict = loadedClubs.ToDictionary(c => c.Id);
        // Free agents are players with no club who are not retired, ordered by Id. These are
        // tracked instances, so signing one changes the same object the context will save.
        var freeAgents = db.Players
            .Where(p => p.ClubId == null && !p.IsRetired)
            .OrderBy(p => p.Id)
            .ToList();

        // Snapshots are ordered by Id so the seeded simulation receives the same input order on
        // every call.
        var allClubSnapshots = loadedClubs.OrderBy(c => c.Id).Select(ToClubSnapshot).ToList();
        var allPlayerSnapshots = freeAgents.Select(ToPlayerSnapshot).ToList();

        var result = AiClubService.SimulateAiMarketRound(
            allClubSnapshots,
            allPlayerSnapshots,
            rivalries,
            season.SeasonNumber,
            roundNumber,
            difficulty,
            careerSeed,
            windowRound);

        // Reflete mudanças de IsListedForSale nos objetos gerenciados pelo EF
        var playersDict = loadedClubs
            .SelectMany(c => c.Players)
            .Concat(freeAgents)
            .ToDictionary(p => p.Id);

        // Listing changes for Ids not in the lookup are silently skipped.
        foreach (var (playerId, listed) in result.UpdatedSaleListings)
        {
            if (playersDict.TryGetValue(playerId, out var p))
                p.IsListedForSale = listed;
        }

        // Aplica transferências via os objetos gerenciados (Club e Player embutidos no DbSet)
        foreach (var transfer in result.CompletedTransfers)
        {
            // The clubs dictionary indexer throws if the simulation names a club missing from
            // loadedClubs, and so does the player lookup below.
            var newClub = clubsDict[transfer.ToClubId];
            var fromClub = transfer.FromClubId is not null ? clubsDict[transfer.FromClubId.Value] : null;
            var player = playersDict[transfer.PlayerId];
            // Turns the simulated end season back into a length for ApplyTransferEntities: with
            // end 5 in season 3 the length is 3, and ApplyTransferEntities gives 3+3-1 = 5 again.
            // An end before the current season is raised to a length of 1.
            int contractSeasons = Math.Max(1, transfer.ContractEndSeason - season.SeasonNumber + 1);

            // The news draft is discarded, but ApplyTransferEntities has already added the news
            // row to the context.
            ApplyTransferEntities(db, season, roundNumber, newClub, fromClub, player,
                transfer.Fee, transfer.MonthlySalary, contractSeasons,
                transfer.FairValueAtTransfer, utcNow, out _);
        }

        return result;
    }

    // ---------------------------
    //
    // Helpers privados
    // ---------------------------

    private static ExecutedTransferRecord ApplyTransferEntities(
        CareerDbContext db,
        SeasonEntity season,
        int roundNumber,
        ClubEntity buyer,
        ClubEntity? seller,
        PlayerEntity player,
        long fee,
        long monthlySalary,
        int contractSeasons,
        long fairValue,
        DateTime utcNow,
        out NewsDraft newsDraft)
    {
        // End season counts the current season as the first: 2 seasons from season 4 ends in 5.
        int contractEndSeason = season.SeasonNumber + contractSeasons - 1;
        // The player's stored market value is recomputed from the new contract, while the record
        // below carries the fairValue argument instead.
        long newMarketValue = TransferMarketService.CalculateFairMarketValue(
            player.Overall, player.Age, player.Potential,
            season.SeasonNumber, contractEndSeason);

        // Atualiza saldos e registros financeiros
        if (seller is not null)
        {
            // The seller gets the fee whatever its sign, but a finance row is only written for a
            // positive fee.
            seller.Balance += fee;
            // Removing the player from the seller's squad before clearing set-piece roles leaves
            // no role pointing at someone who has left the squad.
            seller.Players.Remove(player);
            ClearSetPieceTakerIfMatched(seller, player.Id);
            if (fee > 0)
            {
                db.FinancialTransactions.Add(new FinancialTransactionEntity
                {
                    SeasonId = season.Id,
                    RoundNumber = roundNumber,
                    ClubId = seller.Id,
                    Category = FinancialCategory.TransferOut,
                    Amount = fee,
                    Description = $"Venda de {player.Name} para {buyer.ShortName}",
                    CreatedAtUtc = utcNow
                });
            }
        }

        // The buyer always pays the fee, including for a free agent, where the money goes to no
        // club.
        buyer.Balance -= fee;
        if (fee > 0)
        {
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id,
                RoundNumber = roundNumber,
                ClubId = buyer.Id,
                Category = FinancialCategory.TransferIn,
                Amount = -fee,
                Description = seller is null
                    ? $"Contratação de {player.Name} (livre)"
                    : $"Compra de {player.Name} do {seller.ShortName}",
                CreatedAtUtc = utcNow
            });
        }

        // Atualiza jogador: novo clube, contrato, salário
        player.ClubId = buyer.Id;
        // Setting both ClubId and the navigation keeps the in-memory graph consistent for later
        // steps in the same context, such as the next AI transfer.
        player.Club = buyer;
        player.MonthlySalary = monthlySalary;
        player.ContractEndSeason = contractEndSeason;
        player.MarketValue = newMarketValue;
        player.IsListedForSale = false;
        player.LineupSlot = null; // retirar do XI do clube antigo

        // The Contains check avoids adding twice when relationship fix-up has already placed the
        // player in buyer.Players.
        if (!buyer.Players.Contains(player))
            buyer.Players.Add(player);

        // Registra registro de transferência no banco
        db.TransferRecords.Add(new TransferRecordEntity
        {
            SeasonId = season.Id,
            RoundNumber = roundNumber,
            PlayerId = player.Id,
            FromClubId = seller?.Id,
            ToClubId = buyer.Id,
            Fee = fee,
            MonthlySalary = monthlySalary,
            Kind = seller is null ? TransferKind.FreeAgent : TransferKind.Permanent
        });

        // Kind is FreeAgent when there is no seller and Permanent otherwise, matching the transfer
        // row written above.
        var record = new ExecutedTransferRecord(
            season.SeasonNumber, roundNumber, player.Id, player.Name,
            player.PrimaryPosition, player.Overall,
            seller?.Id, seller?.ShortName, buyer.Id, buyer.ShortName,
            fee, monthlySalary, contractEndSeason, fairValue,
            seller is null ? TransferKind.FreeAgent : TransferKind.Permanent);

        // The same draft is returned to the caller and stored as an unread news row, so the UI can
        // show it at once without a reload.
        newsDraft = TransferMarketService.BuildTransferNews(record);
        db.NewsItems.Add(new NewsItemEntity
        {
            SeasonId = season.Id, RoundNumber = roundNumber,
            Category = newsDraft.Category, Headline = newsDraft.Headline,
            Body = newsDraft.Body, RelatedClubId = newsDraft.RelatedClubId,
            RelatedPlayerId = newsDraft.RelatedPlayerId, IsRead = false, CreatedAtUtc = utcNow
        });

        return record;
    }

    /// <summary>
    /// Clears each of the three set-piece roles on its own, and only where it points at the
    /// departing player.
    /// </summary>
    private static void ClearSetPieceTakerIfMatched(ClubEntity club, int departingPlayerId)
    {
        if (club.PenaltyTakerId == departingPlayerId)  club.PenaltyTakerId  = null;
        if (club.FreeKickTakerId == departingPlayerId) club.FreeKickTakerId = null;
        if (club.CornerTakerId == departingPlayerId)   club.CornerTakerId   = null;
    }

    /// <summary>
    /// Orders the pair so the lookup matches rows where ClubAId holds the smaller Id: clubs 9 and 4
    /// look up (4, 9).
    /// </summary>
    private static bool IsRivalryInDb(CareerDbContext db, int club1Id, int club2Id)
    {
        int a = Math.Min(club1Id, club2Id);
        int b = Math.Max(club1Id, club2Id);
        return db.ClubRivalries.Any(r => r.ClubAId == a && r.ClubBId == b);
    }

    /// <summary>
    /// The squad in the snapshot is whatever club.Players holds, which is why the callers load it
    /// with Include first.
    /// </summary>
    public static MarketClubSnapshot ToClubSnapshot(ClubEntity club) =>
        new(club.Id, club.Name, club.ShortName, club.Reputation, club.Balance,
            club.TargetSquadLevel, club.IsPlayerControlled, club.Formation,
            club.MonthlySponsorAmount, club.MonthlyTvRightsAmount,
            club.Players.Select(ToPlayerSnapshot).ToList());

    /// <summary>
    /// Only the first secondary position is kept, parsed from the comma-separated
    /// SecondaryPositions string.
    /// </summary>
    public static MarketPlayerSnapshot ToPlayerSnapshot(PlayerEntity player) =>
        new(player.Id, player.Name, player.Age, player.PrimaryPosition,
            ParseFirstSecondaryPosition(player.SecondaryPositions),
            player.Overall, player.Potential, player.ClubId,
            player.MonthlySalary, player.ContractEndSeason, player.MarketValue,
            player.IsListedForSale, player.IsRetired,
            player.Energy, player.Morale, player.SuspendedRounds, player.InjuryRounds,
            player.LineupSlot,
            player.LoanOriginClubId, player.LoanEndSeason, player.LoanWageSharePercent);

    /// <summary>
    /// Splits on commas, dropping empty entries and trimming, then tries only the first entry as a
    /// Position name, ignoring case. A blank string, or a first entry that doesn't parse, gives
    /// null.
    /// </summary>
    private static Position? ParseFirstSecondaryPosition(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var first = raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault();
        return first is not null && Enum.TryParse<Position>(first, true, out var p) ? p : null;
    }

    /// <summary>
    /// A Utc value is kept as it is. Local and Unspecified values go through ToUniversalTime, which
    /// treats Unspecified as local time.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime value) =>
        value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
}
