/*
 * Works out and applies the end-of-season turnover of a career save through Entity Framework.
 * BuildPreview reads everything with AsNoTracking and projects the player club's final table,
 * prize, awards, player development, expiring contracts, youth intake and next-season income,
 * without writing anything. ExecuteTransition does the real turnover inside one database
 * transaction, in numbered steps. It computes the final tables of every league, then pays prizes,
 * archives the tables and awards trophies. It swaps clubs between neighbouring divisions, ends
 * loans, develops and retires players, renews or releases contracts, and adds youth players.
 * Finally it updates reputation and income, revalues players, and opens a new season with lineups,
 * fixtures, news and a board objective. Both methods require the metadata row with Id 1 to be in
 * the SeasonTransition phase; execution leaves it InSeason.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Lineups;
using FenlaNia.Core.Market;
using FenlaNia.Core.Seasons;
using FenlaNia.Persistence.Entities;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;

namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// Prévia e execução da virada de temporada na ambiência pós-temporada: despacho de campeões/finanças,
/// atualização de reputação de clubes, fim/renovação de contratos, desenvolvimento etário,
/// evolução de valores de mercado, base de juniores e abertura de uma nova edição com fixtures.
/// <para>A prévia é calculada sem alterar banco. A execução roda em uma única transação e pode criar
/// backup pré-temporada consistente antes de iniciar a transição.</para>
/// </summary>
public static class SeasonTransitionService
{
    // Domínio para derivar seeds de calendário distintas das seeds de partida.
    private const ulong ScheduleDomainTag = 0x5343_4845_4455_4C45UL; // "SCHEDULE"

    // Domínio para derivar a seed do sorteio da primeira fase da copa.
    private const ulong CupDomainTag = 4851872419339649867UL;

    /// <summary>Pré-visualiza a virada de temporada sem alterar o banco.</summary>
    public static SeasonTransitionPreview BuildPreview(CareerDbContext db)
    {
        // A null context fails here, before any query runs.
        ArgumentNullException.ThrowIfNull(db);

        // Every query in this method uses AsNoTracking, so no entity it loads is tracked by the
        // context or written by a later SaveChanges on it.
        var metadata = db.CareerMetadata.AsNoTracking().SingleOrDefault(m => m.Id == 1)
            ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");
        // The preview is only valid while the career waits for execution; once ExecuteTransition
        // commits, the phase is InSeason and this throws.
        if (metadata.Phase != CareerPhase.SeasonTransition)
        {
            throw new InvalidOperationException(
                $"A virada de temporada só pode ser visualizada na fase '{CareerPhase.SeasonTransition}' (fase atual: '{metadata.Phase}').");
        }

        // CurrentSeasonNumber still points at the finished season here, because only
        // ExecuteTransition advances it, in its last step.
        var finishedSeason = db.Seasons.AsNoTracking()
            .SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        var leagueComps = db.Competitions.AsNoTracking()
            .Where(c => c.Type == CompetitionType.League)
            .OrderBy(c => c.DivisionLevel)
            .ThenBy(c => c.Id)
            .ToList();
        // With no league there is no table to rank, so the preview cannot be built.
        if (leagueComps.Count == 0) throw new InvalidOperationException("Competição de liga não encontrada.");

        var allClubs = db.Clubs.AsNoTracking()
            .Include(c => c.Players)
            .OrderBy(c => c.Id)
            .ToList();
        var clubsById = allClubs.ToDictionary(c => c.Id);

        // The dictionary indexer throws KeyNotFoundException if PlayerClubId matches no club.
        var playerClub = clubsById[metadata.PlayerClubId];
        // The preview looks only at the league of the player club's division; if no league has
        // that level, the first league is used.
        var competition = leagueComps.FirstOrDefault(c => c.DivisionLevel == playerClub.DivisionLevel) ?? leagueComps[0];
        // Only clubs of that division are ranked, so positions and club counts below refer to the
        // player club's own division.
        var clubs = allClubs.Where(c => c.DivisionLevel == competition.DivisionLevel).ToList();

        // Only the finished season's fixtures of this one league are read; other divisions and the
        // cup do not affect the preview table.
        var seasonFixtures = db.Fixtures.AsNoTracking()
            .Where(f => f.SeasonId == finishedSeason.Id && f.CompetitionId == competition.Id)
            .ToList();

        // CalculateFinalStandings counts only completed fixtures that have both scores.
        var standings = CalculateFinalStandings(clubs, seasonFixtures);
        // This is the winner of the player club's division; ExecuteTransition instead records the
        // winner of the top division as season champion.
        var champion = standings[0];
        // Single throws if the player club is missing from its own division's table.
        var playerStanding = standings.Single(s => s.ClubId == metadata.PlayerClubId);

        var oldDivision = playerClub.DivisionLevel;
        bool hasLowerDivision = leagueComps.Any(c => c.DivisionLevel < oldDivision);
        bool hasHigherDivision = leagueComps.Any(c => c.DivisionLevel > oldDivision);
        // Promotion needs a higher division to exist, at least one promotion slot, and a finish
        // inside those slots.
        bool wasPromoted = hasLowerDivision && competition.PromotionSlots > 0 && playerStanding.Position <= competition.PromotionSlots;
        // Relegation means finishing in the bottom RelegationSlots places. Example: 20 clubs with
        // 4 slots gives 20 - 4 = 16, so positions 17 to 20 go down. The preview uses this
        // division's own slots only; execution pairs the slots of neighbouring divisions in its
        // step 4.
        bool wasRelegated = hasHigherDivision && competition.RelegationSlots > 0 && playerStanding.Position > clubs.Count - competition.RelegationSlots;
        // Example: finishing inside the promotion slots in division 2 gives 2 - 1 = 1.
        int newDivision = wasPromoted ? oldDivision - 1 : wasRelegated ? oldDivision + 1 : oldDivision;

        // The podium holds up to three entries. podium[0] at the return is safe because the table
        // contains at least the player club.
        var podium = standings.Take(3).Select(s => ToPodiumSummary(s, clubsById[s.ClubId], metadata.PlayerClubId)).ToList();
        // Reads a prize already paid for this season, or computes the prize that execution would
        // pay.
        long clubPrize = ReadOrCalculateClubPrize(db, finishedSeason.Id, playerClub, playerStanding.Position, clubs.Count, metadata.Difficulty, competition.DivisionLevel);

        // Stats of every competition in the finished season are loaded. Rows whose Player is
        // missing are dropped so the award summaries can read the name.
        var seasonStats = db.PlayerSeasonStats.AsNoTracking()
            .Include(s => s.Player)
            .Where(s => s.SeasonId == finishedSeason.Id && s.Player != null)
            .ToList();
        // Top scorer and player of the season are judged only on this league's rows.
        var competitionStats = seasonStats.Where(s => s.CompetitionId == competition.Id).ToList();
        // Development, by contrast, uses per-player totals summed over all competitions, the same
        // input ExecuteTransition builds in its step 6.
        var statsByPlayer = AggregateStatsByPlayer(seasonStats);
        var topScorer = ResolveTopScorer(competitionStats, clubsById, metadata.PlayerClubId);
        var playerOfTheSeason = ResolvePlayerOfTheSeason(competitionStats, clubsById, metadata.PlayerClubId);

        // Every active player in the career is evaluated, not only the player club's, so
        // plannedRetirements counts retirements career-wide.
        var activePlayers = db.Players.AsNoTracking()
            .Where(p => !p.IsRetired)
            .OrderBy(p => p.Id)
            .ToList();
        // Results are kept by player id so the squad loop below can reuse them without a second
        // evaluation.
        var outcomesByPlayerId = new Dictionary<int, PlayerDevelopmentOutcome>(activePlayers.Count);
        int plannedRetirements = 0;
        foreach (var player in activePlayers)
        {
            // A player with no stats gets null here, and ToDevelopmentInput turns that into zero
            // matches, minutes and rating.
            statsByPlayer.TryGetValue(player.Id, out var stat);
            // The arguments are the same career seed and finished season number that
            // ExecuteTransition passes, so both call EvaluatePlayer with identical inputs for an
            // unchanged player.
            var outcome = SeasonDevelopmentEngine.EvaluatePlayer(ToDevelopmentInput(player, stat), metadata.CareerSeed, finishedSeason.SeasonNumber);
            outcomesByPlayerId[player.Id] = outcome;
            if (outcome.IsRetiring) plannedRetirements++;
        }

        // Ordered by Id so the squad lists and counts come out in a stable order between calls.
        var playerActiveSquad = playerClub.Players.Where(p => !p.IsRetired).OrderBy(p => p.Id).ToList();
        var successfulOutcomes = new List<PlayerDevelopmentOutcome>();
        var retiredOutcomes = new List<PlayerDevelopmentOutcome>();
        var expiringCandidates = new List<ExpiringContractCandidate>();
        int contractedPlayers = 0;
        int contractedGoalkeepers = 0;
        long contractedWageBill = 0L;
        int nextSeasonNumber = finishedSeason.SeasonNumber + 1;
        // A numeric label is incremented; anything else becomes the next season number as text.
        string nextYearLabel = ResolveNextYearLabel(finishedSeason.YearLabel, nextSeasonNumber);

        // The loop splits the player club's own players into retiring, expiring and
        // still-contracted groups.
        foreach (var player in playerActiveSquad)
        {
            // Emprestados ao clube não entram no balanço de desenvolvimento e contratos.
            if (player.LoanOriginClubId.HasValue) continue;

            // Every squad player is active, so its outcome is always present in the dictionary
            // filled above.
            var outcome = outcomesByPlayerId[player.Id];
            if (outcome.IsRetiring)
            {
                retiredOutcomes.Add(outcome);
                continue;
            }

            successfulOutcomes.Add(outcome);
            // A contract whose last season is the finished one, or an earlier one, counts as
            // expiring.
            if (player.ContractEndSeason <= finishedSeason.SeasonNumber)
            {
                // Example: finished season 3 gives next season 4. A 2-year renewal then ends in
                // season 4 + 2 - 1 = 5, and a player aged 34 or more gets one year, ending in
                // season 4.
                int years = outcome.NewAge >= 34 ? 1 : 2;
                // The projected salary uses the post-development overall and age, the same values
                // execution has when it renews in step 7.
                long projectedSalary = FinancialEngine.CalculateMonthlySalary(outcome.NewOverall, outcome.NewAge, true, metadata.Difficulty);
                // The last flag repeats the default renewal rule ExecuteTransition applies when no
                // RenewPlayerIds are given: overall of at least 64, age 24 or under, or a
                // goalkeeper.
                expiringCandidates.Add(new ExpiringContractCandidate(
                    player.Id,
                    player.Name,
                    player.PrimaryPosition,
                    outcome.NewAge,
                    outcome.NewOverall,
                    outcome.Potential,
                    player.MonthlySalary,
                    projectedSalary,
                    years,
                    nextSeasonNumber + years - 1,
                    outcome.NewOverall >= 64 || outcome.NewAge <= 24 || player.PrimaryPosition == Position.GOL));
            }
            else
            {
                // Players still under contract next season feed the projected wage bill at their
                // current salaries.
                contractedPlayers++;
                if (player.PrimaryPosition == Position.GOL) contractedGoalkeepers++;
                contractedWageBill += player.MonthlySalary;
            }
        }

        // Unlike the loop above, loanees are not skipped here, so the youth intake sees the full
        // continuing squad.
        var continuingPlayers = playerActiveSquad.Where(p => !outcomesByPlayerId[p.Id].IsRetiring).ToList();
        var positionCounts = continuingPlayers
            .GroupBy(p => p.PrimaryPosition)
            .ToDictionary(g => g.Key, g => g.Count());
        // Names are compared case-insensitively so generated youth names do not repeat existing
        // ones.
        var existingNames = continuingPlayers.Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The intake is projected for the player club only, with the retirement count from the
        // loop above, which leaves out loanees.
        var youthIntake = SeasonDevelopmentEngine.GenerateClubYouthIntake(
            new YouthIntakeClubInput(
                playerClub.Id,
                playerClub.TargetSquadLevel,
                playerClub.Reputation,
                true,
                metadata.Difficulty,
                retiredOutcomes.Count,
                continuingPlayers.Count,
                positionCounts,
                existingNames),
            metadata.CareerSeed,
            nextSeasonNumber);

        // The projection uses the player club's position and its division size, as step 9 of
        // execution does.
        int newReputation = AdjustClubReputation(playerClub.Reputation, playerStanding.Position, clubs.Count);
        long newSponsorAmount = FinancialEngine.CalculateMonthlySponsor(newReputation);
        // TV rights are projected with the division the club would play in next season.
        long newTvRightsAmount = FinancialEngine.CalculateMonthlyTvRights(newReputation, playerStanding.Position, clubs.Count, newDivision);
        // The current wage bill sums the whole active squad, loanees and retiring players
        // included; contractedWageBill covers only players still under contract.
        long currentWageBill = playerActiveSquad.Sum(p => p.MonthlySalary);

        // The lists are sorted for display: biggest overall gains first, retirees by old overall,
        // expiring contracts by new overall, with names breaking ties.
        return new SeasonTransitionPreview(
            finishedSeason.SeasonNumber,
            finishedSeason.YearLabel,
            nextSeasonNumber,
            nextYearLabel,
            competition.Name,
            playerClub.Id,
            playerClub.ShortName,
            playerStanding.Position,
            playerStanding.Points,
            playerStanding.Wins,
            playerStanding.Draws,
            playerStanding.Losses,
            playerStanding.GoalDifference,
            clubPrize,
            champion.ClubId == playerClub.Id,
            podium[0],
            podium,
            topScorer,
            playerOfTheSeason,
            successfulOutcomes.OrderByDescending(d => d.OverallDelta).ThenByDescending(d => d.NewOverall).ThenBy(d => d.Name).ToList(),
            retiredOutcomes.OrderByDescending(d => d.OldOverall).ThenBy(d => d.Name).ToList(),
            plannedRetirements,
            youthIntake,
            expiringCandidates.OrderByDescending(e => e.NewOverall).ThenBy(e => e.PlayerName).ToList(),
            contractedPlayers,
            contractedGoalkeepers,
            new NextSeasonFinanceProjection(
                playerStanding.Position,
                playerClub.Reputation,
                newReputation,
                playerClub.MonthlySponsorAmount,
                newSponsorAmount,
                playerClub.MonthlyTvRightsAmount,
                newTvRightsAmount,
                currentWageBill,
                contractedWageBill),
            oldDivision,
            newDivision,
            wasPromoted,
            wasRelegated,
            0);
    }

    /// <summary>Cria backup pré-temporada e, apenas se o backup for gravado com sucesso, executa a virada em transação.</summary>
    public static SeasonTransitionResult ExecuteTransitionWithBackup(SaveGameManager saveGameManager, string saveId, SeasonTransitionOptions? options = null)
    {
        // Only the manager is checked here; saveId goes unchecked straight to CreateBackup.
        ArgumentNullException.ThrowIfNull(saveGameManager);
        // The backup timestamp comes from options.UtcNow when given. Otherwise ExecuteTransition
        // reads the clock again, so the two times can differ slightly.
        var now = NormalizeUtc(options?.UtcNow ?? DateTime.UtcNow);
        // If the backup throws, no context is opened and the transition never starts.
        var backup = saveGameManager.CreateBackup(saveId, BackupReason.PreSeasonTransition, now);
        // A fresh context for this save is opened after the backup and disposed when the method
        // returns.
        using var db = saveGameManager.OpenDbContext(saveId);
        // ExecuteTransition leaves the backup path null; the with-expression returns a copy of the
        // result with the path filled in.
        return ExecuteTransition(db, options) with { PreTransitionBackupPath = backup.FilePath };
    }

    /// <summary>
    /// Executa a virada de temporada em uma única transação. Em qualquer falha, o Dispose sem Commit reverte o trabalho pendente,
    /// preservando a temporada anterior ainda aberta.
    /// </summary>
    public static SeasonTransitionResult ExecuteTransition(CareerDbContext db, SeasonTransitionOptions? options = null)
    {
        // A null context fails before a transaction is opened.
        ArgumentNullException.ThrowIfNull(db);
        // This single timestamp is stamped on every transaction, trophy, news item and on
        // LastSavedAtUtc.
        var now = NormalizeUtc(options?.UtcNow ?? DateTime.UtcNow);
        // Everything below runs in this transaction. Any exception, including the phase checks,
        // leaves it uncommitted, and disposal rolls it back.
        using var transaction = db.Database.BeginTransaction();

        // Unlike the preview, entities here are tracked, so the changes made to them are written
        // by SaveChanges.
        var metadata = db.CareerMetadata.SingleOrDefault(m => m.Id == 1)
            ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");
        // This prevents a second run in the same season: after commit the phase is InSeason.
        if (metadata.Phase != CareerPhase.SeasonTransition)
        {
            throw new InvalidOperationException(
                $"Não é possível executar virada de temporada na fase '{metadata.Phase}'.");
        }

        // The finished season is the one CurrentSeasonNumber still points at; it is marked
        // Completed in step 3.
        var finishedSeason = db.Seasons.SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
            ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        var allCompetitions = db.Competitions
            .OrderBy(c => c.Type)
            .ThenBy(c => c.DivisionLevel)
            .ThenBy(c => c.Id)
            .ToList();
        // Leagues are ordered by level, smallest number first. competitions[0] is the top
        // division, and step 4 pairs neighbours in this order.
        var competitions = allCompetitions
            .Where(c => c.Type == CompetitionType.League)
            .OrderBy(c => c.DivisionLevel)
            .ToList();
        // Without a league there is nothing to rank, and the transaction is left uncommitted.
        if (competitions.Count == 0) throw new InvalidOperationException("Competição de liga não encontrada.");
        // No cup means no cup rounds in the calendar and no cup fixtures.
        var cupComp = allCompetitions.FirstOrDefault(c => c.Type == CompetitionType.Cup);

        // Carrega todos os clubes da carreira para despachar premiação e troféus;
        // em seguida separa as divisões com base nos resultados finais da tabela.
        var allClubs = db.Clubs.Include(c => c.Players).OrderBy(c => c.Id).ToList();
        // A duplicate club id would make ToDictionary throw.
        var clubsById = allClubs.ToDictionary(c => c.Id);

        // All competitions' fixtures of the finished season are loaded. The highest round among
        // them dates the prize and loan-return records.
        var seasonFixtures = db.Fixtures
            .Where(f => f.SeasonId == finishedSeason.Id)
            .ToList();

        // 1. Classificação final de cada divisão: campeão, despacho de prêmios, histórico e
        // movimentação entre divisões são decididos a partir da tabela final.
        var standingsByDivision = new Dictionary<int, IReadOnlyList<StandingsEntry>>();
        var finalPositionByClubId = new Dictionary<int, int>(allClubs.Count);
        var divisionSizeByClubId = new Dictionary<int, int>(allClubs.Count);

        foreach (var leagueComp in competitions)
        {
            // Clubs are grouped by their current DivisionLevel, before step 4 changes it.
            var divisionClubs = allClubs.Where(c => c.DivisionLevel == leagueComp.DivisionLevel).ToList();
            var divisionFixtures = seasonFixtures.Where(f => f.CompetitionId == leagueComp.Id).ToList();
            var divisionStandings = CalculateFinalStandings(divisionClubs, divisionFixtures);
            standingsByDivision[leagueComp.DivisionLevel] = divisionStandings;

            foreach (var standing in divisionStandings)
            {
                finalPositionByClubId[standing.ClubId] = standing.Position;
                // The division size is kept per club, because the prize, reputation and TV
                // formulas take the table size of the division the club actually played in.
                divisionSizeByClubId[standing.ClubId] = divisionClubs.Count;
            }
        }

        // competitions[0] has the smallest level number, so its table winner becomes the season
        // champion.
        var topCompetition = competitions[0];
        var championEntry = standingsByDivision[topCompetition.DivisionLevel][0];
        var champion = clubsById[championEntry.ClubId];
        var playerClub = clubsById[metadata.PlayerClubId];
        int oldDivision = playerClub.DivisionLevel;
        // Taken before step 4 changes divisions; it is reported in the result.
        int playerClubFinalPosition = finalPositionByClubId[playerClub.Id];

        // 2. Premiação por divisão e posição final. Se já foi paga, apenas lê o valor do clube do jogador.
        long clubPrize;
        // Prizes are paid only when no Prize transaction exists for the season. This keeps the
        // club balances from being credited twice.
        if (!db.FinancialTransactions.Any(t => t.SeasonId == finishedSeason.Id && t.Category == FinancialCategory.Prize))
        {
            // Example: a season whose last fixture is in round 38 records the prizes in round 38.
            // With no fixtures at all, 38 is used.
            int prizeRound = seasonFixtures.Count > 0 ? seasonFixtures.Max(f => f.RoundNumber) : 38;
            // Stays 0 if the player club appears in no league table.
            clubPrize = 0L;
            foreach (var leagueComp in competitions)
            {
                var standings = standingsByDivision[leagueComp.DivisionLevel];

                foreach (var standing in standings)
                {
                    var club = clubsById[standing.ClubId];
                    // Each club's prize depends on its position, its division's size, whether it
                    // is player-controlled, the difficulty and its division level.
                    long prize = FinancialEngine.CalculateLeaguePrize(standing.Position, standings.Count, club.IsPlayerControlled, metadata.Difficulty, leagueComp.DivisionLevel);
                    // The balance is credited in memory and saved with the first SaveChanges in
                    // step 11.
                    club.Balance += prize;

                    if (club.Id == playerClub.Id) clubPrize = prize;
                    db.FinancialTransactions.Add(new FinancialTransactionEntity
                    {
                        SeasonId = finishedSeason.Id,
                        RoundNumber = prizeRound,
                        ClubId = club.Id,
                        Category = FinancialCategory.Prize,
                        Amount = prize,
                        Description = $"Premiação final — {leagueComp.Name} ({standing.Position}º lugar)",
                        CreatedAtUtc = now
                    });
                }
            }
        }
        else
        {
            // The latest-round prize row of the player club is read back. FirstOrDefault gives 0
            // when that club has none.
            clubPrize = db.FinancialTransactions
                .Where(t => t.SeasonId == finishedSeason.Id && t.ClubId == playerClub.Id && t.Category == FinancialCategory.Prize)
                .OrderByDescending(t => t.RoundNumber)
                .Select(t => t.Amount)
                .FirstOrDefault();
        }

        // 3. Arquivo da tabela final e troféu do campeão de cada divisão.
        foreach (var leagueComp in competitions)
        {
            var standings = standingsByDivision[leagueComp.DivisionLevel];
            // The table is archived only when no archive rows exist for this season and league, so
            // it is never written twice.
            if (!db.SeasonStandingsArchive.Any(a => a.SeasonId == finishedSeason.Id && a.CompetitionId == leagueComp.Id))
            {
                foreach (var standing in standings)
                {
                    db.SeasonStandingsArchive.Add(new SeasonStandingsArchiveEntity
                    {
                        SeasonId = finishedSeason.Id,
                        CompetitionId = leagueComp.Id,
                        ClubId = standing.ClubId,
                        Position = standing.Position,
                        Played = standing.Played,
                        Wins = standing.Wins,
                        Draws = standing.Draws,
                        Losses = standing.Losses,
                        GoalsFor = standing.GoalsFor,
                        GoalsAgainst = standing.GoalsAgainst,
                        GoalDifference = standing.GoalDifference,
                        Points = standing.Points
                    });
                }
            }

            // The division champion is the first entry of that division's table.
            int divisionChampionClubId = standings[0].ClubId;
            // At most one trophy is added per season and league.
            if (!db.Trophies.Any(t => t.SeasonId == finishedSeason.Id && t.CompetitionId == leagueComp.Id))
            {
                db.Trophies.Add(new TrophyEntity
                {
                    SeasonId = finishedSeason.Id,
                    CompetitionId = leagueComp.Id,
                    ClubId = divisionChampionClubId,
                    TitleName = leagueComp.Name,
                    SeasonYearLabel = finishedSeason.YearLabel,
                    AwardedAtUtc = now
                });
            }
        }

        // Only the top-division winner becomes the season champion; lower-division winners get
        // trophies only.
        finishedSeason.ChampionClubId = champion.Id;
        finishedSeason.Status = SeasonStatus.Completed;

        // 4. Promoção e rebaixamento entre divisões vizinhas.
        var promotedClubNames = new List<string>();
        var relegatedClubNames = new List<string>();
        var newDivisionByClubId = allClubs.ToDictionary(c => c.Id, c => c.DivisionLevel);
        // Only neighbouring leagues in level order exchange clubs, so a club moves at most one
        // division per season.
        for (int i = 0; i < competitions.Count - 1; i++)
        {
            var upper = competitions[i];
            var lower = competitions[i + 1];
            var upperStandings = standingsByDivision[upper.DivisionLevel];
            var lowerStandings = standingsByDivision[lower.DivisionLevel];
            // Slots are capped at the table size so Skip and Take never ask for more clubs than
            // exist.
            int relegationSlots = Math.Min(upper.RelegationSlots, upperStandings.Count);
            int promotionSlots = Math.Min(lower.PromotionSlots, lowerStandings.Count);
            // Using the smaller slot count keeps division sizes unchanged. Example: the upper
            // league relegates 4 and the lower promotes 3, so 3 clubs swap each way.
            int swaps = Math.Min(relegationSlots, promotionSlots);
            // With zero slots on either side, the pair exchanges nobody.
            if (swaps <= 0) continue;

            // Skip(Count - swaps) keeps the last swaps entries. Example: 20 clubs and 3 swaps
            // gives positions 18 to 20.
            foreach (var standing in upperStandings.Skip(upperStandings.Count - swaps))
            {
                newDivisionByClubId[standing.ClubId] = lower.DivisionLevel;
                relegatedClubNames.Add(clubsById[standing.ClubId].ShortName);
            }

            // The top swaps entries of the lower table take the freed places.
            foreach (var standing in lowerStandings.Take(swaps))
            {
                newDivisionByClubId[standing.ClubId] = upper.DivisionLevel;
                promotedClubNames.Add(clubsById[standing.ClubId].ShortName);
            }
        }

        foreach (var club in allClubs)
        {
            // DivisionLevel changes here, so step 9's TV rights, the fixtures and the cup use the
            // new divisions, while reputation still uses the old positions.
            club.DivisionLevel = newDivisionByClubId[club.Id];
        }

        int playerNewDivision = playerClub.DivisionLevel;
        // A smaller level number after the swap means the player club went up.
        bool wasPromoted = playerNewDivision < oldDivision;
        bool wasRelegated = playerNewDivision > oldDivision;

        // 5. Fim dos empréstimos vencidos: jogadores voltam ao clube de origem.
        var loanedPlayers = db.Players
            .Where(p => !p.IsRetired && p.LoanOriginClubId != null
                && (p.LoanEndSeason == null || p.LoanEndSeason <= finishedSeason.SeasonNumber))
            .OrderBy(p => p.Id)
            .ToList();
        // The query above selects loans that end now: a player with an origin club whose end
        // season is missing or not after the finished season.
        int loanReturns = 0;
        var loanReturnNotes = new List<string>();
        // Loan returns are recorded in the same round as the prizes: the last round of the
        // finished season, or 38 when no fixtures exist.
        int loanReturnRound = seasonFixtures.Count > 0 ? seasonFixtures.Max(f => f.RoundNumber) : 38;
        foreach (var player in loanedPlayers)
        {
            // The loan club id is kept before ClubId is overwritten, so it can become FromClubId
            // in the transfer record.
            int? loanClubId = player.ClubId;
            int originClubId = player.LoanOriginClubId!.Value;
            // If the origin club is not among the career's clubs, the loan fields are cleared. The
            // player stays where he is, with no transfer record, and is not counted as a return.
            if (!clubsById.TryGetValue(originClubId, out var originClub))
            {
                player.LoanOriginClubId = null;
                player.LoanEndSeason = null;
                player.LoanWageSharePercent = 0;
                continue;
            }

            if (loanClubId.HasValue && clubsById.TryGetValue(loanClubId.Value, out var loanClub))
            {
                // The player is taken out of the loan club's loaded collection so step 11's lineup
                // refresh no longer sees him there.
                loanClub.Players.Remove(player);
                // Set-piece roles that pointed at the leaving player are cleared, so
                // RefreshClubLineupAndTakers picks new takers for them.
                if (loanClub.PenaltyTakerId == player.Id) loanClub.PenaltyTakerId = null;
                if (loanClub.FreeKickTakerId == player.Id) loanClub.FreeKickTakerId = null;
                if (loanClub.CornerTakerId == player.Id) loanClub.CornerTakerId = null;

                // A news note is added only when the player club is on either side of the loan.
                if (loanClub.Id == playerClub.Id)
                {
                    loanReturnNotes.Add($"{player.Name} retornou ao {originClub.ShortName}");
                }
                else if (originClub.Id == playerClub.Id)
                {
                    loanReturnNotes.Add($"{player.Name} retornou do empréstimo no {loanClub.ShortName}");
                }
            }

            // ClubId and the Club navigation are set together so both reflect the origin club
            // before saving.
            player.ClubId = originClub.Id;
            player.Club = originClub;
            player.LoanOriginClubId = null;
            player.LoanEndSeason = null;
            player.LoanWageSharePercent = 0;
            player.LineupSlot = null;
            player.IsListedForSale = false;
            // The Contains check stops the player from being added twice to the origin club's
            // collection.
            if (!originClub.Players.Contains(player)) originClub.Players.Add(player);

            // A zero-fee LoanReturn record is written. Its FromClubId is null if the player had no
            // club while on loan.
            db.TransferRecords.Add(new TransferRecordEntity
            {
                SeasonId = finishedSeason.Id,
                RoundNumber = loanReturnRound,
                PlayerId = player.Id,
                FromClubId = loanClubId,
                ToClubId = originClub.Id,
                Fee = 0L,
                MonthlySalary = player.MonthlySalary,
                Kind = TransferKind.LoanReturn
            });
            loanReturns++;
        }

        // 6. Desenvolvimento etário, aposentadoria e envelhecimento.
        var statsByPlayerId = AggregateStatsByPlayer(db.PlayerSeasonStats
            .AsNoTracking()
            .Where(s => s.SeasonId == finishedSeason.Id)
            .ToList());

        // The context hands back the instances it already tracks, so the loan changes above are
        // visible here. This list is the working roster for steps 6 to 11 and gains the youth
        // players in step 8.
        var activePlayers = db.Players
            .Where(p => !p.IsRetired)
            .OrderBy(p => p.Id)
            .ToList();
        // Retirements are counted per former club before ClubId is cleared; step 8 uses the counts
        // to size each club's youth intake.
        var retirementsByClubId = new Dictionary<int, int>();
        int retiredCount = 0;
        foreach (var player in activePlayers)
        {
            statsByPlayerId.TryGetValue(player.Id, out var stat);
            // Development runs after the loan returns, so the evaluation input carries each
            // returning player's origin club id.
            var outcome = SeasonDevelopmentEngine.EvaluatePlayer(ToDevelopmentInput(player, stat), metadata.CareerSeed, finishedSeason.SeasonNumber);

            // A retiring player is taken off his club with no salary, value, loan, lineup or sale
            // listing; only his new age is stored.
            if (outcome.IsRetiring)
            {
                retiredCount++;
                if (player.ClubId is int retiringClubId) retirementsByClubId[retiringClubId] = retirementsByClubId.GetValueOrDefault(retiringClubId) + 1;
                // Retirees keep their ability attributes; only active players get the new ones
                // below.
                player.Age = outcome.NewAge;
                player.IsRetired = true;
                player.ClubId = null;
                player.LoanOriginClubId = null;
                player.LoanEndSeason = null;
                player.LoanWageSharePercent = 0;
                player.LineupSlot = null;
                player.IsListedForSale = false;
                player.MonthlySalary = 0L;
                player.MarketValue = 0L;
                player.InjuryRounds = 0;
                player.YellowCardsAccumulated = 0;
                player.SuspendedRounds = 0;
            }
            else
            {
                // Every developed attribute, overall and potential replace the old values before
                // contracts, market values and lineups are worked out.
                player.Age = outcome.NewAge;
                player.Velocity = outcome.Velocity;
                player.Finishing = outcome.Finishing;
                player.Passing = outcome.Passing;
                player.Technique = outcome.Technique;
                player.Defense = outcome.Defense;
                player.Strength = outcome.Strength;
                player.Stamina = outcome.Stamina;
                player.Goalkeeping = outcome.Goalkeeping;
                player.Overall = outcome.NewOverall;
                player.Potential = outcome.Potential;

                // Frescor do novo ano.
                player.Energy = 100.0;
                // Morale is pulled halfway toward 55 and clamped to 45 to 75. Example: 90 becomes
                // 72.5, and 20 becomes 37.5 and is raised to 45.
                player.Morale = Math.Clamp((player.Morale + 55.0) / 2.0, 45.0, 75.0);
                player.InjuryRounds = 0;
                player.YellowCardsAccumulated = 0;
                player.SuspendedRounds = 0;
                player.IsListedForSale = false;
            }
        }

        int nextSeasonNumber = finishedSeason.SeasonNumber + 1;
        // The same label rule as the preview applies, so both report the same next year label.
        string nextYearLabel = ResolveNextYearLabel(finishedSeason.YearLabel, nextSeasonNumber);

        // 7. Contratos vencidos: o clube do jogador segue a lista escolhida (ou o critério padrão);
        // os clubes da IA decidem por elenco e folha salarial.
        int contractsRenewed = 0;
        int playersReleased = 0;
        // A null list means the default rule decides. A non-null empty list renews nobody at the
        // player club.
        var renewPlayerIds = options?.RenewPlayerIds?.ToHashSet();
        foreach (var club in allClubs)
        {
            // activePlayers still holds the players retired in step 6, so IsRetired is filtered
            // again.
            var clubActivePlayers = activePlayers.Where(p => !p.IsRetired && p.ClubId == club.Id).ToList();
            // AI clubs decide in this order, best overall first, then younger, then lower id, so
            // the best players claim squad and wage room first.
            var expiring = clubActivePlayers
                .Where(p => p.ContractEndSeason <= finishedSeason.SeasonNumber)
                .OrderByDescending(p => p.Overall)
                .ThenBy(p => p.Age)
                .ThenBy(p => p.Id)
                .ToList();
            // A club with no expiring contracts is skipped entirely.
            if (expiring.Count == 0) continue;

            if (club.IsPlayerControlled)
            {
                foreach (var player in expiring)
                {
                    // Age and overall here are the values after step 6, matching the flag the
                    // preview shows per candidate.
                    bool renew = renewPlayerIds is null
                        ? player.Overall >= 64 || player.Age <= 24 || player.PrimaryPosition == Position.GOL
                        : renewPlayerIds.Contains(player.Id);
                    if (renew)
                    {
                        // Example: next season 4 and age 25 gives an end of season 5; age 34 gives
                        // season 4.
                        int years = player.Age >= 34 ? 1 : 2;
                        player.ContractEndSeason = nextSeasonNumber + years - 1;
                        // A renewed player is paid a new salary from his updated overall and age,
                        // at the career's difficulty.
                        player.MonthlySalary = FinancialEngine.CalculateMonthlySalary(player.Overall, player.Age, true, metadata.Difficulty);
                        contractsRenewed++;
                    }
                    else
                    {
                        // A released player loses his club but stays active and keeps his salary
                        // and attributes.
                        ReleaseToFreeAgents(player, nextSeasonNumber);
                        playersReleased++;
                    }
                }

                continue;
            }

            // AI clubs are handled by the squad-size and wage-cap rules in ProcessAiClubRenewals.
            ProcessAiClubRenewals(club, clubActivePlayers, expiring, nextSeasonNumber);
        }

        // 8. Base de juniores: reposição das aposentadorias e complemento de elencos curtos.
        int youthInserted = 0;
        int playerClubYouthJoined = 0;
        int playerClubWonderkids = 0;
        var playerClubYouthNames = new List<string>();
        var wonderkidDescriptions = new List<string>();
        // Youth intake runs after the releases, so each club's counts leave out players it just
        // let go.
        foreach (var club in allClubs)
        {
            // Squad, position counts and names are rebuilt per club and then updated as youths are
            // added, so the top-up loop sees the latest state.
            var clubPlayers = activePlayers.Where(p => !p.IsRetired && p.ClubId == club.Id).ToList();
            var positionCounts = clubPlayers
                .GroupBy(p => p.PrimaryPosition)
                .ToDictionary(g => g.Key, g => g.Count());
            var existingNames = clubPlayers.Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // The retirement count from step 6 drives how many replacements the engine may
            // generate.
            var intake = SeasonDevelopmentEngine.GenerateClubYouthIntake(
                new YouthIntakeClubInput(
                    club.Id,
                    club.TargetSquadLevel,
                    club.Reputation,
                    club.IsPlayerControlled,
                    metadata.Difficulty,
                    retirementsByClubId.GetValueOrDefault(club.Id),
                    clubPlayers.Count,
                    positionCounts,
                    existingNames),
                metadata.CareerSeed,
                nextSeasonNumber);
            foreach (var youth in intake)
            {
                // Youth entities have no id until SaveChanges in step 11 assigns one.
                var youthPlayer = CreateYouthEntity(youth);
                db.Players.Add(youthPlayer);
                // Added to activePlayers so market values, lineups and fixtures below include the
                // new players.
                activePlayers.Add(youthPlayer);
                clubPlayers.Add(youthPlayer);
                existingNames.Add(youthPlayer.Name);
                // A missing position key starts at 0 and becomes 1.
                positionCounts[youthPlayer.PrimaryPosition] = positionCounts.GetValueOrDefault(youthPlayer.PrimaryPosition) + 1;
                youthInserted++;

                if (club.IsPlayerControlled)
                {
                    playerClubYouthJoined++;
                    playerClubYouthNames.Add(youthPlayer.Name);
                    // Only youths from the main intake of the player club can be counted as
                    // wonderkids; top-up players never are.
                    if (youth.IsWonderkid)
                    {
                        playerClubWonderkids++;
                        wonderkidDescriptions.Add($"{youthPlayer.Name} ({youthPlayer.PrimaryPosition}, OVR {youthPlayer.Overall})");
                    }
                }
            }

            // The loop runs while a club has fewer than 18 players or fewer than 2 goalkeepers. It
            // stops at 28 players, after 10 attempts, or when the engine returns nobody.
            int extraAttempts = 0;
            while ((clubPlayers.Count < 18 || positionCounts.GetValueOrDefault(Position.GOL) < 2)
                && clubPlayers.Count < 28
                && extraAttempts < 10)
            {
                extraAttempts++;
                // Each attempt asks for one replacement, with the career seed varied by the
                // attempt number so repeated calls can produce different players.
                var extraIntake = SeasonDevelopmentEngine.GenerateClubYouthIntake(
                    new YouthIntakeClubInput(
                        club.Id,
                        club.TargetSquadLevel,
                        club.Reputation,
                        club.IsPlayerControlled,
                        metadata.Difficulty,
                        1,
                        clubPlayers.Count,
                        positionCounts,
                        existingNames),
                    metadata.CareerSeed ^ ((ulong)extraAttempts * 0x9E37_79B9_7F4A_7C15UL),
                    nextSeasonNumber);
                // An empty result ends the top-up for this club, even if it is still short.
                if (extraIntake.Count == 0) break;

                // Only the first generated player is used per attempt, so each attempt adds at
                // most one player.
                var extraPlayer = CreateYouthEntity(extraIntake[0]);
                db.Players.Add(extraPlayer);
                activePlayers.Add(extraPlayer);
                clubPlayers.Add(extraPlayer);
                existingNames.Add(extraPlayer.Name);
                positionCounts[extraPlayer.PrimaryPosition] = positionCounts.GetValueOrDefault(extraPlayer.PrimaryPosition) + 1;
                youthInserted++;

                if (club.IsPlayerControlled)
                {
                    playerClubYouthJoined++;
                    playerClubYouthNames.Add(extraPlayer.Name);
                }
            }
        }

        // 9. Reputação, patrocínio e direitos de TV a partir da posição final.
        foreach (var club in allClubs)
        {
            // The position comes from the division table the club played in during the finished
            // season.
            int finalPosition = finalPositionByClubId[club.Id];
            int divisionSize = divisionSizeByClubId.GetValueOrDefault(club.Id, 20);
            // The new PreviousSeasonPosition is used by cup participant selection in step 11.
            club.PreviousSeasonPosition = finalPosition;
            // Reputation moves by the finishing rule in AdjustClubReputation, and the new value
            // feeds both income figures.
            club.Reputation = AdjustClubReputation(club.Reputation, finalPosition, divisionSize);
            club.MonthlySponsorAmount = FinancialEngine.CalculateMonthlySponsor(club.Reputation);
            // TV rights use the new position data together with the DivisionLevel set in step 4.
            club.MonthlyTvRightsAmount = FinancialEngine.CalculateMonthlyTvRights(club.Reputation, finalPosition, divisionSize, club.DivisionLevel);
        }

        // 10. Evolução de valores de mercado dos jogadores em atividade.
        foreach (var player in activePlayers.Where(p => !p.IsRetired))
        {
            // Values use the post-development ratings and the contract ends set in step 7, valued
            // for the next season.
            player.MarketValue = TransferMarketService.CalculateFairMarketValue(player.Overall, player.Age, player.Potential, nextSeasonNumber, player.ContractEndSeason);
        }

        // 11. Nova temporada, escalações e calendário.
        var newSeason = new SeasonEntity
        {
            SeasonNumber = nextSeasonNumber,
            YearLabel = nextYearLabel,
            Status = SeasonStatus.Active,
            ChampionClubId = null
        };
        // The new season starts Active, with no champion.
        db.Seasons.Add(newSeason);
        // This first save generates newSeason.Id and the youth players' ids. Fixtures need the
        // season id, and the lineup refresh maps slots by player id.
        db.SaveChanges();

        // Each club's current squad goes through the lineup refresh, after releases, loan returns
        // and youth intake.
        foreach (var club in allClubs)
        {
            var clubPlayers = activePlayers.Where(p => !p.IsRetired && p.ClubId == club.Id).ToList();
            // AI clubs always get a fresh lineup; the player club keeps its own unless its
            // starting eleven is no longer complete.
            RefreshClubLineupAndTakers(club, clubPlayers);
        }

        // The new league calendar copies the number of distinct league rounds played in the
        // finished season, with a minimum of 1.
        var leagueRoundCount = seasonFixtures.Where(f => competitions.Any(c => c.Id == f.CompetitionId)).Select(f => f.RoundNumber).Distinct().Count();
        // A missing cup is passed as 0 teams.
        var calendar = SeasonCalendarBuilder.Build(Math.Max(1, leagueRoundCount), cupComp?.TeamsCount ?? 0);
        // This holds a running match index per calendar round, shared by all divisions and the
        // cup, so every fixture in a round gets a different index for its match seed.
        var fixturesPerRound = new Dictionary<int, int>();
        int fixturesCreated = 0;
        foreach (var leagueComp in competitions)
        {
            // Each division gets its own schedule seed, derived from the career seed, its level
            // and the new season number.
            ulong scheduleSeed = SeedDerivation.DeriveSubSeed(metadata.CareerSeed, ScheduleDomainTag ^ (ulong)leagueComp.DivisionLevel, (ulong)newSeason.SeasonNumber);
            // Clubs are taken in their new divisions, sorted by id, so the generator gets the same
            // input for the same clubs.
            var divisionClubIds = allClubs
                .Where(c => c.DivisionLevel == leagueComp.DivisionLevel)
                .Select(c => c.Id)
                .OrderBy(id => id)
                .ToList();
            foreach (var scheduled in ScheduleGenerator.GenerateDoubleRoundRobin(divisionClubIds, scheduleSeed))
            {
                // The league round is mapped to its slot in the combined calendar.
                int calendarRound = calendar.LeagueToCalendarRound[scheduled.RoundNumber];
                // Example: if division 1 already has 10 matches in this calendar round, the first
                // division 2 match there gets index 10.
                fixturesPerRound.TryGetValue(calendarRound, out var matchIndex);
                fixturesPerRound[calendarRound] = matchIndex + 1;
                fixturesCreated++;
                db.Fixtures.Add(new FixtureEntity
                {
                    SeasonId = newSeason.Id,
                    CompetitionId = leagueComp.Id,
                    RoundNumber = calendarRound,
                    HomeClubId = scheduled.HomeClubId,
                    AwayClubId = scheduled.AwayClubId,
                    MatchSeed = SeedDerivation.DeriveMatchSeed(metadata.CareerSeed, newSeason.SeasonNumber, calendarRound, matchIndex),
                    EngineVersion = EngineConstants.CurrentVersion,
                    Status = FixtureStatus.Scheduled
                });
            }
        }

        // Only the cup's first round is generated, and only when a cup exists and the calendar
        // placed at least one cup round.
        if (cupComp is not null && calendar.CupCalendarRounds.Count > 0)
        {
            int cupRound = calendar.CupCalendarRounds[0];
            // Candidates carry the new division, the previous position and the reputation set in
            // step 9; the player club id is passed to the selection as well.
            var participants = CupBracketGenerator.SelectParticipants(
                allClubs.Select(c => new CupCandidateClub(c.Id, c.DivisionLevel, c.PreviousSeasonPosition, c.Reputation)).ToList(),
                cupComp.TeamsCount,
                playerClub.Id);
            // The cup draw seed is derived separately from the league schedule seeds.
            ulong cupSeed = SeedDerivation.DeriveSubSeed(metadata.CareerSeed, CupDomainTag, (ulong)newSeason.SeasonNumber);
            var matchups = CupBracketGenerator.GenerateFirstRound(participants, cupSeed);
            // Every first-round cup fixture gets the same stage label, based on the cup's team
            // count.
            string stageLabel = CupBracketGenerator.GetStageLabel(cupComp.TeamsCount);
            foreach (var matchup in matchups)
            {
                // Cup matches continue the index sequence of the league matches already placed in
                // that calendar round.
                fixturesPerRound.TryGetValue(cupRound, out var matchIndex);
                fixturesPerRound[cupRound] = matchIndex + 1;
                fixturesCreated++;
                db.Fixtures.Add(new FixtureEntity
                {
                    SeasonId = newSeason.Id,
                    CompetitionId = cupComp.Id,
                    RoundNumber = cupRound,
                    HomeClubId = matchup.HomeClubId,
                    AwayClubId = matchup.AwayClubId,
                    StageLabel = stageLabel,
                    MatchSeed = SeedDerivation.DeriveMatchSeed(metadata.CareerSeed, newSeason.SeasonNumber, cupRound, matchIndex),
                    EngineVersion = EngineConstants.CurrentVersion,
                    Status = FixtureStatus.Scheduled
                });
            }
        }

        // 12. Notícias de abertura da temporada.
        var newCompetition = competitions.FirstOrDefault(c => c.DivisionLevel == playerNewDivision) ?? topCompetition;
        // The opening news names the player club's new league, falling back to the top league, and
        // quotes the income set in step 9.
        db.NewsItems.Add(new NewsItemEntity
        {
            SeasonId = newSeason.Id,
            RoundNumber = 1,
            Category = NewsCategory.General,
            Headline = $"Temporada {newSeason.YearLabel} aberta! Janela de transferências liberada até a R18",
            Body = $"A nova edição de {newCompetition.Name} ({newSeason.YearLabel}) começou! " +
                   $"O {playerClub.ShortName} inicia o campeonato com cotas atualizadas de Patrocínio " +
                   $"({FinancialEngine.FormatCurrency(playerClub.MonthlySponsorAmount)}/mês) e Direitos de TV " +
                   $"({FinancialEngine.FormatCurrency(playerClub.MonthlyTvRightsAmount)}/mês).",
            RelatedClubId = playerClub.Id,
            IsRead = false,
            CreatedAtUtc = now
        });

        // Division-movement news is added only when at least one pair of leagues swapped clubs.
        if (promotedClubNames.Count > 0 || relegatedClubNames.Count > 0)
        {
            db.NewsItems.Add(new NewsItemEntity
            {
                SeasonId = newSeason.Id,
                RoundNumber = 1,
                Category = NewsCategory.General,
                Headline = "Movimentação entre divisões define a nova Série A e Série B",
                Body = $"Subiram: {string.Join(", ", promotedClubNames)}. Desceram: {string.Join(", ", relegatedClubNames)}.",
                RelatedClubId = playerClub.Id,
                IsRead = false,
                CreatedAtUtc = now
            });
        }

        // Wonderkid news, when present, replaces the general youth news; only one of the two is
        // written.
        if (wonderkidDescriptions.Count > 0)
        {
            db.NewsItems.Add(new NewsItemEntity
            {
                SeasonId = newSeason.Id,
                RoundNumber = 1,
                Category = NewsCategory.General,
                Headline = $"Joia 5★ na base! {playerClub.ShortName} promove destaque para o elenco principal",
                Body = $"As categorias de base do {playerClub.ShortName} revelaram um talento especial para a temporada {newSeason.YearLabel}: {string.Join(", ", wonderkidDescriptions)}.",
                RelatedClubId = playerClub.Id,
                IsRead = false,
                CreatedAtUtc = now
            });
        }
        else if (playerClubYouthNames.Count > 0)
        {
            db.NewsItems.Add(new NewsItemEntity
            {
                SeasonId = newSeason.Id,
                RoundNumber = 1,
                Category = NewsCategory.General,
                Headline = $"Base em alta: {playerClub.ShortName} promove {playerClubYouthNames.Count} jovem(ns)",
                Body = $"Para a temporada {newSeason.YearLabel}, o {playerClub.ShortName} integrou ao elenco principal: {string.Join(", ", playerClubYouthNames)}.",
                RelatedClubId = playerClub.Id,
                IsRead = false,
                CreatedAtUtc = now
            });
        }

        // The loan news lists only returns that involved the player club.
        if (loanReturnNotes.Count > 0)
        {
            db.NewsItems.Add(new NewsItemEntity
            {
                SeasonId = newSeason.Id,
                RoundNumber = 1,
                Category = NewsCategory.Transfer,
                Headline = $"Fim de empréstimos: {loanReturnNotes.Count} movimentação(ões) no elenco",
                Body = string.Join("; ", loanReturnNotes) + ".",
                RelatedClubId = playerClub.Id,
                IsRead = false,
                CreatedAtUtc = now
            });
        }

        // 13. Objetivo da Diretoria e abertura da nova fase da carreira.
        int divisionClubCount = allClubs.Count(c => c.DivisionLevel == playerClub.DivisionLevel);
        // A league with a smaller level number means the player club can still go up; this goes to
        // the board objective generator.
        bool hasHigherDivision = competitions.Any(c => c.DivisionLevel < playerClub.DivisionLevel);
        // The objective uses the player club's new division, reputation and division size after
        // steps 4 and 9.
        var boardObjective = BoardObjectiveService.GenerateSeasonObjective(playerClub.DivisionLevel, playerClub.Reputation, divisionClubCount, hasHigherDivision, metadata.Difficulty);

        // Advancing the season and setting the phase to InSeason is what makes a repeated call
        // fail the phase check.
        metadata.CurrentSeasonNumber = newSeason.SeasonNumber;
        metadata.CurrentRound = 1;
        metadata.Phase = CareerPhase.InSeason;
        metadata.BoardObjectiveType = boardObjective.ObjectiveType;
        metadata.BoardTargetMaxPosition = boardObjective.TargetMaxPosition;
        // Board confidence restarts at 75 each season, and any sacking and pending job offers are
        // cleared.
        metadata.BoardConfidence = 75;
        metadata.IsSacked = false;
        metadata.PendingJobOffersJson = null;
        metadata.LastSavedAtUtc = now;

        // This second save writes everything added since the first, including the fixtures, news
        // and metadata.
        db.SaveChanges();
        // The hook runs after saving but before commit. If it throws, both saves are rolled back.
        options?.BeforeCommitHook?.Invoke(db);
        transaction.Commit();
        // The backup path is null here; ExecuteTransitionWithBackup fills it in.
        return new SeasonTransitionResult(
            finishedSeason.SeasonNumber,
            finishedSeason.YearLabel,
            newSeason.SeasonNumber,
            newSeason.YearLabel,
            champion.Id,
            champion.ShortName,
            playerClubFinalPosition,
            clubPrize,
            retiredCount,
            youthInserted,
            contractsRenewed,
            playersReleased,
            playerClubYouthJoined,
            playerClubWonderkids,
            playerClub.MonthlySponsorAmount,
            playerClub.MonthlyTvRightsAmount,
            fixturesCreated,
            null,
            oldDivision,
            playerNewDivision,
            wasPromoted,
            wasRelegated,
            loanReturns);
    }

    // ── Auxiliares ────────────────────────────────────────────────────────────────

    public static int AdjustClubReputation(int currentReputation, int finalPosition, int totalClubs)
    {
        // Example with 20 clubs: 1st gets +2, 2nd to 4th +1, and 17th to 20th -1, because they are
        // above 16. With 6 clubs the cut-off is Math.Max(4, 2) = 4, so 5th and 6th lose one. The
        // result is clamped to 45 to 92.
        int delta;
        if (finalPosition <= 4)
        {
            delta = finalPosition == 1 ? 2 : 1;
        }
        else if (finalPosition > Math.Max(4, totalClubs - 4))
        {
            delta = -1;
        }
        else
        {
            delta = 0;
        }

        return Math.Clamp(currentReputation + delta, 45, 92);
    }

    /// <summary>
    /// Merges one player's rows from several competitions into a single total, keyed by player id.
    /// </summary>
    private static Dictionary<int, PlayerSeasonStatEntity> AggregateStatsByPlayer(IReadOnlyList<PlayerSeasonStatEntity> stats)
    {
        var aggregated = new Dictionary<int, PlayerSeasonStatEntity>();
        foreach (var stat in stats)
        {
            if (!aggregated.TryGetValue(stat.PlayerId, out var total))
            {
                // The first row seen supplies the club, season, competition and Player of the
                // total.
                total = new PlayerSeasonStatEntity
                {
                    PlayerId = stat.PlayerId,
                    ClubId = stat.ClubId,
                    SeasonId = stat.SeasonId,
                    CompetitionId = stat.CompetitionId,
                    Player = stat.Player
                };
                aggregated[stat.PlayerId] = total;
            }

            total.MatchesPlayed += stat.MatchesPlayed;
            total.MinutesPlayed += stat.MinutesPlayed;
            total.Goals += stat.Goals;
            total.Assists += stat.Assists;
            total.RatingSum += stat.RatingSum;
            total.RatedMatchesCount += stat.RatedMatchesCount;
            // The average is recomputed from the summed ratings. Example: 14.0 over 2 matches plus
            // 21.0 over 3 gives 35.0 / 5 = 7.0; with no rated matches it is 0.0.
            total.AverageRating = total.RatedMatchesCount > 0 ? total.RatingSum / total.RatedMatchesCount : 0.0;
            total.ManOfTheMatchAwards += stat.ManOfTheMatchAwards;
        }

        return aggregated;
    }

    /// <summary>
    /// Builds a final table from the given clubs and fixtures; the calling methods filter both to
    /// one division.
    /// </summary>
    private static IReadOnlyList<StandingsEntry> CalculateFinalStandings(List<ClubEntity> clubs, List<FixtureEntity> seasonFixtures)
    {
        var standingsClubs = clubs.Select(c => new StandingsClub(c.Id, c.ShortName)).ToList();
        // Fixtures not completed or missing a score are left out, so unplayed games count for
        // nobody.
        var results = seasonFixtures
            .Where(f => f.Status == FixtureStatus.Completed && f.HomeGoals.HasValue && f.AwayGoals.HasValue)
            .Select(f => new PlayedMatchResult(f.HomeClubId, f.AwayClubId, f.HomeGoals!.Value, f.AwayGoals!.Value))
            .ToList();
        return StandingsCalculator.Calculate(standingsClubs, results, 5);
    }

    private static long ReadOrCalculateClubPrize(CareerDbContext db, int seasonId, ClubEntity club, int finalPosition, int totalClubs, DifficultyLevel difficulty, int divisionLevel)
    {
        // Casting the amount to long? lets a missing row yield null, so a paid prize of 0 is still
        // told apart from no prize paid.
        long? paidPrize = db.FinancialTransactions.AsNoTracking()
            .Where(t => t.SeasonId == seasonId && t.ClubId == club.Id && t.Category == FinancialCategory.Prize)
            .OrderByDescending(t => t.RoundNumber)
            .Select(t => (long?)t.Amount)
            .FirstOrDefault();
        // This calculation matches the one ExecuteTransition uses when it pays prizes.
        return paidPrize ?? FinancialEngine.CalculateLeaguePrize(finalPosition, totalClubs, club.IsPlayerControlled, difficulty, divisionLevel);
    }

    private static SeasonPodiumClubSummary ToPodiumSummary(StandingsEntry entry, ClubEntity club, int playerClubId)
    {
        // Combines the table entry with the club's display fields and flags the player club.
        return new SeasonPodiumClubSummary(
            entry.Position,
            club.Id,
            club.Name,
            club.ShortName,
            club.Abbreviation,
            club.PrimaryColor,
            club.SecondaryColor,
            club.CrestFile,
            entry.Points,
            entry.Wins,
            entry.Draws,
            entry.Losses,
            entry.GoalDifference,
            club.Id == playerClubId);
    }

    private static SeasonIndividualAwardSummary? ResolveTopScorer(List<PlayerSeasonStatEntity> stats, Dictionary<int, ClubEntity> clubsById, int playerClubId)
    {
        // Only scorers count. Ties go to more assists, then fewer minutes, then higher rating,
        // then lower id.
        var best = stats
            .Where(s => s.Goals > 0 && s.Player != null)
            .OrderByDescending(s => s.Goals)
            .ThenByDescending(s => s.Assists)
            .ThenBy(s => s.MinutesPlayed)
            .ThenByDescending(s => s.AverageRating)
            .ThenBy(s => s.PlayerId)
            .FirstOrDefault();
        // Null when nobody scored in the competition.
        return best is null ? null : ToAwardSummary(best, clubsById, playerClubId);
    }

    private static SeasonIndividualAwardSummary? ResolvePlayerOfTheSeason(List<PlayerSeasonStatEntity> stats, Dictionary<int, ClubEntity> clubsById, int playerClubId)
    {
        // Players with no rated match cannot win; with none at all there is no award.
        var rated = stats.Where(s => s.RatedMatchesCount > 0 && s.Player != null).ToList();
        if (rated.Count == 0) return null;

        int maxRatedMatches = rated.Max(s => s.RatedMatchesCount);
        // The minimum is half the most rated matches, at least 1 and at most 10. Example: a max of
        // 38 gives 19, capped to 10; a max of 5 gives 2; a max of 1 gives 0, raised to 1.
        int minMatches = Math.Min(10, Math.Max(1, maxRatedMatches / 2));
        // The highest average rating wins. Ties go to more man-of-the-match awards, then goals,
        // then assists, then lower id.
        var best = rated
            .Where(s => s.RatedMatchesCount >= minMatches)
            .OrderByDescending(s => s.AverageRating)
            .ThenByDescending(s => s.ManOfTheMatchAwards)
            .ThenByDescending(s => s.Goals)
            .ThenByDescending(s => s.Assists)
            .ThenBy(s => s.PlayerId)
            .FirstOrDefault();
        return best is null ? null : ToAwardSummary(best, clubsById, playerClubId);
    }

    private static SeasonIndividualAwardSummary ToAwardSummary(PlayerSeasonStatEntity stat, Dictionary<int, ClubEntity> clubsById, int playerClubId)
    {
        // If the club is not found, placeholder short name and abbreviation are used instead of
        // failing.
        clubsById.TryGetValue(stat.ClubId, out var club);
        return new SeasonIndividualAwardSummary(
            stat.PlayerId,
            stat.Player!.Name,
            stat.Player.PrimaryPosition,
            stat.ClubId,
            club?.ShortName ?? "Clube",
            club?.Abbreviation ?? "---",
            stat.MatchesPlayed,
            stat.Goals,
            stat.Assists,
            stat.AverageRating,
            stat.ManOfTheMatchAwards,
            stat.ClubId == playerClubId);
    }

    private static PlayerDevelopmentInput ToDevelopmentInput(PlayerEntity player, PlayerSeasonStatEntity? stat)
    {
        // A null stat becomes zero matches, zero minutes and a 0.0 rating.
        return new PlayerDevelopmentInput(
            player.Id,
            player.Name,
            player.ClubId,
            player.PrimaryPosition,
            player.Age,
            player.HeightCm,
            player.Velocity,
            player.Finishing,
            player.Passing,
            player.Technique,
            player.Defense,
            player.Strength,
            player.Stamina,
            player.Goalkeeping,
            player.Overall,
            player.Potential,
            stat?.MatchesPlayed ?? 0,
            stat?.MinutesPlayed ?? 0,
            stat?.AverageRating ?? 0.0,
            player.MonthlySalary,
            player.ContractEndSeason);
    }

    /// <summary>
    /// Decides renewals for an AI club, starting from the players whose contracts are not expiring
    /// and growing the squad and wage bill as players are kept.
    /// </summary>
    private static void ProcessAiClubRenewals(ClubEntity club, List<PlayerEntity> clubActivePlayers, List<PlayerEntity> expiring, int newSeasonNumber)
    {
        var retained = clubActivePlayers.Where(p => !expiring.Contains(p)).ToList();
        int squadSize = retained.Count;
        int goalkeepers = retained.Count(p => p.PrimaryPosition == Position.GOL);
        // Renewals beyond depth needs stop once the squad reaches 23.
        const int targetSquadSize = 23;
        // Income is the sponsor plus TV amounts held before step 9 updates them.
        long monthlyIncome = club.MonthlySponsorAmount + club.MonthlyTvRightsAmount;
        long wageBill = retained.Sum(p => p.MonthlySalary);
        // Example: monthly income of 1,000,000 gives a cap of 920,000.
        long wageCap = (long)Math.Round(monthlyIncome * 0.92, MidpointRounding.AwayFromZero);

        foreach (var player in expiring)
        {
            bool isGoalkeeper = player.PrimaryPosition == Position.GOL;
            // AI salaries always use the non-player flag and Normal difficulty, whatever the
            // career difficulty is.
            long salary = FinancialEngine.CalculateMonthlySalary(player.Overall, player.Age, false, DifficultyLevel.Normal);
            // && binds tighter than ||. A player is needed when the squad is under 20, or when he
            // is a goalkeeper and fewer than 2 keepers are kept.
            bool neededForDepth = squadSize < 20 || isGoalkeeper && goalkeepers < 2;
            // A player is worth keeping when the squad is under 23, and his salary fits under the
            // cap or his overall is within 2 of the target level, and he is 34 or younger or at
            // least at the target level.
            bool worthKeeping = squadSize < targetSquadSize
                && (wageBill + salary <= wageCap || player.Overall >= club.TargetSquadLevel - 2)
                && (player.Age <= 34 || player.Overall >= club.TargetSquadLevel);

            if (neededForDepth || worthKeeping)
            {
                // AI clubs give a single year from age 33, one year earlier than the player club's
                // rule.
                int years = player.Age >= 33 ? 1 : 2;
                player.ContractEndSeason = newSeasonNumber + years - 1;
                player.MonthlySalary = salary;
                // The running totals grow with each kept player, so later, weaker players in the
                // order face a fuller squad and wage bill.
                squadSize++;
                wageBill += salary;
                if (isGoalkeeper) goalkeepers++;
            }
            else
            {
                ReleaseToFreeAgents(player, newSeasonNumber);
            }
        }
    }

    private static void ReleaseToFreeAgents(PlayerEntity player, int newSeasonNumber)
    {
        // The player becomes a free agent: no club, lineup slot or sale listing.
        player.ClubId = null;
        player.LineupSlot = null;
        player.IsListedForSale = false;
        // The contract end is set to the new season number, while the salary is left as it was.
        player.ContractEndSeason = newSeasonNumber;
    }

    private static PlayerEntity CreateYouthEntity(YouthIntakePlayer youth)
    {
        // A youth gets no secondary positions, full energy, morale of 60 and no lineup slot; a
        // blank full name falls back to the short name.
        return new PlayerEntity
        {
            Name = youth.Name,
            FullName = string.IsNullOrWhiteSpace(youth.FullName) ? youth.Name : youth.FullName,
            Age = youth.Age,
            HeightCm = youth.HeightCm,
            PreferredFoot = youth.PreferredFoot,
            PrimaryPosition = youth.PrimaryPosition,
            SecondaryPositions = string.Empty,
            Velocity = youth.Velocity,
            Finishing = youth.Finishing,
            Passing = youth.Passing,
            Technique = youth.Technique,
            Defense = youth.Defense,
            Strength = youth.Strength,
            Stamina = youth.Stamina,
            Goalkeeping = youth.Goalkeeping,
            Overall = youth.Overall,
            Potential = youth.Potential,
            Energy = 100.0,
            Morale = 60.0,
            InjuryRounds = 0,
            YellowCardsAccumulated = 0,
            SuspendedRounds = 0,
            IsRetired = false,
            ClubId = youth.ClubId,
            MonthlySalary = youth.MonthlySalary,
            ContractEndSeason = youth.ContractEndSeason,
            MarketValue = youth.MarketValue,
            IsListedForSale = false,
            LineupSlot = null
        };
    }

    private static void RefreshClubLineupAndTakers(ClubEntity club, List<PlayerEntity> clubPlayers)
    {
        // A club with no players gets all set-piece takers cleared.
        if (clubPlayers.Count == 0)
        {
            club.PenaltyTakerId = null;
            club.FreeKickTakerId = null;
            club.CornerTakerId = null;
            return;
        }

        // The player club keeps its chosen lineup only while slots 1 to 11 are each filled exactly
        // once.
        if (!club.IsPlayerControlled || !HasValidStartingEleven(clubPlayers))
        {
            // The selector is asked for a bench of 7.
            var lineup = AutoLineupSelector.SelectBestLineup(
                clubPlayers.Select(p => new LineupCandidate(
                    p.Id,
                    p.Name,
                    p.PrimaryPosition,
                    ParseFirstSecondaryPosition(p.SecondaryPositions),
                    p.Overall,
                    p.Energy,
                    p.Morale,
                    p.SuspendedRounds,
                    p.InjuryRounds,
                    p.IsRetired)).ToList(),
                club.Formation,
                7);

            var slotsByPlayerId = new Dictionary<int, int>(18);
            foreach (var starter in lineup.Starters)
            {
                // SlotIndex is zero-based, so starters take slots 1 to 11.
                slotsByPlayerId[starter.Player.PlayerId] = starter.SlotIndex + 1;
            }

            for (int i = 0; i < lineup.Bench.Count && i < 7; i++)
            {
                // Bench players take slots 12 to 18 in the selector's order.
                slotsByPlayerId[lineup.Bench[i].PlayerId] = 12 + i;
            }

            foreach (var player in clubPlayers)
            {
                // Anyone not picked loses their slot.
                player.LineupSlot = slotsByPlayerId.TryGetValue(player.Id, out var slot) ? slot : null;
            }
        }

        // Takers who are still in the squad are kept; only missing or departed ones are replaced.
        var clubPlayerIds = clubPlayers.Select(p => p.Id).ToHashSet();
        var outfieldStarters = clubPlayers
            .Where(p => p.LineupSlot is >= 1 and <= 11)
            .Where(p => p.PrimaryPosition != Position.GOL)
            .ToList();
        // Takers come from outfield starters, or from the whole squad when there are none.
        var takerPool = outfieldStarters.Count > 0 ? outfieldStarters : clubPlayers;

        if (club.PenaltyTakerId is not int penaltyTakerId || !clubPlayerIds.Contains(penaltyTakerId))
        {
            // The penalty taker is the best finisher, with overall and then lower id breaking
            // ties.
            club.PenaltyTakerId = takerPool
                .OrderByDescending(p => p.Finishing)
                .ThenByDescending(p => p.Overall)
                .ThenBy(p => p.Id)
                .Select(p => (int?)p.Id)
                .FirstOrDefault();
        }

        if (club.FreeKickTakerId is not int freeKickTakerId || !clubPlayerIds.Contains(freeKickTakerId))
        {
            // Free kicks and corners are both ranked by technique plus passing, so when both are
            // re-picked they go to the same player.
            club.FreeKickTakerId = takerPool
                .OrderByDescending(p => p.Technique + p.Passing)
                .ThenByDescending(p => p.Overall)
                .ThenBy(p => p.Id)
                .Select(p => (int?)p.Id)
                .FirstOrDefault();
        }

        if (club.CornerTakerId is not int cornerTakerId || !clubPlayerIds.Contains(cornerTakerId))
        {
            club.CornerTakerId = takerPool
                .OrderByDescending(p => p.Passing + p.Technique)
                .ThenByDescending(p => p.Overall)
                .ThenBy(p => p.Id)
                .Select(p => (int?)p.Id)
                .FirstOrDefault();
        }
    }

    private static bool HasValidStartingEleven(List<PlayerEntity> clubPlayers)
    {
        // Valid means slots 1 to 11 are each used exactly once; slots outside that range are
        // ignored.
        var usedSlots = new HashSet<int>();
        foreach (var player in clubPlayers)
        {
            if (player.LineupSlot is int slot && slot >= 1 && slot <= 11)
            {
                // A second player in the same starting slot makes the lineup invalid at once.
                if (!usedSlots.Add(slot)) return false;
            }
        }

        return usedSlots.Count == 11;
    }

    private static Position? ParseFirstSecondaryPosition(string secondaryPositions)
    {
        // Blank input gives no secondary position.
        if (string.IsNullOrWhiteSpace(secondaryPositions)) return null;

        // The string is split on commas and trimmed. The first token that parses as a Position,
        // ignoring case, wins, and tokens that do not parse are skipped.
        foreach (var token in secondaryPositions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Enum.TryParse<Position>(token, true, out var position)) return position;
        }

        return null;
    }

    private static string ResolveNextYearLabel(string currentYearLabel, int nextSeasonNumber)
    {
        // Example: a label of "100" becomes "101".
        if (int.TryParse(currentYearLabel, NumberStyles.Integer, CultureInfo.InvariantCulture, out var year))
        {
            return (year + 1).ToString(CultureInfo.InvariantCulture);
        }

        // A non-numeric label is replaced by the next season number. Example: next season 4 gives
        // "4".
        return nextSeasonNumber.ToString(CultureInfo.InvariantCulture);
    }

    private static DateTime NormalizeUtc(DateTime value)
    {
        // Local and Unspecified values are converted with ToUniversalTime, which treats
        // Unspecified as local time.
        return value.Kind != DateTimeKind.Utc ? value.ToUniversalTime() : value;
    }
}
