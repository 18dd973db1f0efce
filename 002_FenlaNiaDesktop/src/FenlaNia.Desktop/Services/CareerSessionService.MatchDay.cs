/*
 * Builds the data behind the match-day screens of an open save and closes rounds through
 * `MatchDayOrchestrator`, with each public call opening its own `CareerDbContext` for that save.
 * `BuildNextMatchLaunchContext` finds the player club's pending fixture in the current round and
 * packs it into a launch snapshot. `CompletePlayerMatchRound` hands the already-played result to
 * the orchestrator, then reads the post-round state back into a summary of the played match and
 * the other fixtures of its competition. `BuildNextChallengeSnapshot` recomputes effective sector
 * ratings from a fresh match setup and lists absent and tired players. The remaining helpers build
 * the recent-form strip and a finance projection with a countdown to the next monthly closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Finance;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Camada de sessão da carreira ativa: prepara o launch da partida, completa a rodada
/// do dia de jogo, avança rodadas sem partida do jogador e monta os contextos que as
/// views de pré/pós-jogo consomem — tudo encapsulado no banco da save via
/// <see cref="SaveGameManager.OpenDbContext"/>.
/// </summary>
public sealed partial class CareerSessionService
{
    /// <summary>
    /// Contexto compartilhado de "próximo jogo" de uma save: metadata, temporada,
    /// mapeamento de rodadas da temporada, partida pendente do clube na rodada atual
    /// e snapshot do launch (adversário, contexto de copa/liga, setup completo).
    /// Insumo único de <see cref="PrepareNextMatchLaunch"/> e
    /// <see cref="GetNextMatchPreviewSnapshot"/>.
    /// </summary>
    private static (
        CareerMetadataEntity Metadata,
        SeasonEntity Season,
        SeasonRoundDisplayMap RoundMap,
        FixtureEntity Fixture,
        LiveMatchLaunchSnapshot Launch) BuildNextMatchLaunchContext(CareerDbContext db, string saveId)
    {
        // Career metadata is a single row with Id 1; `Single` throws if it is missing, so the save
        // must already be initialised.
        CareerMetadataEntity metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);

        // Only the in-season phase has fixtures to launch; any other phase fails here before any
        // fixture query runs.
        if (metadata.Phase != CareerPhase.InSeason)
        {
            throw new InvalidOperationException(
                $"Não há partida agendada porque a carreira está na fase '{metadata.Phase}'.");
        }

        SeasonEntity season = db.Seasons.AsNoTracking().Single(s => s.SeasonNumber == metadata.CurrentSeasonNumber);
        // The round map translates the season-wide round number stored on fixtures into
        // per-competition league rounds or cup phases for display.
        SeasonRoundDisplayMap roundMap = SeasonRoundDisplayMap.Build(db, season.Id);

        // The filter targets the current round, skips completed fixtures and matches the player
        // club on either side. `SingleOrDefault` throws if two such fixtures share a round, and a
        // null result becomes the explicit "no pending match" error.
        FixtureEntity pendingFixture = db.Fixtures
            .AsNoTracking()
            .Include(f => f.Competition)
            .Include(f => f.HomeClub)
            .Include(f => f.AwayClub)
            .SingleOrDefault(f =>
                f.SeasonId == season.Id
                && f.RoundNumber == metadata.CurrentRound
                && f.Status != FixtureStatus.Completed
                && (f.HomeClubId == metadata.PlayerClubId || f.AwayClubId == metadata.PlayerClubId))
            ?? throw new InvalidOperationException(
                $"Nenhuma partida pendente encontrada para o clube na rodada {metadata.CurrentRound}.");

        MatchDayOrchestrator orchestrator = new();
        // The setup is built by the orchestrator from the stored fixture and travels inside the
        // launch snapshot, so the live match starts from the same data the orchestrator would use.
        MatchSetup matchSetup = orchestrator.BuildMatchSetupForFixture(db, pendingFixture.Id);
        TeamSide playerTeamSide = pendingFixture.HomeClubId == metadata.PlayerClubId
            ? TeamSide.Home
            : TeamSide.Away;

        bool isCupFixture = pendingFixture.Competition?.Type == CompetitionType.Cup;
        // Cup fixtures are numbered by phase index against the cup's phase total, and league
        // fixtures by league round against the league total. The same raw `RoundNumber` therefore
        // shows a different number depending on the competition type.
        int roundIndex = isCupFixture
            ? roundMap.ToCupPhaseIndex(pendingFixture.RoundNumber)
            : roundMap.ToLeagueRound(pendingFixture.RoundNumber);
        int roundsTotal = isCupFixture
            ? roundMap.CupTotalPhases
            : roundMap.LeagueTotalRounds;

        // A stage label stored on the fixture wins; the map's label for that round is used only
        // when the stored one is null or whitespace. League fixtures get no label.
        string? cupPhaseLabel = isCupFixture
            ? (string.IsNullOrWhiteSpace(pendingFixture.StageLabel)
                ? roundMap.GetCupStageLabel(pendingFixture.RoundNumber)
                : pendingFixture.StageLabel)
            : null;

        // This fallback name applies only when the fixture has no competition attached.
        string competitionName = pendingFixture.Competition?.Name ?? "Brasileirão Série A";

        LiveMatchLaunchSnapshot launch = new(
            SaveId: saveId,
            FixtureId: pendingFixture.Id,
            RoundNumber: roundIndex,
            TotalRounds: roundsTotal,
            SeasonYearLabel: season.YearLabel,
            StadiumName: pendingFixture.HomeClub.StadiumName,
            PlayerClubId: metadata.PlayerClubId,
            PlayerSide: playerTeamSide,
            HomeClub: ToClubVisualIdentity(pendingFixture.HomeClub),
            AwayClub: ToClubVisualIdentity(pendingFixture.AwayClub),
            MatchSetup: matchSetup,
            IsCup: isCupFixture,
            StageLabel: cupPhaseLabel,
            CompetitionName: competitionName,
            Difficulty: metadata.Difficulty);

        // The raw metadata, season, map and fixture are returned alongside the snapshot so callers
        // can build further views without querying again.
        return (metadata, season, roundMap, pendingFixture, launch);
    }

    /// <summary>
    /// Monta o resumo dos últimos 5 resultados do clube na temporada, ordenado da
    /// rodada mais antiga para a mais recente (ordem do seletor de cinco pontos).
    /// </summary>
    private static List<PreMatchRecentFormEntry> BuildPreMatchRecentForm(
        int clubId,
        List<FixtureEntity> completedSeasonFixtures,
        Dictionary<int, ClubEntity> clubsById,
        SeasonRoundDisplayMap roundMap)
    {
        // Entries are ordered by round, then by Id as a tie-break, and `TakeLast(5)` keeps the
        // newest five while preserving oldest-first order. For example, with results in rounds 1
        // to 7 the list holds rounds 3, 4, 5, 6 and 7. Fewer than five results yields a shorter
        // list.
        IEnumerable<FixtureEntity> last5 = completedSeasonFixtures
            .Where(f => f.HomeClubId == clubId || f.AwayClubId == clubId)
            .OrderBy(f => f.RoundNumber).ThenBy(f => f.Id)
            .TakeLast(5);

        List<PreMatchRecentFormEntry> recentForm = new(capacity: 5);

        foreach (FixtureEntity fixture in last5)
        {
            bool isHome = fixture.HomeClubId == clubId;
            // The `!.Value` reads assume every fixture passed in has both scores set. A fixture
            // without a score throws `InvalidOperationException` here, so callers must pass only
            // completed fixtures.
            int goalsFor = isHome ? fixture.HomeGoals!.Value : fixture.AwayGoals!.Value;
            int goalsAgainst = isHome ? fixture.AwayGoals!.Value : fixture.HomeGoals!.Value;
            int opponentClubId = isHome ? fixture.AwayClubId : fixture.HomeClubId;
            // `clubsById` must contain every opponent, or the indexer throws
            // `KeyNotFoundException`.
            ClubEntity opponent = clubsById[opponentClubId];

            // The outcome is taken from the club's point of view: 2–1 as the away side gives
            // goalsFor 1 and goalsAgainst 2, so the result is a Loss.
            MatchOutcome outcome = goalsFor > goalsAgainst
                ? MatchOutcome.Win
                : goalsFor == goalsAgainst
                    ? MatchOutcome.Draw
                    : MatchOutcome.Loss;

            recentForm.Add(new PreMatchRecentFormEntry(
                Outcome: outcome,
                OpponentAbbreviation: opponent.Abbreviation,
                OpponentShortName: opponent.ShortName,
                ClubGoals: goalsFor,
                OpponentGoals: goalsAgainst,
                WasHome: isHome,
                RoundBadgeLabel: roundMap.FormatNewsRoundBadge(fixture.RoundNumber)));
        }

        return recentForm;
    }

    /// <summary>
    /// Fecha a rodada do dia de jogo do jogador: processa a partida dele com o
    /// resultado real, as demais pelo orquestrador, e avança a carreira. Retorna o
    /// resumo para a view de pós-jogo.
    /// </summary>
    public PostMatchRoundSnapshot CompletePlayerMatchRound(
        string saveId,
        int fixtureId,
        MatchResult playerMatchResult,
        MatchSetup? matchSetup = null)
    {
        // Only the result is required; a null `matchSetup` is forwarded unchanged inside
        // `PrePlayedMatchInput`.
        ArgumentNullException.ThrowIfNull(playerMatchResult);

        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);

        MatchDayOrchestrator orchestrator = new();
        // The orchestrator runs the whole round with the player's fixture taken as pre-played.
        // Everything read below therefore reflects the state after the round, and those reads must
        // stay after this call.
        MatchDayResult roundResult = orchestrator.ExecuteRound(
            db,
            new MatchDayExecutionOptions(
                new PrePlayedMatchInput(fixtureId, playerMatchResult, matchSetup)));

        CareerMetadataEntity metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);
        // The season is looked up by the number the round result reports, so the summary belongs
        // to the round just played rather than to whatever the re-read metadata now holds.
        SeasonEntity season = db.Seasons.AsNoTracking()
            .Single(s => s.SeasonNumber == roundResult.SeasonNumber);
        SeasonRoundDisplayMap roundMap = SeasonRoundDisplayMap.Build(db, season.Id);

        // The fixture is re-read with its competition only to choose between cup and league
        // numbering and labels. Its scores are taken from the round result, not from this read.
        FixtureEntity playedFixture = db.Fixtures
            .AsNoTracking()
            .Include(f => f.Competition)
            .Single(f => f.Id == fixtureId);
        bool isCupFixture = playedFixture.Competition?.Type == CompetitionType.Cup;
        int roundIndex = isCupFixture
            ? roundMap.ToCupPhaseIndex(roundResult.RoundNumber)
            : roundMap.ToLeagueRound(roundResult.RoundNumber);
        int roundsTotal = isCupFixture
            ? roundMap.CupTotalPhases
            : roundMap.LeagueTotalRounds;
        string? cupPhaseLabel = isCupFixture
            ? (string.IsNullOrWhiteSpace(playedFixture.StageLabel)
                ? roundMap.GetCupStageLabel(roundResult.RoundNumber)
                : playedFixture.StageLabel)
            : null;

        // All clubs are loaded once into a dictionary so every fixture in the round can resolve
        // both sides without a further query.
        Dictionary<int, ClubEntity> clubsById = db.Clubs
            .AsNoTracking()
            .ToDictionary(c => c.Id);

        // `Single` requires the round result to contain the played fixture exactly once; otherwise
        // it throws.
        RoundFixtureOutcome playedOutcome = roundResult.Fixtures
            .Single(f => f.FixtureId == fixtureId);
        ClubEntity homeClub = clubsById[playedOutcome.HomeClubId];
        ClubEntity awayClub = clubsById[playedOutcome.AwayClubId];

        // Only fixtures of the same season, round and competition are collected, so a cup match
        // summary does not list league games played in the same round, and the reverse.
        HashSet<int> sameCompetitionFixtureIds = db.Fixtures
            .AsNoTracking()
            .Where(f => f.SeasonId == season.Id
                        && f.RoundNumber == roundResult.RoundNumber
                        && f.CompetitionId == playedFixture.CompetitionId)
            .Select(f => f.Id)
            .ToHashSet();

        // The player's own fixture is excluded from this list because it is shown separately in
        // the summary. `IsPlayerMatch` is still computed for every remaining fixture.
        List<PostMatchFixtureSummarySnapshot> otherFixtures = roundResult.Fixtures
            .Where(f => f.FixtureId != fixtureId && sameCompetitionFixtureIds.Contains(f.FixtureId))
            .Select(f => new PostMatchFixtureSummarySnapshot(
                FixtureId: f.FixtureId,
                HomeClub: ToClubVisualIdentity(clubsById[f.HomeClubId]),
                AwayClub: ToClubVisualIdentity(clubsById[f.AwayClubId]),
                HomeGoals: f.HomeGoals,
                AwayGoals: f.AwayGoals,
                IsDerby: f.IsDerby,
                IsPlayerMatch: f.HomeClubId == metadata.PlayerClubId || f.AwayClubId == metadata.PlayerClubId))
            .ToList();

        // Stadium, attendance, revenue and derby flag describe the played fixture. The
        // monthly-closing and final-round flags come from the round result as a whole.
        return new PostMatchRoundSnapshot(
            RoundNumber: roundIndex,
            TotalRounds: roundsTotal,
            StadiumName: homeClub.StadiumName,
            Attendance: playedOutcome.Attendance,
            TicketRevenue: playedOutcome.TicketRevenue,
            IsDerby: playedOutcome.IsDerby,
            WasMonthlyClosing: roundResult.WasMonthlyClosing,
            MonthlyClosingFactor: roundResult.MonthlyClosingFactor,
            WasSeasonFinalRound: roundResult.WasSeasonFinalRound,
            HomeClub: ToClubVisualIdentity(homeClub),
            AwayClub: ToClubVisualIdentity(awayClub),
            OtherFixtures: otherFixtures,
            IsCup: isCupFixture,
            StageLabel: cupPhaseLabel);
    }

    /// <summary>
    /// Contexto tático/comparativo do "Próximo Desafio": análogo ao
    /// <see cref="BuildNextMatchLaunchContext"/>, mas estendido com rótulos de formação
    /// de ambos os lados, níveis de força do clube do jogador e do adversário,
    /// listas de ausentes — suspensos vs. lesionados — e do elenco abaixo de 70% de
    /// energia. Partida de mata-mata usa os mesmos campos da liga: a projeção de
    /// força/formação não depende do tipo de competição; o rótulo da fase
    /// (<see cref="NextChallengeSnapshot.CupStageLabel"/>) vai à parte.
    /// </summary>
    private static NextChallengeSnapshot BuildNextChallengeSnapshot(
        CareerDbContext db,
        FixtureEntity fixture,
        ClubEntity playerClub,
        Dictionary<int, ClubEntity> clubsById,
        SeasonRoundDisplayMap? roundMap)
    {
        // `clubsById` must contain both sides of the fixture, and `playerClub` is expected to be
        // one of them: if it is neither, the home club is treated as the opponent.
        bool playerIsHome = fixture.HomeClubId == playerClub.Id;
        ClubEntity homeClub = clubsById[fixture.HomeClubId];
        ClubEntity awayClub = clubsById[fixture.AwayClubId];
        ClubEntity opponentClub = playerIsHome ? awayClub : homeClub;

        MatchDayOrchestrator orchestrator = new();
        MatchSetup setup = orchestrator.BuildMatchSetupForFixture(db, fixture.Id);

        // Raw sector strengths come from each side's lineup. Tactical modifiers are then applied
        // against the opposing tactics, with home advantage and the derby flag, and the venue is
        // never treated as neutral. This yields the same effective ratings shown for both clubs.
        SectorStrengths homeRaw = SectorStrengthCalculator.Calculate(setup.Home, setup.Balance);
        SectorStrengths awayRaw = SectorStrengthCalculator.Calculate(setup.Away, setup.Balance);
        EffectiveTeamRatings homeEffective = TacticalModifierCalculator.Apply(
            homeRaw,
            setup.Home.Tactics,
            setup.Away.Tactics,
            isHome: true,
            isDerby: setup.IsDerby,
            neutralVenue: false,
            setup.Balance,
            setup.Home.HasEasyDifficultyBonus);
        EffectiveTeamRatings awayEffective = TacticalModifierCalculator.Apply(
            awayRaw,
            setup.Away.Tactics,
            setup.Home.Tactics,
            isHome: false,
            isDerby: setup.IsDerby,
            neutralVenue: false,
            setup.Balance,
            setup.Away.HasEasyDifficultyBonus);

        // Ratings and tactics are swapped into player and opponent order once here, so the
        // snapshot below never has to check the side again.
        EffectiveTeamRatings playerEffective = playerIsHome ? homeEffective : awayEffective;
        EffectiveTeamRatings opponentEffective = playerIsHome ? awayEffective : homeEffective;
        TacticsSnapshot playerTactics = playerIsHome ? setup.Home.Tactics : setup.Away.Tactics;
        TacticsSnapshot opponentTactics = playerIsHome ? setup.Away.Tactics : setup.Home.Tactics;

        // Elenco do clube lido da tabela da save (não induzido do MatchSetup).
        List<PlayerEntity> orderedPlayers = playerClub.Players
            .Where(p => !p.IsRetired)
            .OrderBy(p => p.LineupSlot ?? int.MaxValue)
            .ThenByDescending(p => p.Overall)
            .ToList();

        // The roster comes from `playerClub.Players` as passed in; this method issues no query for
        // it. Players without a lineup slot sort after every slotted player, and ties are broken
        // by higher overall first.
        List<LineupAlertEntry> suspended = orderedPlayers
            .Where(p => p.SuspendedRounds > 0)
            .Select(p => ToLineupAlertEntry(p, p.SuspendedRounds))
            .ToList();

        // A player who is both suspended and injured appears in both lists, each time with its own
        // count of remaining rounds.
        List<LineupAlertEntry> injured = orderedPlayers
            .Where(p => p.InjuryRounds > 0)
            .Select(p => ToLineupAlertEntry(p, p.InjuryRounds))
            .ToList();

        // Fatigados: disponíveis (nem suspenso nem lesionado) com energia abaixo de
        // 70% — os mais cansados primeiro.
        List<LineupAlertEntry> fatigued = orderedPlayers
            .Where(p => p.SuspendedRounds == 0 && p.InjuryRounds == 0 && p.Energy < 70)
            .OrderBy(p => p.Energy)
            .Select(p => ToLineupAlertEntry(p, roundsRemaining: 0))
            .ToList();

        // Só ausentes (suspensos ou lesionados) dentro do onze atual disparam o aviso.
        bool lineupHasMissingPlayers = orderedPlayers.Any(
            p => p.LineupSlot is >= 1 and <= 11 && (p.SuspendedRounds > 0 || p.InjuryRounds > 0));

        // Without a round map, cup fixtures default to phase 1 of 5. League rounds fall back to
        // the raw number clamped to 1–38, so raw round 42 shows as 38 of 38.
        int roundDisplayIndex = fixture.Competition?.Type == CompetitionType.Cup
            ? roundMap?.ToCupPhaseIndex(fixture.RoundNumber) ?? 1
            : roundMap?.ToLeagueRound(fixture.RoundNumber) ?? Math.Clamp(fixture.RoundNumber, 1, 38);
        // The type check is repeated here so that the total uses the same cup-or-league branch as
        // the index above.
        int roundsTotal = fixture.Competition?.Type == CompetitionType.Cup
            ? roundMap?.CupTotalPhases ?? 5
            : roundMap?.LeagueTotalRounds ?? 38;

        bool isCupFixture = fixture.Competition?.Type == CompetitionType.Cup;

        // Rótulo da fase da copa (ex.: "Oitavas de Final") para o card da
        // plataforma; null em fixture de liga.
        string? cupStageLabel = isCupFixture
            ? (string.IsNullOrWhiteSpace(fixture.StageLabel)
                ? roundMap?.GetCupStageLabel(fixture.RoundNumber)
                : fixture.StageLabel)
            : null;

        // `CompetitionLabel` combines the competition name with the stage label when the stage is
        // present, keeps the name alone when the stage is blank, and is null when the fixture has
        // no competition.
        return new NextChallengeSnapshot(
            FixtureId: fixture.Id,
            RoundNumber: roundDisplayIndex,
            TotalRounds: roundsTotal,
            StadiumName: homeClub.StadiumName,
            IsPlayerHome: playerIsHome,
            IsDerby: setup.IsDerby,
            PlayerClub: ToClubVisualIdentity(playerClub),
            OpponentClub: ToClubVisualIdentity(opponentClub),
            PlayerFormation: FormationDefinition.GetDisplayName(playerTactics.Formation),
            OpponentFormation: FormationDefinition.GetDisplayName(opponentTactics.Formation),
            PlayerDefense: ClampRating(playerEffective.Defense),
            PlayerMidfield: ClampRating(playerEffective.Midfield),
            PlayerAttack: ClampRating(playerEffective.Attack),
            OpponentDefense: ClampRating(opponentEffective.Defense),
            OpponentMidfield: ClampRating(opponentEffective.Midfield),
            OpponentAttack: ClampRating(opponentEffective.Attack),
            SuspendedPlayers: suspended,
            InjuredPlayers: injured,
            TiredPlayers: fatigued,
            HasUnavailableStarter: lineupHasMissingPlayers,
            CompetitionLabel: fixture.Competition == null
                ? null
                : string.IsNullOrWhiteSpace(fixture.StageLabel)
                    ? fixture.Competition.Name
                    : $"{fixture.Competition.Name} — {fixture.StageLabel}",
            IsCup: isCupFixture,
            StageLabel: cupStageLabel);
    }

    /// <summary>
    /// Simula e fecha a rodada de uma carreira ativa sem jogar a partida do
    /// jogador: deixa o orquestrador processar todas as partidas da rodada
    /// de forma headless, avançando a carreira.
    /// </summary>
    public void AdvanceRoundWithoutPlayerMatch(string saveId)
    {
        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);

        // No pre-played input is passed, so the orchestrator resolves the player's fixture along
        // with the rest of the round. The round result is discarded.
        MatchDayOrchestrator orchestrator = new();
        orchestrator.ExecuteRound(db);
    }

    /// <summary>
    /// Builds the finance and transfer-market panel: current balance, a countdown to the next
    /// monthly closing, a full-month revenue and expense projection, and the transfer window status
    /// for `windowLeagueRound`.
    /// </summary>
    private static FinanceMarketSnapshot BuildFinanceMarketSnapshot(
        ClubEntity playerClub,
        CareerMetadataEntity metadata,
        int totalRounds,
        int windowLeagueRound)
    {
        int currentRound = metadata.CurrentRound;

        // "Contagem regressiva do mês": primeira rodada, a partir da atual, com
        // fechamento mensal; está em risco quando o fator de adimplência é < 0.999.
        // Fora da temporada ou além do calendário, NextClosing* permanecem null.
        int? nextClosingRound = null;
        int? nextClosingInRounds = null;
        bool nextClosingAtRisk = false;

        // The countdown is searched only in season and while the current round is still within the
        // calendar; otherwise all three values keep their defaults.
        if (metadata.Phase == CareerPhase.InSeason && currentRound <= totalRounds)
        {
            // The scan starts at the current round itself, so a closing due this round gives a
            // distance of 0. For example, with current round 10 and the first closing at round 12,
            // the result is round 12 in 2 rounds.
            for (int candidateRound = currentRound;
                 candidateRound <= totalRounds;
                 candidateRound++)
            {
                // Rounds with no monthly closing are skipped. If none remains up to `totalRounds`,
                // the nullable values stay null.
                if (!FinancialEngine.TryGetMonthlyClosingFactor(
                        candidateRound, totalRounds, out double factor))
                {
                    continue;
                }

                nextClosingRound = candidateRound;
                nextClosingInRounds = candidateRound - currentRound;
                // A closing factor below 0.999 counts as a reduced closing, and this flag is what
                // fills `IsFinalProportionalClosing`.
                nextClosingAtRisk = factor < 0.999;
                break;
            }
        }

        // The wage bill sums monthly salaries of non-retired players as `long`, and it feeds the
        // projection as total monthly wages.
        long monthlySalaryBill = playerClub.Players
            .Where(p => !p.IsRetired)
            .Sum(p => p.MonthlySalary);

        // The projection always uses a period factor of 1.0, so revenue and expenses describe a
        // full month even when the next closing found above is reduced.
        MonthlyClosingResult projection = FinancialEngine.CalculateMonthlyClosing(new MonthlyClosingInput(
            ClubId: playerClub.Id,
            Reputation: playerClub.Reputation,
            MonthlySponsorAmount: playerClub.MonthlySponsorAmount,
            MonthlyTvRightsAmount: playerClub.MonthlyTvRightsAmount,
            TotalMonthlyWages: monthlySalaryBill,
            IsPlayerControlled: true,
            Difficulty: metadata.Difficulty,
            PeriodFactor: 1.0d));

        (TransferWindowStatusKind windowStatus, string windowPhaseName, string windowMessage) =
            ResolveTransferWindowStatus(metadata.Phase, windowLeagueRound);

        // `CurrentRound` and `TotalRounds` are the raw metadata round and the total passed in, not
        // the per-competition display numbers used by the match views.
        return new FinanceMarketSnapshot(
            Balance: playerClub.Balance,
            CurrentRound: currentRound,
            TotalRounds: totalRounds,
            NextClosingRound: nextClosingRound,
            RoundsUntilClosing: nextClosingInRounds,
            IsFinalProportionalClosing: nextClosingAtRisk,
            EstimatedMonthlyRevenue: projection.TotalRevenue,
            EstimatedMonthlyExpenses: projection.TotalExpense,
            WindowKind: windowStatus,
            WindowBadgeText: windowPhaseName,
            WindowDetailText: windowMessage);
    }
}
