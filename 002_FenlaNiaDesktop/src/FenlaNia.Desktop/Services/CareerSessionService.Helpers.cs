/*
 * Helpers for the career session service. Static mappers turn persistence entities (clubs,
 * fixtures, season stats, players) into UI snapshot records, and formatters map enums to
 * Portuguese display labels. The public actions each open a short-lived DbContext for the save id,
 * change the metadata row and clubs, save, and dispose the context. They then call
 * LoadSquadAndTactics or LoadClubDashboard, so the caller receives a snapshot read after the
 * write. ReadActiveContext builds the career header in a single context and falls back to 38-round
 * defaults when the current season row is absent.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Market;
using FenlaNia.Core.Seasons;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
    /// <summary>
    /// Picks the market status from the career phase and the league round. Any phase other than
    /// InSeason is closed. Otherwise the club-to-club window is checked before the free-agent
    /// window, so the first one that TransferMarketService reports open wins. The numbers 18 and 30
    /// appear only in the message text and do not decide the outcome. For example, round 15 with
    /// the club window open gives "restam 3", and round 18 gives the last-round message.
    /// </summary>
    private static (TransferWindowStatusKind Kind, string Title, string Message) ResolveTransferWindowStatus(
        CareerPhase phase,
        int leagueRound)
    {
        if (phase != CareerPhase.InSeason)
            return (TransferWindowStatusKind.Closed, "Temporada encerrada", "Novas janelas abrem na próxima temporada.");

        if (TransferMarketService.IsClubTransferWindowOpen(leagueRound))
        {
            int remaining = 18 - leagueRound;
            string message = remaining == 0
                ? "Última rodada da janela de transferências (R18)."
                : $"Janela aberta até a rodada 18 (restam {remaining} rodadas).";
            return (TransferWindowStatusKind.Open, "Janela Aberta", message);
        }

        if (TransferMarketService.IsFreeAgentSigningOpen(leagueRound))
            return (
                TransferWindowStatusKind.FreeAgentsOnly,
                "Somente Livres",
                $"Janela entre clubes encerrada. Contratação de jogadores sem clube liberada até a R30 (restam {30 - leagueRound}).");

        return (
            TransferWindowStatusKind.Closed,
            "Mercado Fechado",
            "Inscrições encerradas para a reta final da temporada.");
    }

    /// <summary>
    /// Only fixtures that are Completed and have both scores count toward the table. They are
    /// passed in round-then-id order, so StandingsCalculator always receives the same input
    /// sequence. Zones are tested in this order: position 1 is Leader, positions 2–4 are TopFour,
    /// then the relegation band. For example, 20 clubs with 4 relegation slots gives
    /// firstRelegationPosition 17, so rows 17–20 are Relegation. Because Leader and TopFour are
    /// tested first, they win in a league small enough for the bands to overlap.
    /// </summary>
    private static List<StandingsRowSnapshot> BuildStandingsRows(
        List<ClubEntity> clubs,
        List<FixtureEntity> seasonFixtures,
        int playerClubId,
        int relegationSlots)
    {
        // ToDictionary throws on duplicate club ids. The later lookup clubsById[entry.ClubId]
        // succeeds only because the table is built from this same club list.
        Dictionary<int, ClubEntity> clubsById = clubs.ToDictionary(c => c.Id);
        List<PlayedMatchResult> playedMatches = seasonFixtures
            .Where(f => f.Status == FixtureStatus.Completed && f.HomeGoals.HasValue && f.AwayGoals.HasValue)
            .OrderBy(f => f.RoundNumber)
            .ThenBy(f => f.Id)
            .Select(f => new PlayedMatchResult(f.HomeClubId, f.AwayClubId, f.HomeGoals!.Value, f.AwayGoals!.Value))
            .ToList();

        IReadOnlyList<StandingsEntry> table = StandingsCalculator.Calculate(
            clubs.Select(c => new StandingsClub(c.Id, c.ShortName)).ToList(),
            playedMatches,
            5);
        int totalClubs = table.Count;
        // The clamp keeps the band inside the table. With 0 slots, the safeRelegationSlots > 0
        // guard below marks no row as Relegation.
        int safeRelegationSlots = Math.Clamp(relegationSlots, 0, totalClubs);
        int firstRelegationPosition = totalClubs - safeRelegationSlots + 1;

        List<StandingsRowSnapshot> rows = new(table.Count);
        foreach (StandingsEntry entry in table)
        {
            StandingsZoneKind zoneKind = entry.Position == 1
                ? StandingsZoneKind.Leader
                : entry.Position <= 4
                    ? StandingsZoneKind.TopFour
                    : safeRelegationSlots > 0 && entry.Position >= firstRelegationPosition
                        ? StandingsZoneKind.Relegation
                        : StandingsZoneKind.Neutral;

            rows.Add(new StandingsRowSnapshot(
                entry.Position,
                ToClubVisualIdentity(clubsById[entry.ClubId]),
                entry.Played,
                entry.Wins,
                entry.Draws,
                entry.Losses,
                entry.GoalsFor,
                entry.GoalsAgainst,
                entry.GoalDifference,
                entry.Points,
                entry.RecentForm,
                IsPlayerClub: entry.ClubId == playerClubId,
                Zone: zoneKind));
        }

        return rows;
    }

    /// <summary>
    /// Throws KeyNotFoundException when stat.ClubId has no entry in clubVisuals. The caller must
    /// have loaded stat.Player, because its name and position are read here. Every stat counter is
    /// copied as it is, and the rank is supplied by the caller rather than computed.
    /// </summary>
    private static LeaderEntrySnapshot ToLeaderEntry(
        int rank,
        PlayerSeasonStatEntity stat,
        Dictionary<int, ClubVisualIdentity> clubVisuals,
        int playerClubId)
    {
        ClubVisualIdentity club = clubVisuals[stat.ClubId];
        return new LeaderEntrySnapshot(
            rank,
            stat.PlayerId,
            stat.Player.Name,
            stat.Player.PrimaryPosition,
            club,
            IsPlayerClub: stat.ClubId == playerClubId,
            MatchesPlayed: stat.MatchesPlayed,
            MinutesPlayed: stat.MinutesPlayed,
            Goals: stat.Goals,
            HeaderGoals: stat.HeaderGoals,
            FreeKickGoals: stat.FreeKickGoals,
            PenaltyGoals: stat.PenaltyGoals,
            Assists: stat.Assists,
            AverageRating: stat.AverageRating,
            ManOfTheMatchAwards: stat.ManOfTheMatchAwards);
    }

    /// <summary>
    /// The last argument flags the player as a starter only when LineupSlot is between 1 and 11.
    /// Bench slots and a null slot give false.
    /// </summary>
    private static LineupAlertEntry ToLineupAlertEntry(PlayerEntity player, int roundsRemaining)
    {
        return new LineupAlertEntry(
            player.Id,
            player.Name,
            player.PrimaryPosition,
            roundsRemaining,
            player.Energy,
            player.LineupSlot is >= 1 and <= 11);
    }

    /// <summary>
    /// When no season row matches CurrentSeasonNumber, the totals stay at 38 and the league round
    /// is the save's round clamped to 1–38. When the season exists, seasonTotalRounds is the
    /// highest fixture round in the calendar. The round map then converts the calendar round to a
    /// league round, which lets cup rounds sit between league rounds. The cup flag is only raised
    /// while the phase is InSeason.
    /// </summary>
    private ActiveCareerContext ReadActiveContext(CareerSaveSummary summary)
    {
        using var db = _saveGameManager.OpenDbContext(summary.SaveId);
        ClubEntity userClub = db.Clubs.AsNoTracking().Single(c => c.Id == summary.PlayerClubId);
        int rosterCount = db.Players.AsNoTracking().Count(p => p.ClubId == summary.PlayerClubId && !p.IsRetired);
        SeasonEntity? season = db.Seasons.AsNoTracking().SingleOrDefault(s => s.SeasonNumber == summary.CurrentSeasonNumber);
        int seasonTotalRounds = 38;
        int totalLeagueRounds = 38;
        int currentLeagueRound = Math.Clamp(summary.CurrentRound, 1, 38);
        bool isCupRound = false;
        string? cupStageLabel = null;
        NextMatchBanner? nextMatch = null;

        if (season is not null)
        {
            // Casting to int? makes Max return null on a season with no fixtures instead of
            // throwing. Only a positive maximum then replaces the default of 38.
            int? seasonMax = db.Fixtures.AsNoTracking()
                .Where(f => f.SeasonId == season.Id)
                .Select(f => (int?)f.RoundNumber)
                .Max();
            if (seasonMax is > 0)
                seasonTotalRounds = seasonMax.Value;

            SeasonRoundDisplayMap roundMap = SeasonRoundDisplayMap.Build(db, season.Id);
            totalLeagueRounds = roundMap.LeagueTotalRounds;
            currentLeagueRound = roundMap.ToLeagueRound(summary.CurrentRound);
            isCupRound = summary.Phase == CareerPhase.InSeason && roundMap.IsCupRound(summary.CurrentRound);
            cupStageLabel = isCupRound ? roundMap.GetCupStageLabel(summary.CurrentRound) : null;

            // Looks for the user's fixture in the current calendar round that is not yet
            // completed. If there are several, FirstOrDefault takes whichever the query returns
            // first. Once the round is played, no banner is produced.
            FixtureEntity? nextFixture = db.Fixtures.AsNoTracking()
                .Include(f => f.HomeClub)
                .Include(f => f.AwayClub)
                .Where(f => f.SeasonId == season.Id
                            && f.RoundNumber == summary.CurrentRound
                            && f.Status != FixtureStatus.Completed
                            && (f.HomeClubId == summary.PlayerClubId || f.AwayClubId == summary.PlayerClubId))
                .FirstOrDefault();

            if (nextFixture is not null)
            {
                bool userIsHome = nextFixture.HomeClubId == summary.PlayerClubId;
                ClubEntity? opponent = userIsHome ? nextFixture.AwayClub : nextFixture.HomeClub;
                if (opponent is not null)
                {
                    // The rivalry query only matches a pair stored with the lower id in ClubAId.
                    // The two ids are therefore ordered before the lookup, so the result is the
                    // same whether the user plays at home or away.
                    int minId = Math.Min(userClub.Id, opponent.Id);
                    int maxId = Math.Max(userClub.Id, opponent.Id);
                    bool isRivalry = db.ClubRivalries.AsNoTracking()
                        .Any(r => r.ClubAId == minId && r.ClubBId == maxId);

                    nextMatch = new NextMatchBanner(
                        opponent.Id,
                        opponent.ShortName,
                        opponent.Abbreviation,
                        opponent.PrimaryColor,
                        opponent.SecondaryColor,
                        opponent.CrestFile,
                        userIsHome,
                        isRivalry);
                }
            }
        }

        // Counts unread items across the whole save, with no filter on club or season.
        int unreadNews = db.NewsItems.AsNoTracking().Count(n => !n.IsRead);

        return new ActiveCareerContext(
            summary,
            userClub.Name,
            userClub.ShortName,
            userClub.StadiumName,
            userClub.StadiumCapacity,
            userClub.Balance,
            rosterCount,
            seasonTotalRounds,
            unreadNews,
            nextMatch,
            totalLeagueRounds,
            currentLeagueRound,
            isCupRound,
            cupStageLabel);
    }

    private static ClubVisualIdentity ToClubVisualIdentity(ClubEntity club)
    {
        return new ClubVisualIdentity(
            club.Id,
            club.Name,
            club.ShortName,
            club.Abbreviation,
            club.PrimaryColor,
            club.SecondaryColor,
            club.CrestFile);
    }

    /// <summary>
    /// Rounds half away from zero, then clamps to 1–99. For example, 72.5 becomes 73, 0.4 becomes 0
    /// and is raised to 1, and 120.0 becomes 99.
    /// </summary>
    private static int ClampRating(double value)
    {
        return Math.Clamp((int)Math.Round(value, MidpointRounding.AwayFromZero), 1, 99);
    }

    /// <summary>
    /// Categories not listed here, such as General, fall back to "Liga".
    /// </summary>
    private static string FormatNewsCategory(NewsCategory category)
    {
        return category switch
        {
            NewsCategory.MatchResult => "Resultado",
            NewsCategory.Derby => "Clássico",
            NewsCategory.Transfer => "Mercado",
            NewsCategory.Finance => "Finanças",
            NewsCategory.Injury => "Departamento Médico",
            NewsCategory.Milestone => "Marca Histórica",
            NewsCategory.Title => "Título",
            _ => "Liga"
        };
    }

    /// <summary>
    /// A slot between 1 and 18 takes precedence: the player occupying it is returned, or null if it
    /// is empty, and playerId is ignored. A slot outside that range falls through to the id lookup.
    /// With no usable slot and a null id, the result is null.
    /// </summary>
    private static PlayerEntity? ResolveEndpointPlayer(
        List<PlayerEntity> players,
        int? playerId,
        int? slot)
    {
        if (slot is >= 1 and <= 18)
        {
            return players.FirstOrDefault(p => p.LineupSlot == slot);
        }

        if (playerId is not { } id)
        {
            return null;
        }

        return players.FirstOrDefault(p => p.Id == id);
    }

    /// <summary>
    /// Suspension is checked before injury. When both apply, the round counts are left out. Every
    /// remaining case is reported as an injury with InjuryRounds shown.
    /// </summary>
    private static string FormatUnavailableStatus(PlayerEntity player)
    {
        if (player.SuspendedRounds > 0 && player.InjuryRounds > 0)
        {
            return "suspenso e lesionado";
        }

        if (player.SuspendedRounds > 0)
        {
            return $"suspenso ({player.SuspendedRounds} rod.)";
        }

        return $"lesionado ({player.InjuryRounds} rod.)";
    }

    /// <summary>
    /// Null means outside the matchday squad and slots 1–11 are starters. Any other value,
    /// including numbers above 18 or zero, is described as reserves.
    /// </summary>
    private static string FormatSlotDescription(int? slot)
    {
        if (slot is null)
        {
            return "fora dos relacionados";
        }

        return slot is >= 1 and <= 11 ? "os titulares" : "os reservas";
    }

    /// <summary>
    /// Categories not listed here map to "Outros".
    /// </summary>
    private static string FormatFinancialCategory(FinancialCategory category)
    {
        return category switch
        {
            FinancialCategory.TicketSales => "Bilheteria",
            FinancialCategory.Sponsorship => "Patrocínio",
            FinancialCategory.TvRights => "Direitos de TV",
            FinancialCategory.Prize => "Premiação",
            FinancialCategory.Wages => "Salários",
            FinancialCategory.TransferOut => "Venda de Atleta",
            FinancialCategory.TransferIn => "Compra de Atleta",
            FinancialCategory.Maintenance => "Manutenção",
            _ => "Outros",
        };
    }

    /// <summary>
    /// Origins not listed here are described as "Jogada trabalhada".
    /// </summary>
    private static string FormatGoalOrigin(GoalOrigin origin)
    {
        return origin switch
        {
            GoalOrigin.CrossHeader => "Cabeça (cruzamento)",
            GoalOrigin.CrossVolley => "Finalização na área",
            GoalOrigin.CornerHeader => "Cabeça (escanteio)",
            GoalOrigin.IndirectFreeKickHeader => "Cabeça (bola parada)",
            GoalOrigin.ThroughBall => "Passe em profundidade",
            GoalOrigin.CounterAttack => "Contra-ataque",
            GoalOrigin.LongShot => "Chute de fora da área",
            GoalOrigin.DirectFreeKick => "Falta direta",
            GoalOrigin.Penalty => "Pênalti",
            GoalOrigin.PenaltyRebound => "Rebote de pênalti",
            GoalOrigin.PossessionErrorSteal => "Roubada na saída",
            _ => "Jogada trabalhada",
        };
    }

    /// <summary>
    /// Returns false with empty text for event types that get no badge, so callers can leave them
    /// off the timeline. A scored penalty and a goal from a penalty rebound share the goal badge.
    /// Awarded, missed and saved penalties share the penalty badge.
    /// </summary>
    private static bool TryGetTimelineBadge(MatchEventType eventType, out string badgeText)
    {
        switch (eventType)
        {
            case MatchEventType.Goal:
            case MatchEventType.PenaltyScored:
            case MatchEventType.PenaltyReboundGoal:
                badgeText = "⚽ GOL";
                return true;

            case MatchEventType.PenaltyMissed:
            case MatchEventType.PenaltyAwarded:
            case MatchEventType.PenaltySaved:
                badgeText = "🧤 PÊNALTI";
                return true;

            case MatchEventType.YellowCard:
                badgeText = "🟨 AMARELO";
                return true;

            case MatchEventType.DirectRedCard:
            case MatchEventType.SecondYellowRedCard:
                badgeText = "🟥 EXPULSÃO";
                return true;

            case MatchEventType.Injury:
                badgeText = "🤕 LESÃO";
                return true;

            case MatchEventType.Substitution:
                badgeText = "🔄 SUBST.";
                return true;

            default:
                badgeText = string.Empty;
                return false;
        }
    }

    /// <summary>
    /// The metadata row with Id 1 records which club the user controls, and Single throws if that
    /// row or club is missing. The using block disposes the context before LoadSquadAndTactics
    /// runs, so the reload reads the saved focus.
    /// </summary>
    public SquadAndTacticsSnapshot SaveTrainingFocus(string saveId, WeeklyTrainingFocus focus)
    {
        using (var db = _saveGameManager.OpenDbContext(saveId))
        {
            CareerMetadataEntity metadata = db.CareerMetadata.Single(m => m.Id == 1);
            ClubEntity userClub = db.Clubs.Single(c => c.Id == metadata.PlayerClubId);
            userClub.TrainingFocus = focus;
            metadata.LastSavedAtUtc = DateTime.UtcNow;

            db.SaveChanges();
        }

        return LoadSquadAndTactics(saveId);
    }

    /// <summary>
    /// Runs inside an explicit transaction, so the club swap, new objective, cleared offers and
    /// news item are committed together or not at all. If the target club is missing, the method
    /// throws before any entity changes. Disposing the uncommitted transaction then rolls it back.
    /// If targetClubId is already the user's club, oldClub and newClub are the same tracked entity,
    /// so it ends up still player-controlled.
    /// </summary>
    public ClubDashboardSnapshot AcceptJobOffer(string saveId, int targetClubId)
    {
        using (var db = _saveGameManager.OpenDbContext(saveId))
        using (IDbContextTransaction transaction = db.Database.BeginTransaction())
        {
            CareerMetadataEntity metadata = db.CareerMetadata.Single(m => m.Id == 1);
            ClubEntity oldClub = db.Clubs.Single(c => c.Id == metadata.PlayerClubId);
            ClubEntity newClub = (
                from c in db.Clubs
                where c.Id == targetClubId
                select c).SingleOrDefault()
                ?? throw new InvalidOperationException($"Clube Id={targetClubId} não encontrado.");

            oldClub.IsPlayerControlled = false;
            newClub.IsPlayerControlled = true;

            // The club count covers every club in the save at the new club's division level. The
            // promotion check asks whether any league competition sits at a lower division level
            // number.
            int clubsInNewDivision = db.Clubs.Count(c => c.DivisionLevel == newClub.DivisionLevel);
            bool hasPromotionInNewDivision = db.Competitions.Any(c => c.Type == CompetitionType.League && c.DivisionLevel < newClub.DivisionLevel);
            // The objective is generated from newClub directly, so it does not depend on
            // PlayerClubId being updated first. Board confidence is then reset to a fixed 75 for
            // the new post.
            BoardObjective objective = BoardObjectiveService.GenerateSeasonObjective(
                newClub.DivisionLevel,
                newClub.Reputation,
                clubsInNewDivision,
                hasPromotionInNewDivision,
                metadata.Difficulty);

            metadata.PlayerClubId = newClub.Id;
            metadata.IsSacked = false;
            metadata.PendingJobOffersJson = null;

            metadata.BoardObjectiveType = objective.ObjectiveType;
            metadata.BoardTargetMaxPosition = objective.TargetMaxPosition;
            metadata.BoardConfidence = 75;

            metadata.LastSavedAtUtc = DateTime.UtcNow;

            // Registra notícia de contratação
            SeasonEntity? season = db.Seasons.FirstOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);
            // The news item is only added when a season row matches the current season number.
            // Without one, the job change is still saved.
            if (season is not null)
            {
                db.NewsItems.Add(new NewsItemEntity
                {
                    SeasonId = season.Id,
                    RoundNumber = metadata.CurrentRound,
                    Category = NewsCategory.General,
                    Headline = $"Novo desafio: {metadata.ManagerName} assume o comando do {newClub.ShortName}",
                    Body = $"O treinador {metadata.ManagerName} aceitou a proposta do {newClub.Name} e já comanda o elenco a partir da rodada {metadata.CurrentRound}.",
                    RelatedClubId = newClub.Id,
                    IsRead = false,
                    CreatedAtUtc = DateTime.UtcNow
                });
            }

            // Changes are flushed before Commit. If an exception happens between the two calls,
            // the transaction is disposed without committing and nothing persists.
            db.SaveChanges();
            transaction.Commit();
        }

        return LoadClubDashboard(saveId);
    }

    /// <summary>
    /// Offers are cleared only when the manager is not sacked. While sacked, nothing is written and
    /// the pending offers stay. The dashboard is reloaded in both cases.
    /// </summary>
    public ClubDashboardSnapshot DismissJobOffers(string saveId)
    {
        using (var db = _saveGameManager.OpenDbContext(saveId))
        {
            CareerMetadataEntity metadata = db.CareerMetadata.Single(m => m.Id == 1);
            if (!metadata.IsSacked)
            {
                metadata.PendingJobOffersJson = null;
                metadata.LastSavedAtUtc = DateTime.UtcNow;

                db.SaveChanges();
            }
        }

        return LoadClubDashboard(saveId);
    }

    /// <summary>
    /// Splits on commas, trims entries and drops empty ones, then returns the first token that
    /// Enum.TryParse accepts case-insensitively. Tokens that fail to parse are skipped and the next
    /// is tried. A null, empty or whitespace string, or a list with no parseable token, yields
    /// null.
    /// </summary>
    private static Position? ParseFirstSecondaryPosition(string? secondaryPositions)
    {
        if (string.IsNullOrWhiteSpace(secondaryPositions))
        {
            return null;
        }

        foreach (string token in secondaryPositions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Enum.TryParse<Position>(token, true, out Position parsed))
            {
                return parsed;
            }
        }
        return null;
    }
}
