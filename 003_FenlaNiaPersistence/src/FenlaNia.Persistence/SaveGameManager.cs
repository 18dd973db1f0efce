/*
 * Creates, lists, loads, backs up, restores and deletes career saves. Each save is a single SQLite
 * file under BaseDirectory/Saves, named by a slug, and its timestamped copies go under
 * BaseDirectory/Backups. Every public entry point turns the caller's id into a slug with
 * NormalizeSaveId and resolves the path with GetSaveFilePath, so ids with path characters are
 * refused before any file is touched. CreateCareer builds the whole initial world in one
 * transaction and deletes the file if any step throws, while LoadCareer runs
 * EnsureMigratedWithBackup, which takes a pre-migration backup before applying pending migrations.
 * Backups and restores copy through the SQLite online backup API into a temporary file that is
 * then moved into place, and backup file names encode save id, UTC timestamp, reason and an
 * optional counter that ListBackups parses back with BackupNameRegex.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Engine.Contracts;
using FenlaNia.Core.Packs;
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Seasons;
using FenlaNia.Core.Squads;
using FenlaNia.Engine;
using FenlaNia.Core.Finance;
using FenlaNia.Engine.Random;
using FenlaNia.Persistence.Entities;
namespace FenlaNia.Persistence
{
    /// <summary>
    /// Gerencia arquivos de carreiras: um banco por carreira e múltiplos backups versionados.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Nomenclatura é feita por <c>SaveId</c> (slug derivado do nome da carreira). A coluna
    /// <c>CareerMetadata.Id</c> do banco é sempre <c>1</c>; o slug fica disponível em <see cref="CareerSaveSummary.SaveId"/>.
    /// </para>
    /// </remarks>
    public sealed partial class SaveGameManager
    {
        /// <summary>
        /// Used when the constructor gets no explicit limit; RotateBackups keeps this many of the
        /// newest backups per save.
        /// </summary>
        public const int DefaultMaxBackupsPerCareer = 3;

        /// <summary>
        /// Absolute form of the constructor argument, so a relative path is resolved once, against
        /// the current directory at construction time.
        /// </summary>
        public string BaseDirectory { get; }
        /// <summary>
        /// Holds one .db file per career, named by its slug; CreateCareer and RestoreBackup create
        /// the folder when needed.
        /// </summary>
        public string SavesDirectory { get; }
        /// <summary>
        /// Shared by all careers; backups are told apart by the save id prefix of their file names,
        /// and the folder is created on the first backup.
        /// </summary>
        public string BackupsDirectory { get; }
        /// <summary>
        /// Always at least 1, because the constructor rejects smaller values.
        /// </summary>
        public int MaxBackupsPerCareer { get; }

        public SaveGameManager(string baseDirectory, int maxBackupsPerCareer = DefaultMaxBackupsPerCareer)
        {
            if (string.IsNullOrWhiteSpace(baseDirectory))
            {
                throw new ArgumentException("Diretório base de saves é obrigatório.", nameof(baseDirectory));
            }

            // A limit of 0 would make RotateBackups delete the backup that CreateBackup had just
            // written, so at least 1 is required.
            if (maxBackupsPerCareer < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(maxBackupsPerCareer),
                    maxBackupsPerCareer,
                    "Quantidade máxima de backups por carreira deve ser pelo menos 1.");
            }

            BaseDirectory = Path.GetFullPath(baseDirectory);
            SavesDirectory = Path.Combine(BaseDirectory, "Saves");
            BackupsDirectory = Path.Combine(BaseDirectory, "Backups");
            MaxBackupsPerCareer = maxBackupsPerCareer;
        }

        /// <summary>
        /// Resolve o caminho do <c>.db</c> a partir de um <c>SaveId</c>. Rejeita qualquer caminho contendo
        /// <c>..</c>, separadores ou sequências que não sejam um slug válido.
        /// </summary>
        public string GetSaveFilePath(string saveId)
        {
            // Sanitiza primeiro: rejeita caracteres inválidos antes de qualquer matching/normalização.
            string normalized = NormalizeSaveId(saveId);

            // GetFullPath on both the folder and the combined file name collapses relative
            // segments, so the comparison below works on absolute canonical paths.
            string savesFullDir = Path.GetFullPath(SavesDirectory);
            string candidate = Path.GetFullPath(Path.Combine(savesFullDir, normalized + ".db"));
            // The prefix ends with a separator so that a file resolving into a sibling folder such
            // as Saves2 is not taken as lying inside Saves.
            string prefix = savesFullDir.EndsWith(Path.DirectorySeparatorChar)
                ? savesFullDir
                : savesFullDir + Path.DirectorySeparatorChar;

            // Second guard after NormalizeSaveId: whatever the slug, the resulting file must
            // resolve inside SavesDirectory. The comparison ignores case, so casing differences
            // between the two resolved paths do not cause a rejection.
            if (!candidate.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Identificador de save inválido: '{saveId}'.", nameof(saveId));
            }

            return candidate;
        }

        /// <summary>
        /// Cria uma carreira nova a partir de um pack: persiste clubes, elenco e competição atual
        /// em um único arquivo SQLite. Nenhum backup pré-transição é gerado aqui.
        /// </summary>
        public CareerSaveSummary CreateCareer(
            NewCareerOptions options,
            ClubPack pack,
            DateTime? utcNow = null)
        {
            ArgumentNullException.ThrowIfNull(options);
            ArgumentNullException.ThrowIfNull(pack);

            if (string.IsNullOrWhiteSpace(options.CareerName))
            {
                throw new ArgumentException("Nome da carreira é obrigatório.", nameof(options));
            }

            if (string.IsNullOrWhiteSpace(options.ManagerName))
            {
                throw new ArgumentException("Nome do técnico é obrigatório.", nameof(options));
            }

            // League scheduling below builds a double round robin over the pack's clubs, so the
            // pack must hold an even count of at least 2: 20 clubs pass, while 19 or 1 are
            // rejected.
            if (pack.Clubs.Count < 2 || pack.Clubs.Count % 2 != 0)
            {
                throw new ArgumentException(
                    "O pacote deve conter uma quantidade par (>= 2) de clubes.",
                    nameof(pack));
            }

            // A custom club replaces the pack club that has the same Id as the prepared draft.
            // Every other club drops that Id from its rival list, and the pack's players with that
            // club Id are removed, so the club starts with no inherited rivals or squad entries.
            if (options.CustomClub is { } customClubOptions)
            {
                CustomClubDraft draft = customClubOptions.Prepare(pack);
                // When the draft has no club, the first non-null error among name, abbreviation,
                // colour and stadium name becomes the exception message.
                ClubDefinition playerClub = draft.Club
                    ?? throw new ArgumentException(draft.NameError ?? draft.AbbreviationError ?? draft.ColorError ?? draft.StadiumNameError, nameof(options));

                // options and pack are records; the with-expressions build modified copies and
                // leave the caller's instances unchanged.
                options = options with { PlayerClubId = playerClub.Id };
                pack = pack with
                {
                    Clubs = pack.Clubs.Select(c => c.Id == playerClub.Id ? playerClub : c with { RivalIds = c.RivalIds.Where(id => id != playerClub.Id).ToArray() }).ToArray(),
                    Players = pack.Players.Where(p => p.ClubId != playerClub.Id).ToArray()
                };
            }

            // Checked after the custom-club step, so it also catches a draft whose Id matched no
            // pack club, since the Select above then inserted nothing.
            if (pack.Clubs.All(c => c.Id != options.PlayerClubId))
            {
                throw new ArgumentException(
                    $"Clube do jogador (Id={options.PlayerClubId}) não encontrado no pacote.",
                    nameof(options));
            }

            // Every later step, including squad generation and competition setup, reads the pack
            // returned here.
            pack = pack.ForSquadMode(options.SquadMode);

            // The folder must exist before ResolveNewSaveId probes for existing files and before
            // SQLite creates the new database.
            Directory.CreateDirectory(SavesDirectory);

            // An explicit SaveId must be free; without one, the slug of the career name gets a
            // numeric suffix until it is free.
            string saveId = ResolveNewSaveId(options);
            string filePath = GetSaveFilePath(saveId);
            // All timestamps of the new career come from this single value, so CreatedAtUtc and
            // LastSavedAtUtc start out equal.
            DateTime now = NormalizeUtc(utcNow ?? DateTime.UtcNow);

            // Any exception from here on, including a failed read-back after commit, deletes the
            // partly written database and its -wal/-shm files before rethrowing. The context
            // declared inside the try is disposed on leaving the block, before the catch runs, so
            // it no longer holds the file when it is deleted.
            try
            {
                using CareerDbContext db = CareerDbContextFactory.Create(filePath, readOnly: false);
                // Migrate creates the schema on the fresh file; everything after it runs in one
                // transaction, so nothing is committed unless the whole career is built.
                db.Database.Migrate();

                using Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction tx = db.Database.BeginTransaction();

                // Derives a previous-season position for each club within its division. Clubs with
                // DivisionLevel 0 or below are counted in division 1, and within a division higher
                // reputation ranks first, then higher target squad level, then lower Id. For
                // reputations 80, 70, 70 with squad levels 60, 65, 50 the positions are 1, 2, 3;
                // GroupSize is the division's club count. Duplicate club Ids make ToDictionary
                // throw.
                var clubHomeStats = pack.Clubs
                    .GroupBy(c => c.DivisionLevel <= 0 ? 1 : c.DivisionLevel)
                    .SelectMany(g => g
                        .OrderByDescending(c => c.InitialReputation)
                        .ThenByDescending(c => c.TargetSquadLevel)
                        .ThenBy(c => c.Id)
                        .Select((club, index) => (club.Id, DivisionLevel: g.Key, Position: index + 1, GroupSize: g.Count())))
                    .ToDictionary(x => x.Id, x => x);

                var clubEntities = new List<ClubEntity>(pack.Clubs.Count);
                foreach (ClubDefinition club in pack.Clubs)
                {
                    bool isPlayerClub = club.Id == options.PlayerClubId;
                    var stats = clubHomeStats[club.Id];
                    // Starting cash depends on whether this is the player's club and on
                    // difficulty, sponsor income on reputation alone, and TV rights also on the
                    // derived position, division size and level. Every club starts with
                    // Formation.F442 and the balanced and normal tactical defaults.
                    clubEntities.Add(new ClubEntity
                    {
                        Id = club.Id,
                        Name = club.Name,
                        ShortName = club.ShortName,
                        Abbreviation = club.Abbreviation,
                        State = club.State,
                        PrimaryColor = club.PrimaryColor,
                        SecondaryColor = club.SecondaryColor,
                        CrestFile = club.CrestFile,
                        StadiumName = club.StadiumName,
                        StadiumCapacity = club.StadiumCapacity,
                        Reputation = club.InitialReputation,
                        Balance = FinancialEngine.CalculateInitialCash(club.InitialCash, isPlayerClub, options.Difficulty),
                        TargetSquadLevel = club.TargetSquadLevel,
                        DivisionLevel = stats.DivisionLevel,
                        PreviousSeasonPosition = stats.Position,
                        MonthlySponsorAmount = FinancialEngine.CalculateMonthlySponsor(club.InitialReputation),
                        MonthlyTvRightsAmount = FinancialEngine.CalculateMonthlyTvRights(club.InitialReputation, stats.Position, stats.GroupSize, stats.DivisionLevel),
                        IsPlayerControlled = isPlayerClub,
                        Formation = Engine.Contracts.Formation.F442,
                        Posture = Engine.Contracts.TacticalPosture.Equilibrada,
                        Style = Engine.Contracts.TacticalStyle.Equilibrado,
                        Intensity = Engine.Contracts.TacticalIntensity.Normal
                    });
                }

                // Pairs are deduplicated on the (ClubAId, ClubBId) that ClubRivalryEntity.Create
                // returns. When two clubs list each other and Create yields the same pair both
                // times, only one row is stored.
                var seenRivalryPairs = new HashSet<(int A, int B)>();
                var rivalryEntities = new List<ClubRivalryEntity>();
                foreach (ClubDefinition club in pack.Clubs)
                {
                    foreach (int rivalId in club.RivalIds)
                    {
                        var rivalry = ClubRivalryEntity.Create(club.Id, rivalId);
                        if (seenRivalryPairs.Add((rivalry.ClubAId, rivalry.ClubBId)))
                        {
                            rivalryEntities.Add(rivalry);
                        }
                    }
                }

                // Squad generation is seeded with CareerSeed, and 46 free agents are generated
                // besides the club squads.
                var squadGenerator = new SquadGenerator(options.CareerSeed);
                IReadOnlyDictionary<int, IReadOnlyList<Player>> coreSquads = squadGenerator.GenerateAll(pack);
                IReadOnlyList<Player> freeAgents = squadGenerator.GenerateFreeAgents(pack, 46);

                // The capacity is only a sizing hint of 23 per club plus the free agents; the list
                // grows if squads are larger.
                var playerEntities = new List<PlayerEntity>(pack.Clubs.Count * 23 + freeAgents.Count);
                // Set-piece takers are kept aside per club Id and written to the club rows only
                // after the first SaveChanges.
                var setPieceAssignments = new Dictionary<int, (int? Penalty, int? FreeKick, int? Corner)>(pack.Clubs.Count);
                foreach (ClubDefinition club in pack.Clubs)
                {
                    bool isPlayerClub = club.Id == options.PlayerClubId;
                    // BuildClubSquad receives this club's generated squad, whether it is the
                    // player's club, and the difficulty. It returns the player rows together with
                    // the chosen penalty, free-kick and corner takers.
                    CareerPlayerInitializer.InitializedClubSquad initializedSquad = CareerPlayerInitializer.BuildClubSquad(coreSquads[club.Id], options.CareerSeed, isPlayerClub, options.Difficulty);
                    playerEntities.AddRange(initializedSquad.Players);
                    setPieceAssignments[club.Id] = (initializedSquad.PenaltyTakerId, initializedSquad.FreeKickTakerId, initializedSquad.CornerTakerId);
                }

                playerEntities.AddRange(CareerPlayerInitializer.BuildFreeAgents(freeAgents, options.CareerSeed));

                // Holds leagues only; the cup entity is kept apart so the league scheduling loop
                // below never iterates over it.
                var competitionEntities = new List<CompetitionEntity>();
                IReadOnlyList<DivisionDefinition>? divisions = pack.Info.Divisions;
                // With a division list, one league per division is created in ascending level
                // order. Otherwise a single level-1 league named after the pack is created, with
                // no promotion slots and with 4 relegation slots when the pack has at least 4
                // clubs.
                if (divisions is not null && divisions.Count > 0)
                {
                    foreach (DivisionDefinition division in divisions.OrderBy(d => d.Level))
                    {
                        competitionEntities.Add(new CompetitionEntity
                        {
                            Name = division.Name,
                            Type = CompetitionType.League,
                            DivisionLevel = division.Level,
                            TeamsCount = division.ClubCount,
                            PromotionSlots = division.PromotionSlots,
                            RelegationSlots = division.RelegationSlots
                        });
                    }
                }
                else
                {
                    competitionEntities.Add(new CompetitionEntity
                    {
                        Name = pack.Info.Name,
                        Type = CompetitionType.League,
                        DivisionLevel = 1,
                        TeamsCount = pack.Info.League.ClubCount,
                        PromotionSlots = 0,
                        RelegationSlots = pack.Clubs.Count >= 4 ? 4 : 0
                    });
                }

                CupDefinition? cupDef = pack.Info.Cup;
                // The cup uses DivisionLevel 0, which no club carries, because the ranking step
                // maps levels of 0 or below to 1, so level-based club lookups never pick the cup.
                CompetitionEntity? cupEntity = cupDef is null
                    ? null
                    : new CompetitionEntity
                    {
                        Name = cupDef.Name,
                        Type = CompetitionType.Cup,
                        DivisionLevel = 0,
                        TeamsCount = cupDef.ClubCount,
                        PromotionSlots = 0,
                        RelegationSlots = 0
                    };

                // The first season is number 1, is labelled with the pack's starting season
                // formatted in invariant culture, and starts active.
                var initialSeason = new SeasonEntity
                {
                    SeasonNumber = 1,
                    YearLabel = pack.Info.StartingSeason.ToString(CultureInfo.InvariantCulture),
                    Status = SeasonStatus.Active,
                    ChampionClubId = null
                };

                db.Clubs.AddRange(clubEntities);
                db.ClubRivalries.AddRange(rivalryEntities);
                db.Players.AddRange(playerEntities);
                db.Competitions.AddRange(competitionEntities);
                if (cupEntity is not null)
                {
                    db.Competitions.Add(cupEntity);
                }

                db.Seasons.Add(initialSeason);
                // The first SaveChanges inserts clubs, rivalries, players, competitions and the
                // season, and fills in their generated keys. The fixtures below need
                // initialSeason.Id and the competitions' Ids, which are only set once this call
                // has run.
                db.SaveChanges();

                // Takers are assigned only now, once the club and player rows exist, and the
                // second SaveChanges writes them as updates.
                foreach (ClubEntity clubEnt in clubEntities)
                {
                    var (pen, fk, cor) = setPieceAssignments[clubEnt.Id];
                    clubEnt.PenaltyTakerId = pen;
                    clubEnt.FreeKickTakerId = fk;
                    clubEnt.CornerTakerId = cor;
                }

                // Maps league rounds onto a shared season calendar that also reserves rounds for
                // the cup; a cup size of 0 is passed when the pack has no cup.
                var seasonCalendarPlan = SeasonCalendarBuilder.Build(pack.Info.League.Rounds, cupEntity?.TeamsCount ?? 0);
                var fixtureEntities = new List<FixtureEntity>();
                // Counts fixtures per calendar round across all divisions and the cup, so each
                // fixture in the same round gets its own index for its match seed. If divisions 1
                // and 2 both play in calendar round 3 with two games each, they get indexes 0, 1
                // and then 2, 3, and cup games in that round continue from there.
                var roundFixtureCounters = new Dictionary<int, int>();

                foreach (CompetitionEntity leagueComp in competitionEntities)
                {
                    // Each division gets its own schedule seed: a fixed constant XORed with the
                    // division level goes with CareerSeed into DeriveSubSeed, so divisions are
                    // scheduled differently while still tied to the career seed.
                    ulong leagueSeed = SeedDerivation.DeriveSubSeed(
                        options.CareerSeed,
                        0x5343_4845_4455_4C45UL ^ (ulong)leagueComp.DivisionLevel,
                        1UL);

                    // Clubs of this division sorted by Id, so the scheduler's input does not
                    // depend on the order of clubs in the pack.
                    IReadOnlyList<int> divClubIds = clubEntities
                        .Where(c => c.DivisionLevel == leagueComp.DivisionLevel)
                        .Select(c => c.Id)
                        .OrderBy(id => id)
                        .ToList();

                    IReadOnlyList<ScheduledFixture> leagueRounds = ScheduleGenerator.GenerateDoubleRoundRobin(
                        divClubIds,
                        leagueSeed);

                    foreach (ScheduledFixture fixture in leagueRounds)
                    {
                        // ScheduledFixture.RoundNumber is the league round; the stored RoundNumber
                        // is the calendar round it maps to.
                        int calendarRound = seasonCalendarPlan.LeagueToCalendarRound[fixture.RoundNumber];
                        // TryGetValue leaves rIdx at 0 for the first fixture of a calendar round.
                        roundFixtureCounters.TryGetValue(calendarRound, out int rIdx);
                        roundFixtureCounters[calendarRound] = rIdx + 1;

                        fixtureEntities.Add(new FixtureEntity
                        {
                            SeasonId = initialSeason.Id,
                            CompetitionId = leagueComp.Id,
                            RoundNumber = calendarRound,
                            HomeClubId = fixture.HomeClubId,
                            AwayClubId = fixture.AwayClubId,
                            MatchSeed = SeedDerivation.DeriveMatchSeed(options.CareerSeed, initialSeason.SeasonNumber, calendarRound, rIdx),
                            EngineVersion = EngineConstants.CurrentVersion,
                            Status = FixtureStatus.Scheduled
                        });
                    }
                }

                // Only the first cup round is scheduled here, and only when the pack has a cup and
                // the calendar reserved at least one cup round.
                if (cupEntity is not null && seasonCalendarPlan.CupCalendarRounds.Count > 0)
                {
                    // Every club from every division is a candidate. The selection sees division,
                    // derived previous position and reputation, and is also given the player's
                    // club Id.
                    IReadOnlyList<CupCandidateClub> clubsCandidates = clubEntities
                        .Select(c => new CupCandidateClub(c.Id, c.DivisionLevel, c.PreviousSeasonPosition, c.Reputation))
                        .ToList();

                    IReadOnlyList<int> participants = CupBracketGenerator.SelectParticipants(clubsCandidates, cupEntity.TeamsCount, options.PlayerClubId);
                    // The cup draw seed is derived from CareerSeed with its own constant, apart
                    // from the league seeds.
                    ulong cupSeed = SeedDerivation.DeriveSubSeed(options.CareerSeed, 0x4355_5042_5241_434BUL, 1UL);

                    int cupCalendarRound = seasonCalendarPlan.CupCalendarRounds[0];
                    IReadOnlyList<CupMatchup> matchups = CupBracketGenerator.GenerateFirstRound(participants, cupSeed);
                    // One stage label covers the whole first round and is derived from the cup's
                    // team count.
                    string stageLabel = CupBracketGenerator.GetStageLabel(cupEntity.TeamsCount);

                    foreach (CupMatchup matchup in matchups)
                    {
                        // Shares the per-round counter with the leagues, so cup match seeds never
                        // reuse an index taken by a league game in the same calendar round.
                        roundFixtureCounters.TryGetValue(cupCalendarRound, out int rIdx);
                        roundFixtureCounters[cupCalendarRound] = rIdx + 1;

                        fixtureEntities.Add(new FixtureEntity
                        {
                            SeasonId = initialSeason.Id,
                            CompetitionId = cupEntity.Id,
                            RoundNumber = cupCalendarRound,
                            HomeClubId = matchup.HomeClubId,
                            AwayClubId = matchup.AwayClubId,
                            StageLabel = stageLabel,
                            MatchSeed = SeedDerivation.DeriveMatchSeed(options.CareerSeed, initialSeason.SeasonNumber, cupCalendarRound, rIdx),
                            EngineVersion = EngineConstants.CurrentVersion,
                            Status = FixtureStatus.Scheduled
                        });
                    }
                }

                // The player's club is known to be present from the check before the transaction,
                // and duplicate Ids would already have failed in ToDictionary.
                var playerClubEntity = clubEntities.Single(c => c.Id == options.PlayerClubId);
                int clubsInPlayerDiv = clubEntities.Count(c => c.DivisionLevel == playerClubEntity.DivisionLevel);
                // True when a league with a lower level number sits above the player's division.
                // The cup is not in competitionEntities, so its level 0 never counts, and a club
                // in division 1 therefore gets false.
                bool hasHigherDivision = competitionEntities.Any(c => c.DivisionLevel < playerClubEntity.DivisionLevel);

                var boardObjective = BoardObjectiveService.GenerateSeasonObjective(
                    playerClubEntity.DivisionLevel,
                    playerClubEntity.Reputation,
                    clubsInPlayerDiv,
                    hasHigherDivision,
                    options.Difficulty);

                db.Fixtures.AddRange(fixtureEntities);
                // The metadata row always uses Id 1, and every lookup in this class reads it by
                // that Id. Names are trimmed, the career starts at round 1 in season, board
                // confidence starts at 75, and schema version 7 is recorded.
                db.CareerMetadata.Add(new CareerMetadataEntity
                {
                    Id = 1,
                    CareerName = options.CareerName.Trim(),
                    ManagerName = options.ManagerName.Trim(),
                    PlayerClubId = options.PlayerClubId,
                    CareerSeed = options.CareerSeed,
                    EngineVersion = EngineConstants.CurrentVersion,
                    SchemaVersion = 7,
                    Difficulty = options.Difficulty,
                    AllowSacking = options.AllowSacking,
                    SquadMode = options.SquadMode,
                    CurrentSeasonNumber = initialSeason.SeasonNumber,
                    CurrentRound = 1,
                    Phase = CareerPhase.InSeason,
                    BoardObjectiveType = boardObjective.ObjectiveType,
                    BoardTargetMaxPosition = boardObjective.TargetMaxPosition,
                    BoardConfidence = 75,
                    CreatedAtUtc = now,
                    LastSavedAtUtc = now
                });
                db.SaveChanges();

                // Commits only after both SaveChanges calls succeed; ReadSummary afterwards reads
                // through the same context.
                tx.Commit();

                // If the committed data cannot be read back as a summary, the throw lands in the
                // catch below and the new file is deleted anyway.
                return ReadSummary(db, saveId, filePath)
                    ?? throw new InvalidDataException($"Falha ao ler metadados recém-criados da carreira '{saveId}'.");
            }
            catch
            {
                DeleteFileAndSidecars(filePath);
                throw;
            }
        }

        /// <summary>
        /// Garante que a carreira está no schema atual. Se houver migrations pendentes, gera backup
        /// <see cref="BackupReason.PreMigration"/> antes de aplicar.
        /// </summary>
        public (bool PerformedMigration, string? BackupFilePath, int AppliedMigrationCount) EnsureMigratedWithBackup(
            string saveId,
            DateTime? utcNow = null)
        {
            // Normalized once, so the backup and the path below use the same slug.
            string normalized = NormalizeSaveId(saveId);
            string filePath = GetSaveFilePath(normalized);
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Arquivo de carreira não encontrado: {filePath}", filePath);
            }

            List<string> pending;
            // Pending migrations are listed with a short-lived context, which is disposed before
            // the backup copy and the migration open their own connections.
            using (CareerDbContext inspectDb = CareerDbContextFactory.Create(filePath, readOnly: false))
            {
                pending = inspectDb.Database.GetPendingMigrations().ToList();
            }

            // With nothing pending there is no backup and no change, and the result is (false,
            // null, 0).
            if (pending.Count == 0)
            {
                return (false, null, 0);
            }

            // The backup is taken before Migrate, so if the migration throws, the pre-migration
            // copy already exists. It also counts toward rotation and may remove the oldest
            // backup.
            BackupInfo preMigrationBackup = CreateBackup(normalized, BackupReason.PreMigration, utcNow);
            using (CareerDbContext migrateDb = CareerDbContextFactory.Create(filePath, readOnly: false))
            {
                migrateDb.Database.Migrate();

                // After migrating, SchemaVersion in the metadata is set to 7; if the metadata row
                // is missing, the migration still stands but no version is written.
                CareerMetadataEntity? metadata = migrateDb.CareerMetadata.SingleOrDefault(m => m.Id == 1);
                if (metadata is not null)
                {
                    metadata.SchemaVersion = 7;
                    migrateDb.SaveChanges();
                }
            }

            // The count is of migrations that were pending before Migrate ran, not a number read
            // back from the database.
            return (true, preMigrationBackup.FilePath, pending.Count);
        }

        /// <summary>
        /// Carrega uma carreira: executa validações, backup pré-migração quando necessário e retorna o resumo.
        /// </summary>
        public LoadedCareer LoadCareer(string saveId, DateTime? utcNow = null)
        {
            string normalized = NormalizeSaveId(saveId);
            string filePath = GetSaveFilePath(normalized);
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Arquivo de carreira não encontrado: {filePath}", filePath);
            }

            (bool performedMigration, string? backupFilePath, int appliedCount) = EnsureMigratedWithBackup(normalized, utcNow);

            using CareerDbContext db = CareerDbContextFactory.Create(filePath, readOnly: false);
            // The summary is read only after migration, so it sees the current schema. A file
            // without metadata row Id 1 or without its player club ends in InvalidDataException.
            CareerSaveSummary summary = ReadSummary(db, normalized, filePath)
                ?? throw new InvalidDataException($"Banco de carreira inválido ou sem metadados: {filePath}");

            return new LoadedCareer(summary, performedMigration, backupFilePath, appliedCount);
        }

        /// <summary>Lista todos os saves conhecidos em <see cref="SavesDirectory"/>, ordenados por último save desc.</summary>
        public IReadOnlyList<CareerSaveSummary> ListCareers()
        {
            // A missing Saves folder means there are no careers, not an error.
            if (!Directory.Exists(SavesDirectory))
            {
                return Array.Empty<CareerSaveSummary>();
            }

            var summaries = new List<CareerSaveSummary>();
            // Only top-level .db files are considered, and the save id is the file name without
            // extension, taken as it is.
            foreach (string dbPath in Directory.EnumerateFiles(SavesDirectory, "*.db", SearchOption.TopDirectoryOnly))
            {
                string saveId = Path.GetFileNameWithoutExtension(dbPath);
                using CareerDbContext db = CareerDbContextFactory.Create(dbPath, readOnly: false);
                // Files whose summary read raises SqliteException or returns null are left out of
                // the list instead of failing the whole call.
                CareerSaveSummary? summary = TryReadSummary(db, saveId, dbPath);
                if (summary is not null)
                {
                    summaries.Add(summary);
                }
            }

            // Most recently saved first; equal timestamps fall back to ordinal save id order, so
            // the result is stable.
            return summaries
                .OrderByDescending(s => s.LastSavedAtUtc)
                .ThenBy(s => s.SaveId, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>Abre um contexto de carreira já migrada. Caller é responsabilizado pelo Dispose.</summary>
        public CareerDbContext OpenDbContext(string saveId)
        {
            // Named normalized but holds the full file path, because GetSaveFilePath already slugs
            // and validates the id. The caller owns the returned context and must dispose it.
            string normalized = GetSaveFilePath(saveId);
            if (!File.Exists(normalized))
            {
                throw new FileNotFoundException($"Arquivo de carreira não encontrado: {normalized}", normalized);
            }

            return CareerDbContextFactory.Create(normalized, readOnly: false);
        }

        /// <summary>
        /// Persiste entidades pendentes e atualiza <see cref="CareerMetadataEntity.LastSavedAtUtc"/> em <b>UTC</b>,
        /// via <see cref="DateTime.UtcNow"/> ou parâmetro explícito (se <c>Kind != Utc</c>, converte com <see cref="DateTime.ToUniversalTime"/>).
        /// </summary>
        public static void SaveChangesAndTouch(CareerDbContext context, DateTime? utcNow = null)
        {
            ArgumentNullException.ThrowIfNull(context);

            // Metadata row Id 1 must exist; otherwise nothing is saved and
            // InvalidOperationException is thrown.
            CareerMetadataEntity? metadata = context.CareerMetadata.SingleOrDefault(m => m.Id == 1);
            if (metadata is null)
            {
                throw new InvalidOperationException("Registro CareerMetadata não encontrado no banco da carreira.");
            }

            // The stamp joins the caller's pending changes, so one SaveChanges writes both.
            metadata.LastSavedAtUtc = NormalizeUtc(utcNow ?? DateTime.UtcNow);
            context.SaveChanges();
        }

        /// <summary>Cria um backup do arquivo atual de uma carreira e aplica a rotação por carreira.</summary>
        public BackupInfo CreateBackup(
            string saveId,
            BackupReason reason = BackupReason.Manual,
            DateTime? utcNow = null)
        {
            string normalized = NormalizeSaveId(saveId);
            string source = GetSaveFilePath(normalized);
            if (!File.Exists(source))
            {
                throw new FileNotFoundException($"Arquivo de carreira não encontrado: {source}", source);
            }

            // Created on demand, so the first backup of any career creates the folder.
            Directory.CreateDirectory(BackupsDirectory);

            DateTime createdUtc = NormalizeUtc(utcNow ?? DateTime.UtcNow);
            string reasonSlug = ToReasonSlug(reason);
            // Seven fractional digits keep full tick precision, so two backups in the same second
            // still get different names unless they fall in the same tick.
            string timestampToken = createdUtc.ToString("yyyyMMdd_HHmmss_fffffff", CultureInfo.InvariantCulture);
            string fileName = $"{normalized}__{timestampToken}__{reasonSlug}.db";
            string destination = Path.Combine(BackupsDirectory, fileName);

            int collisionAttempt = 0;
            // When the name is taken, a two-digit counter is appended: the second backup with the
            // same timestamp and reason ends in __01.db and the next in __02.db. The counter must
            // stay two digits to match BackupNameRegex, hence the limit of 99.
            while (File.Exists(destination))
            {
                collisionAttempt++;
                if (collisionAttempt > 99)
                {
                    throw new IOException(
                        $"Limite de colisões de backup atingido para '{normalized}' no mesmo instante.");
                }

                fileName = $"{normalized}__{timestampToken}__{reasonSlug}__{collisionAttempt:D2}.db";
                destination = Path.Combine(BackupsDirectory, fileName);
            }

            // The copy goes to a temporary name ending in .tmp, which BackupNameRegex never
            // matches, so ListBackups and rotation never see an incomplete backup.
            string tempDestination = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                CopySqliteDatabaseOnline(sourceFilePath: source, destinationFilePath: tempDestination);
                // Any -wal/-shm files next to the temporary copy are removed, so only the
                // self-contained .db file is moved into place.
                DeleteSidecars(tempDestination);
                File.Move(tempDestination, destination);
            }
            catch
            {
                // On failure the temporary file and its sidecars are removed, and the throw skips
                // the rotation below.
                DeleteFileAndSidecars(tempDestination);
                throw;
            }

            // Rotation runs after the new file is in place, so the new backup counts toward
            // MaxBackupsPerCareer.
            RotateBackups(normalized);

            var backupFileInfo = new FileInfo(destination);
            return new BackupInfo(normalized, destination, fileName, reason, createdUtc, backupFileInfo.Length);
        }

        public IReadOnlyList<BackupInfo> ListBackups(string saveId)
        {
            // Normalized, so callers may pass any form that slugs to the same id.
            string normalized = NormalizeSaveId(saveId);
            if (!Directory.Exists(BackupsDirectory))
            {
                return Array.Empty<BackupInfo>();
            }

            var infos = new List<(BackupInfo Info, int Counter)>();
            // The wildcard is a coarse filter; TryParseBackupFileName then requires the exact save
            // id, timestamp and reason. Slugs contain only a-z, 0-9 and '-', so a double
            // underscore cannot occur inside a save id.
            string pattern = $"{normalized}__*.db";
            foreach (string file in Directory.EnumerateFiles(BackupsDirectory, pattern, SearchOption.TopDirectoryOnly))
            {
                string fileName = Path.GetFileName(file);
                if (!TryParseBackupFileName(fileName, normalized, out BackupReason reason, out DateTime createdUtc, out int counter))
                {
                    continue;
                }

                var info = new FileInfo(file);
                infos.Add((new BackupInfo(normalized, file, fileName, reason, createdUtc, info.Length), counter));
            }

            // Newest first. Within the same timestamp a higher counter comes first, so __02
            // precedes __01, which precedes the unsuffixed file with counter 0; after that comes
            // file name in descending order.
            return infos
                .OrderByDescending(x => x.Info.CreatedAtUtc)
                .ThenByDescending(x => x.Counter)
                .ThenByDescending(x => x.Info.FileName, StringComparer.Ordinal)
                .Select(x => x.Info)
                .ToList();
        }

        /// <summary>
        /// Restaura um backup exato para um save existente.
        /// </summary>
        public void RestoreBackup(string saveId, string backupFilePath)
        {
            if (string.IsNullOrWhiteSpace(backupFilePath))
            {
                throw new ArgumentException("Caminho do arquivo de backup é obrigatório.", nameof(backupFilePath));
            }

            // The backup path may point anywhere and only its existence is checked, while the
            // target must resolve to a save path.
            string backupFullPath = Path.GetFullPath(backupFilePath);
            if (!File.Exists(backupFullPath))
            {
                throw new FileNotFoundException($"Arquivo de backup não encontrado: {backupFullPath}", backupFullPath);
            }

            // The target save does not have to exist, so a restore can also create it.
            string targetPath = GetSaveFilePath(saveId);
            Directory.CreateDirectory(SavesDirectory);

            // Copies to a temporary file next to the target first, so the live save is replaced
            // only once a complete copy exists.
            string tempRestore = targetPath + "." + Guid.NewGuid().ToString("N") + ".restore.tmp";
            try
            {
                CopySqliteDatabaseOnline(sourceFilePath: backupFullPath, destinationFilePath: tempRestore);
                DeleteSidecars(tempRestore);
                // The target's sidecars are deleted before the overwrite, so a leftover -wal from
                // the old database is not applied to the restored file when SQLite next opens it.
                DeleteSidecars(targetPath);
                // Overwrite replaces the existing save in a single move.
                File.Move(tempRestore, targetPath, overwrite: true);
            }
            catch
            {
                DeleteFileAndSidecars(tempRestore);
                throw;
            }
        }

        /// <summary>Remove o arquivo da carreira e, opcionalmente, todos os seus backups.</summary>
        public void DeleteCareer(string saveId, bool deleteBackups = false)
        {
            // Deleting a save that does not exist is not an error, because TryDeleteFile skips
            // missing files.
            string normalized = NormalizeSaveId(saveId);
            DeleteFileAndSidecars(GetSaveFilePath(normalized));

            if (!deleteBackups)
            {
                return;
            }

            if (!Directory.Exists(BackupsDirectory))
            {
                return;
            }

            // ListBackups returns only files whose names parse for this save id, so other files in
            // the folder are left alone.
            foreach (BackupInfo backup in ListBackups(normalized))
            {
                DeleteFileAndSidecars(backup.FilePath);
            }
        }

        private string ResolveNewSaveId(NewCareerOptions options)
        {
            // An explicit id is normalized and must not collide: unlike a name-derived id, it is
            // never suffixed.
            if (!string.IsNullOrWhiteSpace(options.SaveId))
            {
                string normalized = NormalizeSaveId(options.SaveId);
                if (File.Exists(GetSaveFilePath(normalized)))
                {
                    throw new IOException($"Já existe uma carreira salva com o identificador '{normalized}'.");
                }

                return normalized;
            }

            // A career name with no letters or digits slugs to empty and falls back to "carreira".
            string slug = NormalizeSlug(options.CareerName);
            if (string.IsNullOrEmpty(slug))
            {
                slug = "carreira";
            }

            if (!File.Exists(GetSaveFilePath(slug)))
            {
                return slug;
            }

            // Suffixes start at 2: if "meu-time" exists, "meu-time-2" and then "meu-time-3" are
            // tried, up to "meu-time-9999", before giving up.
            for (int attempt = 2; attempt < 10000; attempt++)
            {
                string candidate = $"{slug}-{attempt}";
                if (!File.Exists(GetSaveFilePath(candidate)))
                {
                    return candidate;
                }
            }

            throw new IOException($"Não foi possível gerar um identificador único para a carreira '{options.CareerName}'.");
        }

        private void RotateBackups(string normalizedSaveId)
        {
            // ListBackups returns newest first, so indexes from MaxBackupsPerCareer on are the
            // oldest. With the default of 3 and five backups, the two at indexes 3 and 4 are
            // deleted.
            IReadOnlyList<BackupInfo> backups = ListBackups(normalizedSaveId);
            for (int i = MaxBackupsPerCareer; i < backups.Count; i++)
            {
                DeleteFileAndSidecars(backups[i].FilePath);
            }
        }

        /// <summary>
        /// Cria uma cópia consistente de um banco SQLite usando a API oficial de backup online do SQLite.
        /// Não copia <c>-wal</c> nem <c>-shm</c>: a cópia resultante deve ser reaberta com conexão própria.
        /// </summary>
        private static void CopySqliteDatabaseOnline(string sourceFilePath, string destinationFilePath)
        {
            // Pooling is off on both connections, so closing them releases the files and lets the
            // caller delete sidecars and move or delete the copy right away.
            var sourceBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = sourceFilePath,
                Mode = SqliteOpenMode.ReadWrite,
                ForeignKeys = true,
                Pooling = false
            };

            // ReadWriteCreate lets SQLite create the destination file, while the source must
            // already exist.
            var destinationBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = destinationFilePath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                ForeignKeys = true,
                Pooling = false
            };

            using var sourceConnection = new SqliteConnection(sourceBuilder.ConnectionString);
            using var destinationConnection = new SqliteConnection(destinationBuilder.ConnectionString);

            sourceConnection.Open();
            destinationConnection.Open();

            // BackupDatabase uses SQLite's online backup to copy the source pages into the
            // destination while the source may still be open elsewhere; any existing destination
            // content is replaced.
            sourceConnection.BackupDatabase(destinationConnection);
        }

        private static CareerSaveSummary? TryReadSummary(CareerDbContext db, string saveId, string filePath)
        {
            try
            {
                return ReadSummary(db, saveId, filePath);
            }
            catch (SqliteException)
            {
                // Arquivo sem tabela CareerMetadata ou versão de schema incompatível — ignora silenciosamente na listagem.
                return null;
            }
        }

        private static CareerSaveSummary? ReadSummary(CareerDbContext db, string saveId, string filePath)
        {
            // Reads without tracking and with the player club loaded; a missing metadata row or a
            // missing club both give null rather than an exception.
            CareerMetadataEntity? metadata = db.CareerMetadata
                .AsNoTracking()
                .Include(m => m.PlayerClub)
                .SingleOrDefault(m => m.Id == 1);
            if (metadata is null || metadata.PlayerClub is null)
            {
                return null;
            }

            // Year label of the current season; if that season row is missing, the season number
            // itself is used, so season 3 becomes "3".
            string? yearLabel = db.Seasons
                .AsNoTracking()
                .Where(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
                .Select(s => s.YearLabel)
                .FirstOrDefault();
            yearLabel ??= metadata.CurrentSeasonNumber.ToString(CultureInfo.InvariantCulture);

            return new CareerSaveSummary(
                SaveId: saveId,
                FilePath: filePath,
                CareerName: metadata.CareerName,
                ManagerName: metadata.ManagerName,
                PlayerClubId: metadata.PlayerClubId,
                PlayerClubName: metadata.PlayerClub.Name,
                PlayerClubAbbreviation: metadata.PlayerClub.Abbreviation,
                PlayerClubPrimaryColor: metadata.PlayerClub.PrimaryColor,
                PlayerClubSecondaryColor: metadata.PlayerClub.SecondaryColor,
                PlayerClubCrestFile: metadata.PlayerClub.CrestFile,
                CareerSeed: metadata.CareerSeed,
                EngineVersion: metadata.EngineVersion,
                SchemaVersion: metadata.SchemaVersion,
                Difficulty: metadata.Difficulty,
                AllowSacking: metadata.AllowSacking,
                CurrentSeasonNumber: metadata.CurrentSeasonNumber,
                CurrentSeasonYearLabel: yearLabel,
                CurrentRound: metadata.CurrentRound,
                Phase: metadata.Phase,
                CreatedAtUtc: metadata.CreatedAtUtc,
                LastSavedAtUtc: metadata.LastSavedAtUtc,
                SquadMode: metadata.SquadMode);
        }

        private static string NormalizeSaveId(string saveId)
        {
            if (string.IsNullOrWhiteSpace(saveId))
            {
                throw new ArgumentException("Identificador do save é obrigatório.", nameof(saveId));
            }

            // Path characters are rejected before slugging, because NormalizeSlug would quietly
            // turn them into dashes: "a/b" would become "a-b" and "../x" would become "x".
            if (saveId.Contains("..", StringComparison.Ordinal)
                || saveId.Contains('/')
                || saveId.Contains('\\')
                || saveId.Contains(':'))
            {
                throw new ArgumentException(
                    $"Identificador de save contém caracteres inválidos: '{saveId}'.",
                    nameof(saveId));
            }

            // The slug is the canonical id, so "Minha Carreira" and "minha-carreira" both map to
            // the same save.
            string normalized = NormalizeSlug(saveId);
            if (string.IsNullOrEmpty(normalized))
            {
                throw new ArgumentException($"Identificador de save inválido: '{saveId}'.", nameof(saveId));
            }

            return normalized;
        }

        private static string NormalizeSlug(string text)
        {
            // FormD splits accented letters into a base letter plus combining marks, and the marks
            // are dropped below, so "Ação Rápida!" becomes "acao-rapida".
            string decomposed = text.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder(decomposed.Length);
            bool lastWasSeparator = false;

            foreach (char ch in decomposed)
            {
                UnicodeCategory category = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch);
                if (category == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }

                char lower = char.ToLowerInvariant(ch);
                // Only ASCII letters and digits survive; letters that stay outside a-z after the
                // marks are removed, such as ß or ø, count as separators.
                if ((lower >= 'a' && lower <= 'z') || (lower >= '0' && lower <= '9'))
                {
                    builder.Append(lower);
                    lastWasSeparator = false;
                    continue;
                }

                // A run of other characters collapses to one dash, and no dash is added at the
                // start.
                if (lastWasSeparator || builder.Length == 0)
                {
                    continue;
                }

                builder.Append('-');
                lastWasSeparator = true;
            }

            // Removes the dash left by trailing punctuation, as in "Rápida!" ending up as
            // "rapida".
            while (builder.Length > 0 && builder[^1] == '-')
            {
                builder.Length--;
            }

            return builder.ToString();
        }

        private static string ToReasonSlug(BackupReason reason)
        {
            // These tokens must match the reason alternatives in BackupNameRegex and the mapping
            // in TryParseBackupFileName, or backups written with them would not be listed or
            // rotated.
            return reason switch
            {
                BackupReason.Manual => "manual",
                BackupReason.PreMigration => "pre-migration",
                BackupReason.PreSeasonTransition => "pre-season",
                _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "Motivo de backup inválido.")
            };
        }

        private static bool TryParseBackupFileName(
            string fileName,
            string expectedSaveId,
            out BackupReason reason,
            out DateTime createdAtUtc,
            out int counter)
        {
            // Out values are set first, so every false return leaves defined defaults.
            reason = BackupReason.Manual;
            createdAtUtc = default;
            counter = 0;

            Match match = BackupNameRegex.Match(fileName);
            if (!match.Success)
            {
                return false;
            }

            // The greedy save group must still be followed by a full timestamp and reason, and it
            // is then compared exactly, so a backup of "abc-2" is never listed for "abc".
            string saveIdFromName = match.Groups["save"].Value;
            if (!string.Equals(saveIdFromName, expectedSaveId, StringComparison.Ordinal))
            {
                return false;
            }

            string timestampToken = match.Groups["ts"].Value;
            // The timestamp is parsed as UTC, matching how CreateBackup formats createdUtc, so
            // CreatedAtUtc round-trips.
            if (!DateTime.TryParseExact(
                    timestampToken,
                    "yyyyMMdd_HHmmss_fffffff",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out createdAtUtc))
            {
                return false;
            }

            string reasonToken = match.Groups["reason"].Value;
            // Only the three known tokens are accepted; the default arm yields Manual, but the
            // check below then returns false.
            reason = reasonToken switch
            {
                "manual" => BackupReason.Manual,
                "pre-migration" => BackupReason.PreMigration,
                "pre-season" => BackupReason.PreSeasonTransition,
                _ => BackupReason.Manual
            };

            if (reasonToken is not ("manual" or "pre-migration" or "pre-season"))
            {
                return false;
            }

            // The counter is optional; without it, counter stays 0, so an unsuffixed backup sorts
            // after its __01 sibling in ListBackups.
            if (match.Groups["counter"].Success
                && !int.TryParse(match.Groups["counter"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out counter))
            {
                return false;
            }

            return true;
        }

        private static DateTime NormalizeUtc(DateTime value)
        {
            // Utc values pass through unchanged; Local and Unspecified values are converted with
            // ToUniversalTime, which treats Unspecified as local time.
            return value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
        }

        /// <summary>
        /// Used for saves, temporary copies and backups alike, and missing files are skipped.
        /// </summary>
        private static void DeleteFileAndSidecars(string dbPath)
        {
            TryDeleteFile(dbPath);
            DeleteSidecars(dbPath);
        }

        /// <summary>
        /// In WAL mode SQLite keeps -wal and -shm files beside the database, named by appending
        /// these suffixes to its path.
        /// </summary>
        private static void DeleteSidecars(string dbPath)
        {
            TryDeleteFile(dbPath + "-wal");
            TryDeleteFile(dbPath + "-shm");
        }

        private static void TryDeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Built once by the source-generated factory below and shared by all calls.
        /// </summary>
        private static readonly Regex BackupNameRegex = CreateBackupNameRegex();

        /// <summary>
        /// Matches save id, double underscore, the timestamp in CreateBackup's format, double
        /// underscore, one of the three reason tokens, an optional double underscore with a
        /// two-digit counter, and the .db extension.
        /// </summary>
        [GeneratedRegex(@"^(?<save>.+)__(?<ts>\d{8}_\d{6}_\d{7})__(?<reason>manual|pre-migration|pre-season)(?:__(?<counter>\d{2}))?\.db$", RegexOptions.CultureInvariant)]
        private static partial Regex CreateBackupNameRegex();
    }
}
