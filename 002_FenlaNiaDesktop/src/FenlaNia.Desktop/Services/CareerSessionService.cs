/*
 * Acts as the desktop app's entry point for one career save: it creates, loads, saves and deletes
 * careers through the shared SaveGameManager, and reads the club pack from the directory given at
 * construction. Each operation opens its own database context for the save id and disposes it
 * before returning, so no context outlives a call. Loading a career also copies missing crests
 * from the pack into the save before the active context is read back. The dashboard method builds
 * on that load, then queries metadata, clubs, fixtures and news to assemble one snapshot for the
 * home screen.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Engine;
using FenlaNia.Core.Packs;
using FenlaNia.Core.Seasons;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Gerencia a carreira ativa, persistência e carregamento de dados do banco para o backend.
/// </summary>
public sealed partial class CareerSessionService
{
    /// <summary>
    /// Shared by every operation: each one opens a database context for a save id through this
    /// manager.
    /// </summary>
    private readonly SaveGameManager _saveGameManager;
    /// <summary>
    /// Checked at construction to be non-blank, so LoadClubPack never receives an empty path.
    /// </summary>
    private readonly string _packDirectory;


    /// <summary>
    /// Inicializa uma nova instância do <see cref="CareerSessionService"/>.
    /// </summary>
    /// <param name="saveGameManager">Gerenciador de persistência.</param>
    /// <param name="packDirectory">Diretório do pacote de clubes.</param>
    public CareerSessionService(SaveGameManager saveGameManager, string packDirectory)
    {
        // The manager is checked before the directory, so a call with both arguments invalid
        // reports the manager.
        _saveGameManager = saveGameManager ?? throw new ArgumentNullException(nameof(saveGameManager));
        if (string.IsNullOrWhiteSpace(packDirectory))
        {
            throw new ArgumentException("Diretório do pacote é obrigatório.", nameof(packDirectory));
        }
        _packDirectory = packDirectory;
    }

    /// <summary>Diretório do pacote de clubes.</summary>
    public string PackDirectory => _packDirectory;

    /// <summary>
    /// Cria uma instância padrão do serviço de sessão.
    /// </summary>
    public static CareerSessionService CreateDefault()
    {
        // Uses the default saves directory and resolves the named pack directory, so the
        // blank-path check in the constructor still applies to the result.
        return new CareerSessionService(
            new SaveGameManager(AppPaths.GetDefaultSavesBaseDirectory(), 3),
            AppPaths.ResolvePackDirectory("brasileirao-base"));
    }

    /// <summary>
    /// Carrega as configurações de pacote de clubes a partir do diretório.
    /// </summary>
    public ClubPack LoadClubPack() => PackLoader.Load(_packDirectory);

    /// <summary>
    /// Lista todas as carreiras disponíveis.
    /// </summary>
    public IReadOnlyList<CareerSaveSummary> ListCareers() => _saveGameManager.ListCareers();

    /// <summary>
    /// Cria uma nova carreira com base nas opções de configuração.
    /// </summary>
    /// <param name="options">Opções de criação da carreira.</param>
    /// <returns>Contexto da carreira ativa criada.</returns>
    public ActiveCareerContext CreateCareer(NewCareerOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // The pack is read again through PackLoader.Load on each call; nothing is cached here.
        ClubPack pack = LoadClubPack();
        CareerSaveSummary summary = _saveGameManager.CreateCareer(options, pack);
        // The returned context is read back from the summary that the manager just stored, not
        // from the options passed in.
        return ReadActiveContext(summary);
    }

    /// <summary>
    /// Carrega a carreira de um save específico.
    /// </summary>
    /// <param name="saveId">Identificador do save.</param>
    public ActiveCareerContext LoadCareer(string saveId)
    {
        LoadedCareer loaded = _saveGameManager.LoadCareer(saveId);
        // Runs after the manager has loaded the save and before the context is read, so the
        // returned context already reflects any crests filled in here.
        SyncMissingOfficialCrests(saveId);
        return ReadActiveContext(loaded.Summary);
    }

    /// <summary>
    /// Atualiza o contexto da carreira ativa a partir do banco.
    /// </summary>
    /// <param name="saveId">Identificador do save.</param>
    public ActiveCareerContext RefreshCareerContext(string saveId) => LoadCareer(saveId);

    /// <summary>
    /// Salva o estado da carreira ativa.
    /// </summary>
    /// <param name="saveId">Identificador do save.</param>
    public DateTime SaveCareer(string saveId)
    {
        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        // The metadata row with Id 1 is then re-queried without tracking; Single throws if that
        // row is missing.
        SaveGameManager.SaveChangesAndTouch(db);
        return db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1).LastSavedAtUtc;
    }

    /// <summary>
    /// Exclui permanentemente uma carreira do banco de dados.
    /// </summary>
    /// <param name="saveId">Identificador do save a ser excluído.</param>
    public void DeleteCareer(string saveId) => _saveGameManager.DeleteCareer(saveId, true);

    /// <summary>
    /// Garante que clubes do save sem emblema recebam o emblema oficial do pacote.
    /// </summary>
    private void SyncMissingOfficialCrests(string saveId)
    {
        // ToDictionary throws if two pack clubs with a crest share an Id; clubs with a blank crest
        // file are left out, so they never overwrite anything.
        var packById = LoadClubPack().Clubs
            .Where(c => !string.IsNullOrWhiteSpace(c.CrestFile))
            .ToDictionary(c => c.Id);

        using var db = _saveGameManager.OpenDbContext(saveId);
        var changed = false;
        // Only a null CrestFile counts as missing; a club whose crest is an empty string is not
        // matched.
        foreach (ClubEntity club in db.Clubs.Where(c => c.CrestFile == null))
        {
            if (!packById.TryGetValue(club.Id, out ClubDefinition? def))
            {
                continue;
            }

            // Abbreviation and short name must both match, ignoring case, before the crest is
            // copied. A saved club that shares an Id with a pack club but differs in either name
            // is left without a crest.
            if (!string.Equals(club.Abbreviation, def.Abbreviation, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(club.ShortName, def.ShortName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            club.CrestFile = def.CrestFile;
            changed = true;
        }

        // Avoids a database write when no club was updated.
        if (changed)
        {
            db.SaveChanges();
        }
    }

    /// <summary>
    /// Constrói a prévia da transição de temporada.
    /// </summary>
    /// <param name="saveId">Identificador do save.</param>
    public SeasonTransitionPreview LoadSeasonTransitionPreview(string saveId)
    {
        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        return SeasonTransitionService.BuildPreview(db);
    }

    /// <summary>
    /// Executa a transição de temporada com um backup automático de segurança prévio.
    /// </summary>
    /// <param name="saveId">Identificador do save.</param>
    /// <param name="renewPlayerIds">IDs dos jogadores que terão contratos renovados.</param>
    /// <param name="utcNow">Horário UTC override.</param>
    public SeasonTransitionResult ExecuteSeasonTransition(string saveId, IReadOnlyCollection<int> renewPlayerIds, DateTime? utcNow = null)
    {
        // The transition itself, including the backup, is delegated; this method only validates
        // and wraps the arguments.
        ArgumentNullException.ThrowIfNull(renewPlayerIds);
        SeasonTransitionOptions options = new SeasonTransitionOptions(renewPlayerIds, utcNow);
        return SeasonTransitionService.ExecuteTransitionWithBackup(_saveGameManager, saveId, options);
    }

    /// <summary>
    /// Constrói o snapshot do dashboard do clube para a tela inicial.
    /// </summary>
    /// <param name="saveId">Identificador do save.</param>
    public ClubDashboardSnapshot LoadClubDashboard(string saveId)
    {
        // Loading first also runs the crest sync in its own context, which is disposed before the
        // dashboard context below is opened.
        ActiveCareerContext context = LoadCareer(saveId);
        using CareerDbContext db = _saveGameManager.OpenDbContext(saveId);
        CareerMetadataEntity metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);
        List<ClubEntity> clubs = db.Clubs
            .AsNoTracking()
            .Include(c => c.Players)
            .OrderBy(c => c.Id)
            .ToList();
        Dictionary<int, ClubEntity> clubById = clubs.ToDictionary(c => c.Id);
        // Throws KeyNotFoundException if the metadata points to a club that is not in the save.
        ClubEntity playerClub = clubById[metadata.PlayerClubId];
        // Prefers the league at the player's division with the lowest Id.
        CompetitionEntity? primaryCompetition = db.Competitions
                                                    .AsNoTracking()
                                                    .Where(c => c.Type == CompetitionType.League && c.DivisionLevel == playerClub.DivisionLevel)
                                                    .OrderBy(c => c.Id)
                                                    .FirstOrDefault();
        if (primaryCompetition == null)
        {
            // Fallback: the league with the lowest division level, ties broken by Id; stays null
            // if the save has no league.
            primaryCompetition = db.Competitions
                                        .AsNoTracking()
                                        .Where(c => c.Type == CompetitionType.League)
                                        .OrderBy(c => c.DivisionLevel)
                                        .ThenBy(c => c.Id)
                                        .FirstOrDefault();
        }
        CompetitionEntity? competition = primaryCompetition;
        SeasonEntity? season = db.Seasons.AsNoTracking().SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);
        // With no league, the table covers every club in the save.
        List<ClubEntity> competitionClubs = competition != null
                                                ? clubs.Where(c => c.DivisionLevel == competition.DivisionLevel).ToList()
                                                : clubs;
        List<FixtureEntity> fixtures = season != null && competition != null
                                            ? db.Fixtures
                                                .AsNoTracking()
                                                .Where(f => f.SeasonId == season.Id && f.CompetitionId == competition.Id)
                                                .OrderBy(f => f.RoundNumber)
                                                .ThenBy(f => f.Id)
                                                .ToList()
                                            : [];
        // Highest round number among all fixtures of the season, across every competition. It
        // falls back to the context's total rounds when there is no season or the season has no
        // fixtures.
        int currentSeasonRound = season == null
                                    ? context.TotalRounds
                                    : db.Fixtures
                                        .AsNoTracking()
                                        .Where(f => f.SeasonId == season.Id)
                                        .Max(f => (int?)f.RoundNumber)
                                      ?? context.TotalRounds;
        // Defaults to 4 relegation slots when no league was found.
        int relegationSlots = competition?.RelegationSlots ?? 4;
        List<StandingsRowSnapshot> standingsRows = BuildStandingsRows(
            competitionClubs,
            fixtures,
            playerClub.Id,
            relegationSlots);
        // Stays -1 when no row is flagged as the player's club.
        int playerIndex = -1;
        for (int i = 0; i < standingsRows.Count; i++)
        {
            if (standingsRows[i].IsPlayerClub)
            {
                playerIndex = i;
                break;
            }
        }

        // Picks a five-row window with the player two rows from the top where possible. With 20
        // rows and the player at index 10, the start is Clamp(8, 0, 15) = 8, giving rows 8–12. At
        // index 0 the start is 0. At index 19 it is Clamp(17, 0, 15) = 15, giving rows 15–19. With
        // only 3 rows the start is 0 and all three are shown.
        int standingsStart = playerIndex >= 0
                                ? Math.Clamp(playerIndex - 2, 0, Math.Max(0, standingsRows.Count - 5))
                                : 0;
        List<StandingsRowSnapshot> standingsPreview = standingsRows
                                                        .Skip(standingsStart)
                                                        .Take(5)
                                                        .ToList();
        StandingsRowSnapshot? playerRow = playerIndex >= 0 ? standingsRows[playerIndex] : null;

        SeasonRoundDisplayMap? roundMap = season != null
                                            ? SeasonRoundDisplayMap.Build(db, season.Id)
                                            : null;
        // Without a season the stored round is clamped into 1..38 instead of being mapped.
        int leagueRound = roundMap?.ToLeagueRound(metadata.CurrentRound) ?? Math.Clamp(metadata.CurrentRound, 1, 38);

        NextChallengeSnapshot? nextChallenge = null;
        if (season != null)
        {
            // Takes the first unfinished fixture in the current round that involves the player's
            // club, in any competition; no order is applied.
            FixtureEntity? nextFixture = db.Fixtures
                                            .AsNoTracking()
                                            .Include(f => f.Competition)
                                            .Where(f => f.SeasonId == season.Id
                                                     && f.RoundNumber == metadata.CurrentRound
                                                     && f.Status != FixtureStatus.Completed
                                                     && (f.HomeClubId == playerClub.Id || f.AwayClubId == playerClub.Id))
                                            .FirstOrDefault();
            if (nextFixture != null)
            {
                nextChallenge = BuildNextChallengeSnapshot(db, nextFixture, playerClub, clubById, roundMap);
            }
        }

        // Receives both the highest fixture round and the mapped league round.
        FinanceMarketSnapshot financeSnapshot = BuildFinanceMarketSnapshot(playerClub, metadata, currentSeasonRound, leagueRound);

        // Returns the three newest items by round, then by Id, both descending. The projection
        // runs in memory after AsEnumerable. The badge falls back to "R" plus the round number,
        // such as "R7", when there is no round map.
        List<NewsHeadlineSnapshot> newsHeadlines = season == null
            ? []
            : db.NewsItems
                .AsNoTracking()
                .Where(n => n.SeasonId == season.Id)
                .OrderByDescending(n => n.RoundNumber)
                .ThenByDescending(n => n.Id)
                .Take(3)
                .AsEnumerable()
                .Select(n => new NewsHeadlineSnapshot(
                    n.Id,
                    n.RoundNumber,
                    n.Category,
                    FormatNewsCategory(n.Category),
                    n.Headline,
                    n.Body,
                    n.IsRead,
                    n.RelatedClubId == playerClub.Id,
                    roundMap?.FormatNewsRoundBadge(n.RoundNumber) ?? $"R{n.RoundNumber}"))
                .ToList();

        // The objective is built from the size of the table shown, which is every club when no
        // league exists.
        var objective = BoardObjectiveService.BuildObjective(metadata.BoardObjectiveType, competitionClubs.Count);
        // Blank JSON and a JSON null both yield an empty list; malformed JSON makes Deserialize
        // throw.
        var offers = string.IsNullOrWhiteSpace(metadata.PendingJobOffersJson)
            ? []
            : JsonSerializer.Deserialize<List<ClubJobOffer>>(metadata.PendingJobOffersJson, JsonOptions) ?? [];

        // Position falls back to 1 when the player's club is not in the table. The flag passed
        // after IsSacked is true only when sacking is allowed and confidence is 30 or lower.
        var boardSnapshot = new BoardStatusSnapshot(
            metadata.BoardObjectiveType,
            objective.Title,
            objective.Description,
            metadata.BoardTargetMaxPosition,
            playerRow?.Position ?? 1,
            metadata.BoardConfidence,
            BoardObjectiveService.GetConfidenceStatusLabel(metadata.BoardConfidence, metadata.AllowSacking),
            metadata.AllowSacking,
            metadata.IsSacked,
            metadata.AllowSacking && metadata.BoardConfidence <= 30,
            offers);

        // When the player's club is missing from the table, the snapshot reports position 1, zero
        // points, zero games played and an empty form list.
        return new ClubDashboardSnapshot(
            context,
            nextChallenge,
            standingsPreview,
            playerRow?.Position ?? 1,
            playerRow?.Points ?? 0,
            playerRow?.Played ?? 0,
            playerRow?.RecentForm ?? Array.Empty<MatchOutcome>(),
            financeSnapshot,
            newsHeadlines,
            boardSnapshot);
    }
}
