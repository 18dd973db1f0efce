/*
 * Evaluates transfers, loans, counter-offers and contract renewals between clubs, working only on
 * player and club snapshots and returning result objects rather than changing state. Each
 * evaluation method first derives the figures it will report (fair value, minimum fee or salary,
 * loan terms), then runs a validator whose first failing check becomes the result, and then
 * compares the offer with those minimums. When an offer falls short but not too far short and
 * negotiation rounds remain, a counter-offer is attached. Pricing combines fee multipliers for the
 * player's status, the seller's cash runway and squad depth, rivalry and difficulty. The news
 * builders turn finished deals into length-limited news drafts.
 */
using FenlaNia.Core.Finance;
using FenlaNia.Core.News;

namespace FenlaNia.Core.Market;

/// <summary>
/// Serviço de mercado de transferências de atletas entre clubes.
/// Opera no nível de snapshots.
/// </summary>
public static class TransferMarketService
{
    /// <summary>
    /// Converte o número de rodada do calendário em rodada do campeonato.
    /// </summary>
    /// <param name="calendarRound">Rodada no calendário do ano.</param>
    /// <param name="leagueCalendarRounds">Rodadas do calendário que são jogos de liga.</param>
    /// <returns>Rodada correspondente no campeonato (1 a N).</returns>
    public static int ResolveLeagueRound(int calendarRound, IReadOnlyCollection<int> leagueCalendarRounds)
    {
        // A null collection throws, while an empty one is treated as a calendar made only of
        // league rounds.
        ArgumentNullException.ThrowIfNull(leagueCalendarRounds);
        // With no league rounds to map against, the calendar round is returned as the league round
        // unchanged.
        if (leagueCalendarRounds.Count == 0)
        {
            return calendarRound;
        }

        // Counts the league rounds that fall strictly before the given calendar round, so the
        // result is the league round being played or the next one. Example: league rounds {2, 4,
        // 6} and calendar round 5 give 2 earlier rounds, so 3 is returned.
        int leagueOnlyCount = leagueCalendarRounds.Count(r => r < calendarRound);
        return leagueOnlyCount + 1;
    }

    /// <summary>Janela de transferências entre clubes aberta até a rodada 18.</summary>
    public static bool IsClubTransferWindowOpen(int leagueRound) => leagueRound >= 1 && leagueRound <= 18;

    /// <summary>Contratação de jogadores livres ainda permitida até a rodada 30.</summary>
    public static bool IsFreeAgentSigningOpen(int leagueRound) => leagueRound >= 1 && leagueRound <= 30;

    /// <summary>
    /// Combines the two windows: clubs may trade in league rounds 1 to 18, free agents may sign in
    /// rounds 1 to 30, and a round of zero or below closes both. The status text picks the first
    /// state that applies, in that order.
    /// </summary>
    public static TransferWindowStatus GetWindowStatus(int leagueRound)
    {
        bool clubOpen = IsClubTransferWindowOpen(leagueRound);
        bool freeAgentOpen = IsFreeAgentSigningOpen(leagueRound);

        // Round 10 gives the open text, round 25 gives the free-agents-only text, and round 31
        // gives the closed text.
        string status = clubOpen
            ? $"Janela aberta (até R{18})"
            : freeAgentOpen
                ? $"Janela fechada • Somente livres (até R{30})"
                : "Mercado fechado (reabre na próxima temporada)";

        return new TransferWindowStatus(
            leagueRound,
            clubOpen,
            freeAgentOpen,
            status,
            null);
    }

    /// <summary>
    /// Calcula o valor justo de um atleta, delegando para o FinancialEngine.
    /// </summary>
    public static long CalculateFairMarketValue(int overall, int age, int potential, int currentSeasonNumber, int contractEndSeason)
    {
        // Counts the current season as a remaining year and never reports fewer than one. Example:
        // season 3 with a contract ending in season 5 gives 3 years; a contract that ended in
        // season 2 still gives 1.
        int remainingYears = Math.Max(1, contractEndSeason - currentSeasonNumber + 1);
        return FinancialEngine.CalculateMarketValue(overall, age, potential, remainingYears);
    }

    /// <summary>
    /// Snapshot overload that reads overall, age, potential and contract end from the player and
    /// forwards them.
    /// </summary>
    public static long CalculateFairMarketValue(MarketPlayerSnapshot player, int currentSeasonNumber)
    {
        ArgumentNullException.ThrowIfNull(player);
        return CalculateFairMarketValue(player.Overall, player.Age, player.Potential, currentSeasonNumber, player.ContractEndSeason);
    }

    /// <summary>
    /// Calcula o salário mensal base esperado para um atleta, delegando para o FinancialEngine.
    /// </summary>
    public static long CalculateExpectedSalary(int overall, int age, bool isBuyerPlayerControlled, DifficultyLevel difficulty)
    {
        // The flag for a player-controlled buyer and the difficulty are forwarded unchanged, so
        // any difficulty effect on salary happens inside the financial engine.
        return FinancialEngine.CalculateMonthlySalary(overall, age, isBuyerPlayerControlled, difficulty);
    }

    /// <summary>
    /// Computes the lowest monthly salary the player accepts from this buyer. The result is a whole
    /// thousand and never below 15,000.
    /// </summary>
    public static long CalculateMinimumAcceptableSalary(MarketPlayerSnapshot player, MarketClubSnapshot buyer, bool isFreeAgent, DifficultyLevel difficulty)
    {
        ArgumentNullException.ThrowIfNull(player);
        ArgumentNullException.ThrowIfNull(buyer);

        // The base salary depends on whether the buyer is player-controlled, so the same player
        // can ask different amounts from different clubs.
        long baseExpected = CalculateExpectedSalary(player.Overall, player.Age, buyer.IsPlayerControlled, difficulty);

        // Jogadores livres aceitam ~10% abaixo do salário base esperado.
        // Jogadores sob contrato exigem no mínimo ~95% do salário atual.
        long minimum = isFreeAgent
            ? (long)Math.Round(baseExpected * 0.90, MidpointRounding.AwayFromZero)
            : Math.Max(baseExpected, (long)Math.Round(player.MonthlySalary * 0.95, MidpointRounding.AwayFromZero));

        // Easy difficulty gives player-controlled buyers a further 8% off after the free-agent or
        // current-salary rule. Example: a base of 40,000 for a free agent gives 36,000, then
        // 33,120, which rounds to 33,000.
        if (buyer.IsPlayerControlled && difficulty == DifficultyLevel.Easy)
        {
            minimum = (long)Math.Round(minimum * 0.92, MidpointRounding.AwayFromZero);
        }

        // The 15,000 floor is applied after rounding, so a tiny computed minimum is raised to that
        // value.
        return Math.Max(15_000L, RoundToNearestThousand(minimum));
    }

    /// <summary>
    /// Checks in a fixed order and returns the first failure, so a maintainer who reorders the
    /// checks changes which reason the caller sees. A null seller means a free-agent signing; any
    /// other seller means a club-to-club transfer. It checks rules only, never price.
    /// </summary>
    public static TransferValidationResult ValidateTransfer(
        TransferOffer offer,
        MarketClubSnapshot buyer,
        MarketClubSnapshot? seller,
        MarketPlayerSnapshot player,
        int roundNumber)
    {
        ArgumentNullException.ThrowIfNull(offer);
        ArgumentNullException.ThrowIfNull(buyer);
        ArgumentNullException.ThrowIfNull(player);

        // Retirement and loan status are checked before anything about the offer, so these reasons
        // take priority over invalid terms.
        if (player.IsRetired)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.PlayerRetired, $"{player.Name} está aposentado e não pode ser negociado.");
        }

        if (player.IsOnLoan)
        {
            return TransferValidationResult.Fail(
                TransferRejectionReason.PlayerOnLoan,
                $"{player.Name} está emprestado nesta temporada e não pode ser transferido até retornar ao clube de origem.");
        }

        // Contracts of 1 to 5 seasons are accepted; 0, negative or 6 and more fail here.
        if (offer.ContractSeasons < 1 || offer.ContractSeasons > 5)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.InvalidContractLength, $"Duração do contrato deve ficar entre {1} e {5} temporadas.");
        }

        if (offer.OfferedMonthlySalary <= 0)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.InvalidSalary, "Salário mensal oferecido deve ser positivo.");
        }

        // Free-agent path: the later free-agent window applies, the player must have no club, and
        // the fee must be exactly zero.
        if (seller is null)
        {
            if (!IsFreeAgentSigningOpen(roundNumber))
            {
                return TransferValidationResult.Fail(TransferRejectionReason.FreeAgentWindowClosed, $"Contratação de jogadores livres encerrou na rodada {30}.");
            }

            if (player.ClubId is not null)
            {
                return TransferValidationResult.Fail(TransferRejectionReason.PlayerNotOwnedBySeller, $"{player.Name} possui contrato ativo e não é jogador livre.");
            }

            if (offer.OfferedFee != 0)
            {
                return TransferValidationResult.Fail(TransferRejectionReason.InvalidFee, "Jogadores livres são contratados sem taxa de transferência (R$ 0).");
            }
        }
        else
        {
            // Club path: the shorter club window applies, the clubs must differ, the player's club
            // must match the seller's id, and negative fees fail. A zero fee passes here.
            if (!IsClubTransferWindowOpen(roundNumber))
            {
                return TransferValidationResult.Fail(TransferRejectionReason.ClubWindowClosed, "A janela de transferências entre clubes está fechada (R1–R18).");
            }

            if (buyer.Id == seller.Id)
            {
                return TransferValidationResult.Fail(TransferRejectionReason.SameClub, "Um clube não pode negociar um atleta consigo mesmo.");
            }

            // A player without a club has a null id, which never equals the seller's id, so that
            // case also fails here.
            if (player.ClubId != seller.Id)
            {
                return TransferValidationResult.Fail(TransferRejectionReason.PlayerNotOwnedBySeller, $"{player.Name} não pertence ao clube vendedor informado.");
            }

            if (offer.OfferedFee < 0)
            {
                return TransferValidationResult.Fail(TransferRejectionReason.InvalidFee, "Valor da oferta não pode ser negativo.");
            }
        }

        // O comprador deve ter caixa para pagar a taxa de transferência.
        if (buyer.Balance < offer.OfferedFee)
        {
            // This cash check runs on both paths. On the free-agent path the fee is zero, so it
            // fails only when the buyer's balance is negative.
            return TransferValidationResult.Fail(TransferRejectionReason.InsufficientFunds, $"{buyer.ShortName} não possui caixa suficiente ({FinancialEngine.FormatCurrency(buyer.Balance)}) para pagar {FinancialEngine.FormatCurrency(offer.OfferedFee)}.");
        }

        // The buyer's size counts every non-retired snapshot in its player list; at 28 or more the
        // purchase fails, so the largest squad that can still buy has 27.
        int buyerSquadSize = buyer.Players.Count(p => !p.IsRetired);
        if (buyerSquadSize >= 28)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.BuyerSquadFull, $"{buyer.ShortName} já atingiu o limite máximo de {28} atletas no elenco.");
        }

        if (seller is not null)
        {
            var sellerActivePlayers = seller.Players.Where(p => !p.IsRetired).ToList();
            // The seller must keep at least 19 active players before a sale; at exactly 18 it is
            // refused.
            if (sellerActivePlayers.Count <= 18)
            {
                return TransferValidationResult.Fail(TransferRejectionReason.SellerSquadMinimumReached, $"{seller.ShortName} atingiu o mínimo de {18} atletas e não pode vender sem reposição.");
            }

            // A goalkeeper sale also needs at least 3 active goalkeepers at the seller, so 2
            // always remain.
            if (player.PrimaryPosition == Position.GOL)
            {
                int sellerGoalkeepers = sellerActivePlayers.Count(p => p.PrimaryPosition == Position.GOL);
                if (sellerGoalkeepers <= 2)
                {
                    return TransferValidationResult.Fail(TransferRejectionReason.SellerGoalkeeperMinimumReached, $"{seller.ShortName} possui apenas {sellerGoalkeepers} goleiros (mínimo permitido: {2}).");
                }
            }
        }

        return TransferValidationResult.Ok();
    }

    /// <summary>
    /// Runs a full negotiation round for a purchase or a free-agent signing. After the attempt
    /// limit and the validator, it checks in order the fee, the player's willingness to join and
    /// the salary. A fee or salary shortfall may carry a counter-offer. attemptNumber starts at 1,
    /// and rounds 1 and 2 can still produce counters.
    /// </summary>
    public static OfferEvaluationResult EvaluateOffer(
        TransferOffer offer,
        MarketClubSnapshot buyer,
        MarketClubSnapshot? seller,
        MarketPlayerSnapshot player,
        int currentSeasonNumber,
        int roundNumber,
        bool isRivalry,
        DifficultyLevel difficulty,
        bool isPlayerStarter,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(offer);
        ArgumentNullException.ThrowIfNull(buyer);
        ArgumentNullException.ThrowIfNull(player);

        // A null seller marks a free-agent signing throughout this method.
        bool isFreeAgent = seller is null;
        // Free agents have no fee, so no fair value is computed for them and 0 is reported.
        long fairValue = isFreeAgent ? 0 : CalculateFairMarketValue(player, currentSeasonNumber);
        long minimumAcceptableSalary = CalculateMinimumAcceptableSalary(player, buyer, isFreeAgent, difficulty);

        // From the fourth attempt onward the negotiation is reported as broken down before any
        // validation. The figures are still computed so the caller can show them.
        if (attemptNumber > 3)
        {
            return new OfferEvaluationResult(
                false,
                TransferRejectionReason.NegotiationBrokenDown,
                $"As negociações por {player.Name} foram encerradas após {3} rodadas sem acordo.",
                fairValue, fairValue, minimumAcceptableSalary, false, isRivalry, null);
        }

        // Validation failures return without a counter-offer and with the willingness flag false.
        TransferValidationResult initialValidation = ValidateTransfer(offer, buyer, seller, player, roundNumber);
        if (!initialValidation.IsValid)
        {
            return new OfferEvaluationResult(false, initialValidation.Reason, initialValidation.Message, fairValue, fairValue, minimumAcceptableSalary, false, isRivalry);
        }

        // Needs a non-null seller, which the free-agent branch guarantees by returning 0.
        long minimumAcceptableFee = isFreeAgent ? 0 : CalculateMinimumAcceptableFee(player, seller!, fairValue, isPlayerStarter, isRivalry, buyer.IsPlayerControlled, difficulty);
        // Attempt 1 leaves 2 rounds, attempt 2 leaves 1, and attempt 3 or later leaves none, so no
        // counter is possible.
        int attemptsLeft = Math.Max(0, 3 - attemptNumber);

        // The fee is judged before the player's opinion of the buyer, so a low bid is reported as
        // FeeTooLow even when the player would also refuse the club.
        if (!isFreeAgent && offer.OfferedFee < minimumAcceptableFee)
        {
            string rivalFeeNote = isRivalry ? " (clube rival exige +20%)" : string.Empty;
            bool playerWillingToJoinAtMinimumFee = IsPlayerWillingToJoin(player, buyer, seller, isPlayerStarter, difficulty);
            TransferCounterOffer? counter = null;
            // Bids below 60% of the minimum fee get a plain refusal. Example: a minimum of
            // 1,000,000 sets the floor at 600,000.
            long counterFloor = (long)Math.Floor(minimumAcceptableFee * 0.60);

            // A counter also needs the player to be willing at the minimum fee, so the seller does
            // not propose a deal the player would then refuse.
            if (attemptsLeft > 0 && playerWillingToJoinAtMinimumFee && offer.OfferedFee >= counterFloor)
            {
                double sellerFinancialContext = CalculateSellerFinancialMultiplier(seller!);
                // Only the first counter adds a premium, chosen by the seller's financial
                // multiplier: 1.00 adds 5%, 0.94 up to below 1.00 adds 3%, and anything lower adds
                // nothing. Example: a minimum of 1,000,000 for a seller with a healthy balance
                // gives a counter of 1,050,000.
                double counterFeeMultiplier = attemptNumber == 1
                    ? sellerFinancialContext >= 1.00 ? 1.05 : sellerFinancialContext >= 0.94 ? 1.03 : 1.00
                    : 1.00;
                // Rounding to ten thousand could drop below the minimum, so the larger of the two
                // is kept.
                long counterFee = Math.Max(minimumAcceptableFee, RoundToNearestTenThousand(minimumAcceptableFee * counterFeeMultiplier));
                long counterSalary = Math.Max(offer.OfferedMonthlySalary, minimumAcceptableSalary);
                // A counter above the buyer's cash is still issued; it is only flagged and
                // explained in the note.
                bool counterExceedsCash = counterFee > buyer.Balance;
                string counterExceedsNote = counterExceedsCash
                    ? $"{seller!.ShortName} pede {FinancialEngine.FormatCurrency(counterFee)} por {player.Name}, valor acima do caixa atual ({FinancialEngine.FormatCurrency(buyer.Balance)})."
                    : $"{seller!.ShortName} enviou contraproposta: {FinancialEngine.FormatCurrency(counterFee)} + salário de {FinancialEngine.FormatCurrency(counterSalary)}/mês.";

                counter = new TransferCounterOffer(counterFee, counterSalary, offer.ContractSeasons, attemptsLeft, counterExceedsCash, counterExceedsNote);
            }

            return new OfferEvaluationResult(
                false,
                TransferRejectionReason.FeeTooLow,
                $"{seller!.ShortName} recusou a proposta de {FinancialEngine.FormatCurrency(offer.OfferedFee)} por {player.Name}{rivalFeeNote}.",
                fairValue, minimumAcceptableFee, minimumAcceptableSalary, playerWillingToJoinAtMinimumFee, isRivalry, counter);
        }

        // Reached only when the fee is acceptable or the deal is a free agent; the same rule was
        // checked earlier only to decide on a fee counter.
        if (!IsPlayerWillingToJoin(player, buyer, seller, isPlayerStarter, difficulty))
        {
            return new OfferEvaluationResult(false, TransferRejectionReason.PlayerRefusedClub, $"{player.Name} recusou a transferência por considerar a reputação do {buyer.ShortName} abaixo do seu momento atual.", fairValue, minimumAcceptableFee, minimumAcceptableSalary, false, isRivalry);
        }

        // The salary check comes last, so a failure here reports the player as willing to join.
        if (offer.OfferedMonthlySalary < minimumAcceptableSalary)
        {
            TransferCounterOffer? counter = null;
            // Salary counters need at least 70% of the minimum salary. Example: a minimum of
            // 50,000 sets the floor at 35,000.
            long counterSalaryFloor = (long)Math.Floor(minimumAcceptableSalary * 0.70);

            if (attemptsLeft > 0 && offer.OfferedMonthlySalary >= counterSalaryFloor)
            {
                // A salary counter keeps the offered fee, which has already passed the fee check,
                // and asks only for the minimum salary.
                long counterFee = isFreeAgent ? 0 : offer.OfferedFee;
                bool counterExceedsCash = counterFee > buyer.Balance;
                counter = new TransferCounterOffer(counterFee, minimumAcceptableSalary, offer.ContractSeasons, attemptsLeft, counterExceedsCash, $"{player.Name} aceita fechar se o salário mensal for de {FinancialEngine.FormatCurrency(minimumAcceptableSalary)}/mês.");
            }

            return new OfferEvaluationResult(false, TransferRejectionReason.SalaryTooLow, $"{player.Name} recusou o salário oferecido ({FinancialEngine.FormatCurrency(offer.OfferedMonthlySalary)}/mês; mínimo esperado: {FinancialEngine.FormatCurrency(minimumAcceptableSalary)}/mês).", fairValue, minimumAcceptableFee, minimumAcceptableSalary, true, isRivalry, counter);
        }

        // Success text differs for free agents, who cost no fee, and for club deals, which name
        // the seller and the agreed fee.
        string successMessage = isFreeAgent
            ? $"{player.Name} aceitou assinar sem custos com o {buyer.ShortName}."
            : $"{seller!.ShortName} e {player.Name} aceitaram a proposta de {FinancialEngine.FormatCurrency(offer.OfferedFee)} do {buyer.ShortName}.";

        return new OfferEvaluationResult(true, TransferRejectionReason.None, successMessage, fairValue, minimumAcceptableFee, minimumAcceptableSalary, true, isRivalry);
    }

    /// <summary>
    /// Maps each squad snapshot into the payroll tuple and passes an empty list of loaned-out
    /// players, so only players in the club's own list are counted, loaned-in ones at their agreed
    /// share.
    /// </summary>
    public static long CalculateClubMonthlyWageBill(MarketClubSnapshot club)
    {
        ArgumentNullException.ThrowIfNull(club);
        return CalculateClubMonthlyPayroll(
            club.Players.Select(p => (p.MonthlySalary, p.IsRetired, p.LoanOriginClubId, p.LoanWageSharePercent)),
            Array.Empty<(long MonthlySalary, bool IsRetired, int LoanWagePercent)>());
    }

    /// <summary>
    /// Maps the club's cash runway, balance divided by monthly wage bill, to a fee multiplier
    /// between 0.80 and 1.00. A club with less cash accepts lower fees. The pieces meet at runway 1
    /// (0.94), 0 (0.88) and -3 (0.80), so the curve has no jumps.
    /// </summary>
    public static double CalculateSellerFinancialMultiplier(MarketClubSnapshot seller)
    {
        ArgumentNullException.ThrowIfNull(seller);

        long monthlyWageBill = CalculateClubMonthlyWageBill(seller);
        // A zero wage bill cannot serve as a divisor. With a non-negative balance the club counts
        // as fully healthy; with a negative balance the club's maintenance cost, at least 1, is
        // used instead.
        if (monthlyWageBill <= 0)
        {
            if (seller.Balance >= 0)
            {
                return 1.0;
            }

            monthlyWageBill = Math.Max(1L, FinancialEngine.CalculateMonthlyMaintenance(seller.Reputation));
        }

        // Example: a balance of 2,000,000 against a wage bill of 1,000,000 gives a runway of 2
        // months.
        double runwayInMonths = seller.Balance / (double)monthlyWageBill;
        if (runwayInMonths >= 3.0)
        {
            return 1.00;
        }

        // One to three months rises linearly from 0.94 to 1.00; a runway of 2 sits halfway and
        // gives 0.97.
        if (runwayInMonths >= 1.0)
        {
            double position = (runwayInMonths - 1.0) / 2.0;
            return 0.94 + ((1.00 - 0.94) * position);
        }

        // Zero to one month rises from 0.88 to 0.94; half a month gives 0.91.
        if (runwayInMonths >= 0.0)
        {
            double position = runwayInMonths / 1.0;
            return 0.88 + ((0.94 - 0.88) * position);
        }

        // A negative balance of up to three months of wages rises from 0.80 to 0.88; three months
        // or more in debt stays at 0.80.
        if (runwayInMonths > -3.0)
        {
            double position = (runwayInMonths - (-3.0)) / 3.0;
            return 0.80 + ((0.88 - 0.80) * position);
        }

        return 0.80;
    }

    /// <summary>
    /// Counts only non-retired players whose club id matches this club, so snapshots in the list
    /// that belong to another club are left out.
    /// </summary>
    public static int CountActivePlayersInPosition(MarketClubSnapshot club, Position position)
    {
        ArgumentNullException.ThrowIfNull(club);
        return club.Players.Count(p => !p.IsRetired && p.PrimaryPosition == position && p.ClubId == club.Id);
    }

    /// <summary>
    /// Scales the fee by how the seller's count at a position compares with its quota. A surplus
    /// lowers the fee and a shortage raises it, within 0.85 to 1.25.
    /// </summary>
    public static double CalculateSellerPositionDepthMultiplier(MarketClubSnapshot seller, Position position)
    {
        ArgumentNullException.ThrowIfNull(seller);
        // A seller with no active players of its own gets a neutral 1.0 instead of being treated
        // as short at every position.
        if (!seller.Players.Any(p => !p.IsRetired && p.ClubId == seller.Id))
        {
            return 1.0;
        }

        // Positions missing from the quota table use a quota of 2.
        int quota = SquadComposition.Quota.TryGetValue(position, out var value) ? value : 2;
        int currentCount = CountActivePlayersInPosition(seller, position);
        int surplus = currentCount - quota;

        if (surplus == 0)
        {
            return 1.0;
        }

        // Each extra player takes off 6%, with a floor of 0.85. Example: 2 extra gives 0.88, and 3
        // or more give 0.85.
        if (surplus > 0)
        {
            return Math.Max(0.85, 1.0 - (surplus * 0.06));
        }

        // Each missing player adds 8%, and having one or none at the position adds another 10%.
        // Example: quota 3 and one player gives 0.16 + 0.10 = 1.26, capped at 1.25.
        double deficitAdjustment = (-surplus) * 0.08;
        if (currentCount <= 1)
        {
            deficitAdjustment += 0.10;
        }

        return Math.Min(1.25, 1.0 + deficitAdjustment);
    }

    /// <summary>
    /// Multiplies the fair value by the combined adjustments, then takes the largest of that, a
    /// floor at 60% of fair value and 100,000. Every club sale therefore asks at least 100,000.
    /// </summary>
    public static long CalculateMinimumAcceptableFee(
        MarketPlayerSnapshot player,
        MarketClubSnapshot seller,
        long fairValue,
        bool isPlayerStarter,
        bool isRivalry,
        bool isBuyerPlayerControlled,
        DifficultyLevel difficulty)
    {
        ArgumentNullException.ThrowIfNull(player);
        ArgumentNullException.ThrowIfNull(seller);

        double playerStatusMultiplier = CalculatePlayerStatusFeeMultiplier(player, seller, isPlayerStarter);
        double sellerFinancialMultiplier = CalculateSellerFinancialMultiplier(seller);
        double sellerDepthMultiplier = CalculateSellerPositionDepthMultiplier(seller, player.PrimaryPosition);
        double rivalMultiplier = isRivalry ? 1.2 : 1.0;
        // Difficulty affects the fee only when the buyer is player-controlled; clubs run by the
        // game always use 1.0.
        double difficultyMultiplier = isBuyerPlayerControlled
            ? difficulty switch
            {
                DifficultyLevel.Easy => 0.90,
                DifficultyLevel.Normal => 1.00,
                DifficultyLevel.Hard => 1.10,
                _ => 1.00,
            }
            : 1.0;
        // Even when several discounts stack, the combined factor never goes below 0.6. Example:
        // 0.85 × 0.80 × 0.85 ≈ 0.58 becomes 0.6.
        double totalAdjustment = Math.Max(
            0.6,
            playerStatusMultiplier * sellerFinancialMultiplier * sellerDepthMultiplier * rivalMultiplier * difficultyMultiplier);

        // The floor rounds up and the adjusted value rounds to the nearest ten thousand. Negative
        // fair values are treated as zero, and then the 100,000 minimum decides.
        long safetyFloor = RoundUpToTenThousand(Math.Max(0, fairValue) * 0.6);
        long adjustedMinimum = RoundToNearestTenThousand(Math.Max(0, fairValue) * totalAdjustment);
        // Example: a fair value of 2,000,000, a starter factor of 1.15, a rival at 1.2 and neutral
        // other factors give 1.38, so 2,760,000, above the 1,200,000 floor.
        return Math.Max(100_000L, Math.Max(safetyFloor, adjustedMinimum));
    }

    /// <summary>
    /// Gives a fee multiplier from the player's role at the seller. Listed players are cheapest,
    /// reserves sit near fair value, and starters carry a premium.
    /// </summary>
    private static double CalculatePlayerStatusFeeMultiplier(MarketPlayerSnapshot player, MarketClubSnapshot seller, bool isPlayerStarter)
    {
        // Being listed for sale overrides every other rule: 0.95 for a starter, 0.85 for a
        // reserve.
        if (player.IsListedForSale)
        {
            return isPlayerStarter ? 0.95 : 0.85;
        }

        if (!isPlayerStarter)
        {
            // A reserve aged 22 or under with at least 6 points of potential above overall rises
            // from 0.95 to 1.0. The clamp keeps the result within 0.85 to 1.0.
            double reserveBoost = player.Age <= 22 && (player.Potential - player.Overall) >= 6 ? 0.05 : 0.0;
            return Math.Clamp(0.95 + reserveBoost, 0.85, 1.0);
        }

        var active = seller.Players.Where(p => !p.IsRetired).ToList();
        // A seller with no active players compares against its target squad level instead of an
        // average.
        double averageOverall = active.Count > 0 ? active.Average(p => p.Overall) : seller.TargetSquadLevel;
        double starterGap = Math.Max(0.0, player.Overall - averageOverall);
        // Each overall point above the squad average adds 2.5%, up to 15%. Example: a starter 4
        // points above gets 0.10 and a base of 1.25.
        double starterPremium = Math.Min(0.15, starterGap * 0.025);
        double youngStarLift = player.Age <= 23 && (player.Potential - player.Overall) >= 5 ? 0.05 : 0.0;
        // A starter aged 23 or under with at least 5 points of potential above overall adds 5%.
        // The total stays within 1.15 to 1.35, which is the largest possible sum.
        return Math.Clamp(1.15 + starterPremium + youngStarLift, 1.15, 1.35);
    }

    /// <summary>
    /// Decides from reputation alone whether the player agrees to join the buyer. Player-controlled
    /// buyers get a difficulty shift: 6 points on Easy, nothing on Normal, minus 3 on Hard.
    /// </summary>
    public static bool IsPlayerWillingToJoin(
        MarketPlayerSnapshot player,
        MarketClubSnapshot buyer,
        MarketClubSnapshot? seller,
        bool isPlayerStarter,
        DifficultyLevel difficulty)
    {
        ArgumentNullException.ThrowIfNull(player);
        ArgumentNullException.ThrowIfNull(buyer);

        int difficultyBoost = buyer.IsPlayerControlled
            ? difficulty switch
            {
                DifficultyLevel.Easy => 6,
                DifficultyLevel.Normal => 0,
                DifficultyLevel.Hard => -3,
                _ => 0,
            }
            : 0;

        if (seller is null)
        {
            // A free agent compares the buyer with his own overall minus 12, and never accepts a
            // reputation below 50. Example: overall 80 on Normal needs 68; on Easy, 62.
            int minimumAcceptableReputation = Math.Max(50, player.Overall - 12 - difficultyBoost);
            return buyer.Reputation >= minimumAcceptableReputation;
        }

        // Listed players and reserves accept buyers up to 16 points below the seller's reputation.
        if (player.IsListedForSale || !isPlayerStarter)
        {
            int allowedGap = 16 + difficultyBoost;
            return buyer.Reputation >= seller.Reputation - allowedGap;
        }

        // Starters allow only 9 points. Example: a seller at 80 on Normal needs a buyer of at
        // least 71; on Easy, 65.
        int starterGap = 9 + difficultyBoost;
        return buyer.Reputation >= seller.Reputation - starterGap;
    }

    public static NewsDraft BuildTransferNews(ExecutedTransferRecord transfer)
    {
        ArgumentNullException.ThrowIfNull(transfer);

        string title, body;

        // A null origin club marks a free-agent signing and uses the no-fee wording; otherwise the
        // text names both clubs and the fee.
        if (transfer.FromClubId is null)
        {
            title = $"Mercado: {transfer.ToClubName} acerta com o livre {transfer.PlayerName} ({transfer.PlayerPosition})";
            body = $"Na rodada {transfer.RoundNumber}, o {transfer.ToClubName} anunciou a contratação sem custos do {transfer.PlayerPosition} {transfer.PlayerName} (OVR {transfer.PlayerOverall}), com salário mensal de {FinancialEngine.FormatCurrency(transfer.MonthlySalary)}.";
        }
        else
        {
            title = $"Transferência: {transfer.ToClubName} contrata {transfer.PlayerName} do {transfer.FromClubName}";
            body = $"Na rodada {transfer.RoundNumber}, o {transfer.ToClubName} fechou a compra de {transfer.PlayerName} " +
                   $"({transfer.PlayerPosition}, OVR {transfer.PlayerOverall}) junto ao {transfer.FromClubName} por {FinancialEngine.FormatCurrency(transfer.Fee)}, com salário de {FinancialEngine.FormatCurrency(transfer.MonthlySalary)}/mês.";
        }

        // The title is cut to 160 characters and the body to 2000 before building the draft.
        return new NewsDraft(NewsCategory.Transfer, Truncate(title, 160), Truncate(body, 2000), transfer.ToClubId, transfer.PlayerId);
    }

    /// <summary>
    /// Sums one club's monthly salary cost. Players in its own squad cost their full salary, or
    /// only the agreed share if on loan to it; players it has loaned out cost whatever share the
    /// borrower does not pay. Retired players cost nothing.
    /// </summary>
    public static long CalculateClubMonthlyPayroll(
        IEnumerable<(long MonthlySalary, bool IsRetired, int? LoanOriginClubId, int LoanWageSharePercent)> clubSquad,
        IEnumerable<(long MonthlySalary, bool IsRetired, int LoanWagePercent)> loanedOutPlayers)
    {
        ArgumentNullException.ThrowIfNull(clubSquad);
        ArgumentNullException.ThrowIfNull(loanedOutPlayers);

        long payroll = 0;

        foreach (var player in clubSquad)
        {
            if (player.IsRetired)
            {
                continue;
            }

            // Jogador emprestado a este clube: paga-se apenas a parcela salarial acordada no empréstimo.
            if (player.LoanOriginClubId is not null)
            {
                // The share is clamped to 0 to 100 before use. Example: a salary of 80,000 at a
                // 60% share adds 48,000.
                int wageSharePercent = Math.Clamp(player.LoanWageSharePercent, 0, 100);
                payroll += (long)Math.Round(player.MonthlySalary * (wageSharePercent / 100.0), MidpointRounding.AwayFromZero);
                continue;
            }

            payroll += player.MonthlySalary;
        }

        foreach (var loaned in loanedOutPlayers)
        {
            if (loaned.IsRetired)
            {
                continue;
            }

            // The origin pays what is left after the borrower's share. Example: a salary of
            // 100,000 with the borrower at 70% leaves 30,000 here.
            int originWagePercent = 100 - Math.Clamp(loaned.LoanWagePercent, 0, 100);
            if (originWagePercent <= 0)
            {
                continue; // caso defensivo: o destino pagaria 100%
            }

            payroll += (long)Math.Round(loaned.MonthlySalary * (originWagePercent / 100.0), MidpointRounding.AwayFromZero);
        }

        return payroll;
    }

    public static (long Fee, int WageSharePercent) CalculateMinimumLoanTerms(
        MarketPlayerSnapshot player,
        long fairValue,
        bool isBorrowerPlayerControlled,
        DifficultyLevel difficulty)
    {
        // Forwards with no origin club, so neither the origin's finances nor its squad depth
        // adjust the fee.
        return CalculateMinimumLoanTerms(player, null, fairValue, isBorrowerPlayerControlled, difficulty);
    }

    /// <summary>
    /// Versão consciente do contexto do clube de origem: a situação financeira e a profundidade
    /// posicional da origem ajustam a taxa mínima exigida.
    /// </summary>
    public static (long Fee, int WageSharePercent) CalculateMinimumLoanTerms(
        MarketPlayerSnapshot player,
        MarketClubSnapshot? origin,
        long fairValue,
        bool isBorrowerPlayerControlled,
        DifficultyLevel difficulty)
    {
        // Gives the minimum loan fee and wage share the origin accepts. The fee is a percentage of
        // fair value; the wage share is the percentage of salary the borrower must pay, kept
        // within 30 to 100.
        ArgumentNullException.ThrowIfNull(player);

        // Base rates: 5% for listed players, 8% for those aged 23 or under, 12% for others. Listed
        // or young players ask 50% of wages, others 70%.
        double feePercent = player.IsListedForSale ? 0.05 : player.Age <= 23 ? 0.08 : 0.12;
        int wagePercent = player.IsListedForSale || player.Age <= 23 ? 50 : 70;

        // With an origin given, its financial and depth multipliers scale the fee percentage, as
        // in a permanent sale.
        if (origin is not null)
        {
            feePercent *= CalculateSellerFinancialMultiplier(origin);
            feePercent *= CalculateSellerPositionDepthMultiplier(origin, player.PrimaryPosition);
        }

        // For player-controlled borrowers, Easy takes 15% off the fee and 10 points off the wage
        // share, and Hard adds the same. Normal changes nothing.
        if (isBorrowerPlayerControlled)
        {
            if (difficulty == DifficultyLevel.Easy)
            {
                feePercent *= 0.85;
                wagePercent -= 10;
            }
            else if (difficulty == DifficultyLevel.Hard)
            {
                feePercent *= 1.15;
                wagePercent += 10;
            }
        }

        // Whatever the multipliers do, the fee percentage stays at least 3.5% and the wage share
        // between 30 and 100.
        feePercent = Math.Max(0.035, feePercent);
        wagePercent = Math.Clamp(wagePercent, 30, 100);

        // A zero or negative fair value gives no fee; otherwise the fee is at least 50,000.
        // Example: a fair value of 2,000,000 for a player aged 25 and not listed, with no origin
        // on Normal, gives 240,000 and 70%.
        long minimumFee = fairValue <= 0 ? 0 : Math.Max(50_000, Math.Max(RoundUpToTenThousand(fairValue * 0.035), RoundToNearestTenThousand(fairValue * feePercent)));
        return (minimumFee, wagePercent);
    }

    /// <summary>
    /// Checks a loan with the same order of first-failure checks as a transfer, but always between
    /// two clubs and always under the club window. Contract length and salary are not checked; the
    /// wage share must lie in the same 30 to 100 range the terms use.
    /// </summary>
    public static TransferValidationResult ValidateLoan(
        LoanOffer offer,
        MarketClubSnapshot borrower,
        MarketClubSnapshot origin,
        MarketPlayerSnapshot player,
        int roundNumber)
    {
        ArgumentNullException.ThrowIfNull(offer);
        ArgumentNullException.ThrowIfNull(borrower);
        ArgumentNullException.ThrowIfNull(origin);
        ArgumentNullException.ThrowIfNull(player);

        if (player.IsRetired)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.PlayerRetired, $"{player.Name} está aposentado e não pode ser emprestado.");
        }

        if (player.IsOnLoan)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.PlayerOnLoan, $"{player.Name} já está emprestado nesta temporada e não pode ser subemprestado.");
        }

        // Loans follow the club window, rounds 1 to 18, even though free-agent signings run
        // longer.
        if (!IsClubTransferWindowOpen(roundNumber))
        {
            return TransferValidationResult.Fail(TransferRejectionReason.ClubWindowClosed, "Empréstimos só podem ser realizados com a janela de clubes aberta (R1–R18).");
        }

        if (borrower.Id == origin.Id)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.SameClub, "Um clube não pode emprestar um atleta para si mesmo.");
        }

        if (player.ClubId != origin.Id)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.PlayerNotOwnedBySeller, $"{player.Name} não pertence ao clube de origem informado.");
        }

        if (offer.LoanFee < 0)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.InvalidFee, "Taxa de empréstimo não pode ser negativa.");
        }

        if (offer.WageSharePercent < 30 || offer.WageSharePercent > 100)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.InvalidWageShare, $"Divisão salarial deve ficar entre {30}% e {100}%.");
        }

        // O comprador precisa pagar a taxa de empréstimo com o caixa atual.
        if (borrower.Balance < offer.LoanFee)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.InsufficientFunds, $"{borrower.ShortName} não possui caixa suficiente ({FinancialEngine.FormatCurrency(borrower.Balance)}) para pagar a taxa de {FinancialEngine.FormatCurrency(offer.LoanFee)}.");
        }

        int borrowerSquadSize = borrower.Players.Count(p => !p.IsRetired);
        if (borrowerSquadSize >= 28)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.BuyerSquadFull, $"{borrower.ShortName} já atingiu o limite máximo de {28} atletas no elenco.");
        }

        // The origin needs at least 19 active players, and 3 goalkeepers when lending a
        // goalkeeper, just as a seller does.
        var originActivePlayers = origin.Players.Where(p => !p.IsRetired).ToList();
        if (originActivePlayers.Count <= 18)
        {
            return TransferValidationResult.Fail(TransferRejectionReason.SellerSquadMinimumReached, $"{origin.ShortName} atingiu o mínimo de {18} atletas e não pode emprestar jogadores.");
        }

        if (player.PrimaryPosition == Position.GOL)
        {
            int originGoalkeepers = originActivePlayers.Count(p => p.PrimaryPosition == Position.GOL);
            if (originGoalkeepers <= 2)
            {
                return TransferValidationResult.Fail(TransferRejectionReason.SellerGoalkeeperMinimumReached, $"{origin.ShortName} possui apenas {originGoalkeepers} goleiros (mínimo permitido: {2}).");
            }
        }

        return TransferValidationResult.Ok();
    }

    /// <summary>
    /// Runs one negotiation round for a season-long loan. After the attempt limit and validation,
    /// rival clubs and unlisted starters are refused outright and willingness is checked. Only then
    /// are fee and wage share compared with the minimum terms, so only those shortfalls can lead to
    /// a counter.
    /// </summary>
    public static LoanEvaluationResult EvaluateLoanOffer(
        LoanOffer offer,
        MarketClubSnapshot borrower,
        MarketClubSnapshot origin,
        MarketPlayerSnapshot player,
        int currentSeasonNumber,
        int roundNumber,
        bool isRivalry,
        DifficultyLevel difficulty,
        bool isPlayerStarter,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(offer);
        ArgumentNullException.ThrowIfNull(borrower);
        ArgumentNullException.ThrowIfNull(origin);
        ArgumentNullException.ThrowIfNull(player);

        // The fair value is computed with no free-agent case, since a loan always has an origin
        // club.
        long fairValue = CalculateFairMarketValue(player, currentSeasonNumber);
        var terms = CalculateMinimumLoanTerms(player, origin, fairValue, borrower.IsPlayerControlled, difficulty);
        long minimumFee = terms.Fee;
        int minimumWageSharePercent = terms.WageSharePercent;

        // The minimum terms are computed before the attempt limit, so even a broken-down
        // negotiation reports them.
        if (attemptNumber > 3)
        {
            return new LoanEvaluationResult(false, TransferRejectionReason.NegotiationBrokenDown, $"As conversas pelo empréstimo de {player.Name} foram encerradas após {3} rodadas sem acordo.", minimumFee, minimumWageSharePercent, false, isRivalry);
        }

        TransferValidationResult initialValidation = ValidateLoan(offer, borrower, origin, player, roundNumber);
        if (!initialValidation.IsValid)
        {
            return new LoanEvaluationResult(false, initialValidation.Reason, initialValidation.Message, minimumFee, minimumWageSharePercent, false, isRivalry);
        }

        // A rival origin refuses every loan with no counter, whatever the terms.
        if (isRivalry)
        {
            return new LoanEvaluationResult(false, TransferRejectionReason.RivalRefusedLoan, $"{origin.ShortName} recusou o empréstimo de {player.Name}.", minimumFee, minimumWageSharePercent, false, true);
        }

        // A starter is unavailable for loan unless listed for sale.
        if (isPlayerStarter && !player.IsListedForSale)
        {
            return new LoanEvaluationResult(false, TransferRejectionReason.PlayerNotAvailableForLoan, $"{origin.ShortName} informou que {player.Name} não está disponível para empréstimo.", minimumFee, minimumWageSharePercent, false, false);
        }

        // O atleta de origem também pesa a reputação do destino no empréstimo.
        if (!IsPlayerWillingToJoin(player, borrower, origin, isPlayerStarter, difficulty))
        {
            return new LoanEvaluationResult(false, TransferRejectionReason.PlayerRefusedClub, $"{player.Name} recusou o empréstimo por considerar a reputação do {borrower.ShortName} abaixo do seu objetivo.", minimumFee, minimumWageSharePercent, false, false);
        }

        // As with transfers, attempts 1 and 2 leave rounds for a counter and attempt 3 leaves
        // none.
        int attemptsLeft = Math.Max(0, 3 - attemptNumber);
        bool feeFailed = offer.LoanFee < minimumFee;
        bool wageFailed = offer.WageSharePercent < minimumWageSharePercent;

        if (feeFailed || wageFailed)
        {
            LoanCounterOffer? counter = null;
            // A fee shortfall allows a counter only if the offer reaches half the minimum fee; a
            // zero minimum fee or a fee that passes needs no such test.
            long counterFeeFloor = (long)Math.Floor(minimumFee * 0.50);
            bool canCounterFee = !feeFailed || minimumFee == 0 || offer.LoanFee >= counterFeeFloor;
            // A wage shortfall allows a counter within 25 points of the minimum. Example: a
            // minimum of 70% accepts 45% or more as a basis.
            bool canCounterWage = !wageFailed || offer.WageSharePercent >= minimumWageSharePercent - 25;

            if (attemptsLeft > 0 && canCounterFee && canCounterWage)
            {
                // The counter keeps whichever of offer and minimum is higher for each term, so
                // parts of the offer that were already good are not lowered.
                long counterFee = Math.Max(offer.LoanFee, minimumFee);
                int counterWage = Math.Max(offer.WageSharePercent, minimumWageSharePercent);
                bool counterExceedsCash = counterFee > borrower.Balance;
                string counterExceedsNote = counterExceedsCash
                    ? $"{origin.ShortName} exige {FinancialEngine.FormatCurrency(counterFee)} e {counterWage}% do salário, acima do caixa atual."
                    : $"{origin.ShortName} aceita emprestar {player.Name} por {FinancialEngine.FormatCurrency(counterFee)} e {counterWage}% do salário mensal.";
                counter = new LoanCounterOffer(counterFee, counterWage, attemptsLeft, counterExceedsCash, counterExceedsNote);
            }

            // When both the fee and the wage share fail, the reason and message report the fee.
            TransferRejectionReason reason = feeFailed ? TransferRejectionReason.FeeTooLow : TransferRejectionReason.WageShareTooLow;
            string message = feeFailed
                ? $"{origin.ShortName} recusou a taxa de empréstimo de {FinancialEngine.FormatCurrency(offer.LoanFee)} por {player.Name}."
                : $"{origin.ShortName} recusou a divisão salarial de {offer.WageSharePercent}% (mínimo esperado: {minimumWageSharePercent}%).";

            // Any term shortfall reports the player as willing, since willingness was settled
            // earlier.
            return new LoanEvaluationResult(false, reason, message, minimumFee, minimumWageSharePercent, true, false, counter);
        }

        return new LoanEvaluationResult(true, TransferRejectionReason.None, $"{origin.ShortName} aceitou emprestar {player.Name} ao {borrower.ShortName} até o fim da temporada ({offer.WageSharePercent}% do salário).", minimumFee, minimumWageSharePercent, true, false);
    }

    /// <summary>
    /// Evaluates the fee the user asks of a game-run buyer that made an offer. The buyer accepts up
    /// to its largest sensible fee, otherwise makes one final offer at that amount or walks away.
    /// This exchange allows 2 rounds, not 3.
    /// </summary>
    public static IncomingCounterEvaluationResult EvaluateIncomingCounterOffer(
        IncomingTransferOffer originalOffer,
        long counterFee,
        MarketClubSnapshot buyer,
        MarketClubSnapshot seller,
        MarketPlayerSnapshot player,
        int currentSeasonNumber,
        int roundNumber,
        DifficultyLevel difficulty,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(originalOffer);
        ArgumentNullException.ThrowIfNull(buyer);
        ArgumentNullException.ThrowIfNull(seller);
        ArgumentNullException.ThrowIfNull(player);

        // The buyer's ceiling is its cash and its single-signing budget, whichever is lower, but
        // never below its own first offer.
        long expansionCeiling = Math.Min(buyer.Balance, AiClubService.ComputeMaxSingleSigningBudget(buyer, isCriticalNeed: false));
        expansionCeiling = Math.Max(originalOffer.OfferedFee, Math.Min(buyer.Balance, expansionCeiling));

        // A counter of zero or less is rejected at once and the original fee is kept.
        if (counterFee <= 0)
        {
            return new IncomingCounterEvaluationResult(false, false, originalOffer.OfferedFee, expansionCeiling, Math.Max(0, 2 - attemptNumber), TransferRejectionReason.InvalidFee, "Informe um valor de contraproposta maior que zero.");
        }

        // The counter fee is validated as if it were a new offer with the original salary and
        // length.
        TransferValidationResult basicValidation = ValidateTransfer(
            new TransferOffer(buyer.Id, seller.Id, player.Id, counterFee, originalOffer.OfferedMonthlySalary, originalOffer.ContractSeasons),
            buyer,
            seller,
            player,
            roundNumber);

        // Lack of cash is ignored here because the fee limit below is bounded by the balance; any
        // other failure ends the talks.
        if (!basicValidation.IsValid && basicValidation.Reason != TransferRejectionReason.InsufficientFunds)
        {
            return new IncomingCounterEvaluationResult(false, true, 0, expansionCeiling, 0, basicValidation.Reason, basicValidation.Message);
        }

        // Hard-difficulty buyers stretch least above their first offer and above fair value, and
        // Easy ones stretch most.
        long fairValue = CalculateFairMarketValue(player, currentSeasonNumber);
        double staticMaximumMultiplier = difficulty switch
        {
            DifficultyLevel.Easy => 1.22,
            DifficultyLevel.Hard => 1.12,
            _ => 1.18,
        };
        double fairValueWillingnessMultiplier = difficulty switch
        {
            DifficultyLevel.Easy => 1.12,
            DifficultyLevel.Hard => 0.98,
            _ => 1.05,
        };

        // O comparador usa a mesma moeda da IA: prioriza teto estático do próprio clube e o valor justo.
        long buyerFloorFromStaticCap = RoundToNearestTenThousand(
            originalOffer.OfferedFee * staticMaximumMultiplier);
        long buyerFloorFromWillingness = RoundToNearestTenThousand(fairValue * fairValueWillingnessMultiplier);
        // The buyer's limit is the lower of its first offer plus a markup and fair value with a
        // markup, never below the first offer, then bounded by the ceiling and the balance.
        // Example: an offer of 1,000,000 with a fair value of 1,000,000 on Normal gives
        // min(1,180,000, 1,050,000) = 1,050,000.
        long buyerMaximumMeaningfulFee = Math.Min(
            expansionCeiling,
            Math.Max(
                originalOffer.OfferedFee,
                Math.Min(buyerFloorFromStaticCap, Math.Max(originalOffer.OfferedFee, buyerFloorFromWillingness))));
        // If the balance is below the first offer, this pushes the limit below the first offer,
        // which then ends the talks.
        buyerMaximumMeaningfulFee = Math.Min(buyer.Balance, buyerMaximumMeaningfulFee);

        // Any counter at or below the limit is accepted as asked.
        if (counterFee <= buyerMaximumMeaningfulFee)
        {
            return new IncomingCounterEvaluationResult(true, false, counterFee, expansionCeiling, 0, TransferRejectionReason.None, $"{buyer.ShortName} aceitou sua contraproposta de {FinancialEngine.FormatCurrency(counterFee)} por {player.Name}!");
        }

        // Attempt 1 leaves one more round and attempt 2 leaves none, so a second counter above the
        // limit always ends the talks.
        int incomingAttemptsLeft = Math.Max(0, 2 - attemptNumber);
        // Counters more than 20% above the limit end the talks at once. Example: a limit of
        // 1,050,000 allows counters up to 1,260,000.
        long refusalToleranceCeiling = (long)Math.Ceiling(buyerMaximumMeaningfulFee * 1.2);
        // Talks also end when the buyer cannot go above its first offer; otherwise it returns its
        // limit as a final offer.
        bool shouldAbandonNegotiation = incomingAttemptsLeft == 0
                                        || counterFee > refusalToleranceCeiling
                                        || buyerMaximumMeaningfulFee <= originalOffer.OfferedFee;

        if (shouldAbandonNegotiation)
        {
            return new IncomingCounterEvaluationResult(false, true, 0, expansionCeiling, 0, TransferRejectionReason.NegotiationBrokenDown, $"{buyer.ShortName} considerou {FinancialEngine.FormatCurrency(counterFee)} acima do orçamento e retirou a proposta por {player.Name}.");
        }

        return new IncomingCounterEvaluationResult(false, false, buyerMaximumMeaningfulFee, expansionCeiling, incomingAttemptsLeft, TransferRejectionReason.FeeTooLow, $"{buyer.ShortName} não chega a {FinancialEngine.FormatCurrency(counterFee)}, mas fez uma oferta final de {FinancialEngine.FormatCurrency(buyerMaximumMeaningfulFee)}.");
    }

    /// <summary>
    /// Exigências do agente para prolongar o vínculo atual.
    /// </summary>
    public static (long MinimumMonthlySalary, int MinimumContractSeasons, int MaximumContractSeasons) CalculateRenewalDemands(
        MarketPlayerSnapshot player,
        DifficultyLevel difficulty)
    {
        // Gives what the player asks to extend his current contract: a minimum salary, 1 season at
        // least, and a maximum length set by age.
        ArgumentNullException.ThrowIfNull(player);

        // The base salary is always computed as for a player-controlled club.
        long baseExpected = CalculateExpectedSalary(player.Overall, player.Age, isBuyerPlayerControlled: true, difficulty);
        // Players aged 32 or more accept 85% of their current salary; younger ones want at least
        // their current salary. Either way the base salary is the floor.
        long minimumSalary = player.Age >= 32
            ? Math.Max(baseExpected, (long)Math.Round(player.MonthlySalary * 0.85, MidpointRounding.AwayFromZero))
            : Math.Max(baseExpected, (long)Math.Round(player.MonthlySalary * 1.00, MidpointRounding.AwayFromZero));

        // Morale of 75 or more lowers the demand by 5% and morale of 35 or less raises it by 10%.
        // Example: a minimum of 50,000 at morale 30 becomes 55,000.
        double moraleFloor = player.Morale >= 75 ? 0.95 : player.Morale <= 35 ? 1.10 : 1.0;
        long minimumWithMorale = Math.Max(15_000L, RoundToNearestThousand(minimumSalary * moraleFloor));

        // Players aged 35 or more sign for up to 2 seasons, those aged 32 to 34 for up to 3, and
        // younger ones for up to 5.
        int maximumSeasons = player.Age >= 35 ? 2 : player.Age >= 32 ? 3 : 5;
        return (minimumWithMorale, 1, maximumSeasons);
    }

    public static ContractRenewalEvaluationResult EvaluateContractRenewal(
        ContractRenewalOffer offer,
        MarketPlayerSnapshot player,
        int currentSeasonNumber,
        DifficultyLevel difficulty,
        int attemptNumber = 1)
    {
        ArgumentNullException.ThrowIfNull(offer);
        ArgumentNullException.ThrowIfNull(player);

        // The demands are computed first so every result, failures included, reports them.
        var (minimumSalary, minimumSeasons, maximumSeasons) = CalculateRenewalDemands(player, difficulty);

        // As in other negotiations, attempts beyond 3 end the talks before any other check.
        if (attemptNumber > 3)
        {
            return new ContractRenewalEvaluationResult(
                false,
                TransferRejectionReason.NegotiationBrokenDown,
                $"{player.Name} encerrou as conversas de renovação após {3} rodadas sem acordo.",
                minimumSalary, minimumSeasons, maximumSeasons);
        }

        if (player.IsRetired)
        {
            return new ContractRenewalEvaluationResult(false, TransferRejectionReason.PlayerRetired, $"{player.Name} está aposentado e não pode renovar contrato.", minimumSalary, minimumSeasons, maximumSeasons);
        }

        // The offer's club must be the player's current club; a loaned player fails at the next
        // check.
        if (player.ClubId != offer.ClubId)
        {
            return new ContractRenewalEvaluationResult(false, TransferRejectionReason.PlayerNotOwnedBySeller, $"{player.Name} não pertence ao seu elenco atual.", minimumSalary, minimumSeasons, maximumSeasons);
        }

        if (player.IsOnLoan)
        {
            return new ContractRenewalEvaluationResult(false, TransferRejectionReason.PlayerOnLoan, $"{player.Name} está emprestado ao clube e não pode ter contrato renovado aqui.", minimumSalary, minimumSeasons, maximumSeasons);
        }

        if (offer.NewContractSeasons < minimumSeasons || offer.NewContractSeasons > maximumSeasons)
        {
            return new ContractRenewalEvaluationResult(false, TransferRejectionReason.InvalidContractLength, $"Para {player.Name} ({player.Age} anos), o novo contrato deve ter entre {minimumSeasons} e {maximumSeasons} temporada(s).", minimumSalary, minimumSeasons, maximumSeasons);
        }

        // The new contract counts the current season. Example: season 4 with 2 seasons runs to
        // season 5, which fails when the current contract already ends in season 5.
        int proposedEndSeason = currentSeasonNumber + offer.NewContractSeasons - 1;
        if (proposedEndSeason <= player.ContractEndSeason)
        {
            return new ContractRenewalEvaluationResult(false, TransferRejectionReason.ContractNotExtended, $"O novo contrato (até Temp. {proposedEndSeason}) precisa estender o vínculo atual (até Temp. {player.ContractEndSeason}).", minimumSalary, minimumSeasons, maximumSeasons);
        }

        if (offer.OfferedMonthlySalary <= 0)
        {
            return new ContractRenewalEvaluationResult(false, TransferRejectionReason.InvalidSalary, "Informe um salário mensal válido e maior que zero.", minimumSalary, minimumSeasons, maximumSeasons);
        }

        if (offer.OfferedMonthlySalary < minimumSalary)
        {
            int attemptsLeft = Math.Max(0, 3 - attemptNumber);
            ContractRenewalCounterOffer? counter = null;
            // Salary counters need at least 80% of the minimum. Example: a minimum of 60,000 sets
            // the floor at 48,000; the counter asks the minimum for the same length.
            long counterFloor = (long)Math.Floor(minimumSalary * 0.80);
            if (attemptsLeft > 0 && offer.OfferedMonthlySalary >= counterFloor)
            {
                counter = new ContractRenewalCounterOffer(minimumSalary, offer.NewContractSeasons, attemptsLeft, $"{player.Name} aceita renovar por {offer.NewContractSeasons} temporada(s) com salário de {FinancialEngine.FormatCurrency(minimumSalary)}/mês.");
            }

            return new ContractRenewalEvaluationResult(false, TransferRejectionReason.SalaryTooLow, $"{player.Name} recusou {FinancialEngine.FormatCurrency(offer.OfferedMonthlySalary)}/mês (pede {FinancialEngine.FormatCurrency(minimumSalary)}/mês).", minimumSalary, minimumSeasons, maximumSeasons, counter);
        }

        return new ContractRenewalEvaluationResult(true, TransferRejectionReason.None, $"{player.Name} renovou contrato até a Temporada {proposedEndSeason} por {FinancialEngine.FormatCurrency(offer.OfferedMonthlySalary)}/mês!", minimumSalary, minimumSeasons, maximumSeasons);
    }

    public static NewsDraft BuildLoanNews(ExecutedTransferRecord transfer)
    {
        ArgumentNullException.ThrowIfNull(transfer);

        // A zero fee uses no-fee wording; the wage share and end season come from the record.
        string feeNote = transfer.Fee > 0
            ? $" com taxa de {FinancialEngine.FormatCurrency(transfer.Fee)}"
            : " sem taxa de empréstimo";

        string title = $"Empréstimo: {transfer.ToClubName} acerta com {transfer.PlayerName} do {transfer.FromClubName}";
        string body = $"Na rodada {transfer.RoundNumber}, o {transfer.ToClubName} anunciou o empréstimo de {transfer.PlayerName} " +
                      $"({transfer.PlayerPosition}, OVR {transfer.PlayerOverall}) junto ao {transfer.FromClubName}{feeNote}, " +
                      $"assumindo {transfer.LoanWageSharePercent}% do salário até o fim da Temporada {transfer.LoanEndSeason}.";

        return new NewsDraft(NewsCategory.Transfer, Truncate(title, 160), Truncate(body, 2000), transfer.ToClubId, transfer.PlayerId);
    }

    public static NewsDraft BuildRenewalNews(
        int roundNumber,
        int clubId,
        string clubShortName,
        int playerId,
        string playerName,
        Position position,
        long newMonthlySalary,
        int newContractEndSeason)
    {
        // The renewal news uses the given parameters directly and applies the same length limits
        // as other news.
        string title = $"Renovação: {playerName} amplia vínculo com o {clubShortName} até a Temp. {newContractEndSeason}";
        string body = $"Na rodada {roundNumber}, o {clubShortName} acertou a renovação contratual de {playerName} ({position}) " +
                      $"com novo salário mensal de {FinancialEngine.FormatCurrency(newMonthlySalary)} até o fim da Temporada {newContractEndSeason}.";
        return new NewsDraft(NewsCategory.Transfer, Truncate(title, 160), Truncate(body, 2000), clubId, playerId);
    }

    /// <summary>
    /// Rounds to the nearest thousand, with halves away from zero. Example: 33,500 gives 34,000 and
    /// 33,120 gives 33,000.
    /// </summary>
    private static long RoundToNearestThousand(double value) => (long)(Math.Round(value / 1_000d, MidpointRounding.AwayFromZero) * 1_000d);
    /// <summary>
    /// Rounds to the nearest ten thousand, with halves away from zero. Example: 1,375,000 gives
    /// 1,380,000.
    /// </summary>
    private static long RoundToNearestTenThousand(double value) => (long)(Math.Round(value / 10_000d, MidpointRounding.AwayFromZero) * 10_000d);
    /// <summary>
    /// Rounds up to ten thousand; zero or negative gives 0. The tiny subtraction keeps exact
    /// multiples that carry floating-point noise from moving up a step. Example: 1,200,000 stays
    /// 1,200,000.
    /// </summary>
    private static long RoundUpToTenThousand(double value) => value <= 0 ? 0 : (long)(Math.Ceiling((value / 10_000d) - 0.000000001d) * 10_000d);
    /// <summary>
    /// Longer text keeps maxLength minus one characters plus an ellipsis, so the result is exactly
    /// maxLength characters.
    /// </summary>
    private static string Truncate(string text, int maxLength) => text.Length <= maxLength ? text : text[..(maxLength - 1)] + "…";
}
