/*
 * Builds, on SQLite, the whole relational schema for a saved football management career: one
 * career row, clubs, players, competitions, seasons, and the per-season records hung off a season
 * (fixtures and their events, money movements, news, player stats, final tables, transfers,
 * trophies). Up creates tables so that each inline foreign key points at a table that already
 * exists, then adds all indexes, then adds the foreign keys that could not be declared inline
 * because their target was created later. Clubs and Players reference each other, so that cycle is
 * closed only at the end. Down reverses this: it first breaks the Players-to-Clubs links, then
 * drops tables with dependents before the tables they reference.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace FenlaNia.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class InitialCareerSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Competitions is created first and has no foreign keys of its own; Fixtures,
            // PlayerSeasonStats, SeasonStandingsArchive and Trophies reference it later. The
            // Sqlite:Autoincrement annotation emits SQLite's AUTOINCREMENT keyword, so an Id freed
            // by a delete is not handed out again to a new row. TeamsCount, PromotionSlots,
            // RelegationSlots and DivisionLevel carry no check constraint, so the schema accepts
            // any integer in them. Every column here uses plain TEXT as its type, so SQLite itself
            // does not enforce the maxLength values in this file.
            migrationBuilder.CreateTable(
                name: "Competitions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    Type = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    TeamsCount = table.Column<int>(type: "INTEGER", nullable: false),
                    PromotionSlots = table.Column<int>(type: "INTEGER", nullable: false),
                    RelegationSlots = table.Column<int>(type: "INTEGER", nullable: false),
                    DivisionLevel = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Competitions", x => x.Id);
                });

            // CareerMetadata has no Autoincrement annotation on Id because its value is pinned by
            // the check constraint below. PlayerClubId points at Clubs, which does not exist yet
            // at this step, so its foreign key is added near the end of Up instead of inline.
            // Under the SQLite provider's type mapping, bool columns are stored as INTEGER,
            // DateTime as TEXT, and long as 64-bit INTEGER. SquadMode's defaultValue only fills
            // rows whose insert leaves the column out. PendingJobOffersJson is the only nullable
            // column in this table.
            migrationBuilder.CreateTable(
                name: "CareerMetadata",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CareerName = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    ManagerName = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    PlayerClubId = table.Column<int>(type: "INTEGER", nullable: false),
                    EngineVersion = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    SchemaVersion = table.Column<int>(type: "INTEGER", nullable: false),
                    CareerSeed = table.Column<long>(type: "INTEGER", nullable: false),
                    Difficulty = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    AllowSacking = table.Column<bool>(type: "INTEGER", nullable: false),
                    SquadMode = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false, defaultValue: "Real"),
                    CurrentSeasonNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    CurrentRound = table.Column<int>(type: "INTEGER", nullable: false),
                    Phase = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    BoardObjectiveType = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    BoardTargetMaxPosition = table.Column<int>(type: "INTEGER", nullable: false),
                    BoardConfidence = table.Column<int>(type: "INTEGER", nullable: false),
                    IsSacked = table.Column<bool>(type: "INTEGER", nullable: false),
                    PendingJobOffersJson = table.Column<string>(type: "TEXT", maxLength: 8000, nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastSavedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CareerMetadata", x => x.Id);
                    // Together with the primary key, this check limits the table to a single row
                    // whose Id is 1. For example, inserting a row with Id 2 fails the check, and
                    // inserting a second row with Id 1 fails the primary key. Code that saves the
                    // career therefore has to update that one row rather than insert a new one.
                    table.CheckConstraint("CK_CareerMetadata_Singleton", "\"Id\" = 1");
                });

            // ClubRivalries has no surrogate Id; its two club ids form the key. It is created
            // before Clubs, so both of its foreign keys to Clubs are added at the end of Up.
            migrationBuilder.CreateTable(
                name: "ClubRivalries",
                columns: table => new
                {
                    ClubAId = table.Column<int>(type: "INTEGER", nullable: false),
                    ClubBId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClubRivalries", x => new { x.ClubAId, x.ClubBId });
                    // With the ordered-pair check, each unordered rivalry is stored exactly once.
                    // A rivalry between clubs 9 and 4 must be written as (4, 9). The row (9, 4) is
                    // rejected because 9 < 4 is false, and (4, 4) is rejected because 4 < 4 is
                    // false, so a club cannot be its own rival. Any insert or lookup must put the
                    // smaller id in ClubAId first.
                    table.CheckConstraint("CK_ClubRivalries_OrderedPair", "\"ClubAId\" < \"ClubBId\"");
                });

            // Clubs holds three nullable player references: PenaltyTakerId, FreeKickTakerId and
            // CornerTakerId. Players is created after Clubs, so these columns get their foreign
            // keys only at the end of Up. Balance, MonthlySponsorAmount and MonthlyTvRightsAmount
            // are long columns with no check, so the schema also allows negative values. CrestFile
            // is nullable; every other text column here is required.
            migrationBuilder.CreateTable(
                name: "Clubs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    ShortName = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Abbreviation = table.Column<string>(type: "TEXT", maxLength: 8, nullable: false),
                    State = table.Column<string>(type: "TEXT", maxLength: 8, nullable: false),
                    PrimaryColor = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    SecondaryColor = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    CrestFile = table.Column<string>(type: "TEXT", maxLength: 260, nullable: true),
                    StadiumName = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    StadiumCapacity = table.Column<int>(type: "INTEGER", nullable: false),
                    Reputation = table.Column<int>(type: "INTEGER", nullable: false),
                    Balance = table.Column<long>(type: "INTEGER", nullable: false),
                    TargetSquadLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    PreviousSeasonPosition = table.Column<int>(type: "INTEGER", nullable: false),
                    MonthlySponsorAmount = table.Column<long>(type: "INTEGER", nullable: false),
                    MonthlyTvRightsAmount = table.Column<long>(type: "INTEGER", nullable: false),
                    DivisionLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    IsPlayerControlled = table.Column<bool>(type: "INTEGER", nullable: false),
                    Formation = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Style = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Posture = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Intensity = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    TrainingFocus = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    PenaltyTakerId = table.Column<int>(type: "INTEGER", nullable: true),
                    FreeKickTakerId = table.Column<int>(type: "INTEGER", nullable: true),
                    CornerTakerId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Clubs", x => x.Id);
                });

            // Players is created after Clubs, so its two club references can be declared inline.
            // ClubId is nullable, so a player can exist with no club. FullName and PreferredFoot
            // have defaultValue entries that apply only when an insert omits those columns. Energy
            // and Morale are REAL (double). The attribute columns, Overall and Potential are plain
            // integers that carry no range check in this schema.
            migrationBuilder.CreateTable(
                name: "Players",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    FullName = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false, defaultValue: ""),
                    Age = table.Column<int>(type: "INTEGER", nullable: false),
                    HeightCm = table.Column<int>(type: "INTEGER", nullable: false),
                    PreferredFoot = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false, defaultValue: "Destro"),
                    PrimaryPosition = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    SecondaryPositions = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Velocity = table.Column<int>(type: "INTEGER", nullable: false),
                    Finishing = table.Column<int>(type: "INTEGER", nullable: false),
                    Passing = table.Column<int>(type: "INTEGER", nullable: false),
                    Technique = table.Column<int>(type: "INTEGER", nullable: false),
                    Defense = table.Column<int>(type: "INTEGER", nullable: false),
                    Strength = table.Column<int>(type: "INTEGER", nullable: false),
                    Stamina = table.Column<int>(type: "INTEGER", nullable: false),
                    Goalkeeping = table.Column<int>(type: "INTEGER", nullable: false),
                    Energy = table.Column<double>(type: "REAL", nullable: false),
                    Morale = table.Column<double>(type: "REAL", nullable: false),
                    Overall = table.Column<int>(type: "INTEGER", nullable: false),
                    Potential = table.Column<int>(type: "INTEGER", nullable: false),
                    InjuryRounds = table.Column<int>(type: "INTEGER", nullable: false),
                    YellowCardsAccumulated = table.Column<int>(type: "INTEGER", nullable: false),
                    SuspendedRounds = table.Column<int>(type: "INTEGER", nullable: false),
                    IsRetired = table.Column<bool>(type: "INTEGER", nullable: false),
                    ClubId = table.Column<int>(type: "INTEGER", nullable: true),
                    LineupSlot = table.Column<int>(type: "INTEGER", nullable: true),
                    LoanOriginClubId = table.Column<int>(type: "INTEGER", nullable: true),
                    LoanEndSeason = table.Column<int>(type: "INTEGER", nullable: true),
                    LoanWageSharePercent = table.Column<int>(type: "INTEGER", nullable: false),
                    MonthlySalary = table.Column<long>(type: "INTEGER", nullable: false),
                    ContractEndSeason = table.Column<int>(type: "INTEGER", nullable: false),
                    MarketValue = table.Column<long>(type: "INTEGER", nullable: false),
                    IsListedForSale = table.Column<bool>(type: "INTEGER", nullable: false),
                    TrainingPoints = table.Column<int>(type: "INTEGER", nullable: false),
                    TrainingCyclesCompleted = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Players", x => x.Id);
                    // LineupSlot may be NULL or any whole number from 1 to 18 inclusive. For
                    // example, 1 and 18 pass, while 0 and 19 are rejected. The check limits only
                    // the range; nothing here makes a slot unique within a club.
                    table.CheckConstraint("CK_Players_LineupSlotRange", "\"LineupSlot\" IS NULL OR (\"LineupSlot\" >= 1 AND \"LineupSlot\" <= 18)");
                    // SetNull means that deleting a club keeps its players and sets their ClubId
                    // to NULL, instead of deleting them or blocking the delete.
                    table.ForeignKey(
                        name: "FK_Players_Clubs_ClubId",
                        column: x => x.ClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // This link is independent of ClubId. For a player at club 8 on loan from club
                    // 5, deleting club 5 sets LoanOriginClubId to NULL while ClubId stays 8.
                    // LoanEndSeason is not touched by either foreign key.
                    table.ForeignKey(
                        name: "FK_Players_Clubs_LoanOriginClubId",
                        column: x => x.LoanOriginClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Seasons is the parent of the season-scoped tables created below. Most of those
            // cascade from it, so deleting a season row also removes its fixtures, events,
            // transactions, news, stats, archived standings, transfers and trophies. SeasonNumber
            // gets a unique index further down.
            migrationBuilder.CreateTable(
                name: "Seasons",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    YearLabel = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    ChampionClubId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Seasons", x => x.Id);
                    // Restrict means a club recorded as champion of any season cannot be deleted
                    // while that season row exists. ChampionClubId is nullable, so a season
                    // without a champion blocks nothing.
                    table.ForeignKey(
                        name: "FK_Seasons_Clubs_ChampionClubId",
                        column: x => x.ChampionClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // FinancialTransactions rows always name both a season and a club. Amount is a long
            // with no sign check, so entries with either sign are accepted.
            migrationBuilder.CreateTable(
                name: "FinancialTransactions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    ClubId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 240, nullable: false),
                    Category = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Amount = table.Column<long>(type: "INTEGER", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FinancialTransactions", x => x.Id);
                    // A club with any transaction rows cannot be deleted; Restrict rejects the
                    // delete.
                    table.ForeignKey(
                        name: "FK_FinancialTransactions_Clubs_ClubId",
                        column: x => x.ClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a season removes its transactions along with it, even though the
                    // Restrict link to Clubs would block deleting the club itself.
                    table.ForeignKey(
                        name: "FK_FinancialTransactions_Seasons_SeasonId",
                        column: x => x.SeasonId,
                        principalTable: "Seasons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Fixtures stores one match. The goal columns, penalty goal columns, Attendance,
            // ManOfTheMatchPlayerId, StageLabel and the two JSON columns are all nullable, so a
            // row can exist before any result is written. StatsJson and ReplayCommandsJson have no
            // maxLength.
            migrationBuilder.CreateTable(
                name: "Fixtures",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonId = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    HomeClubId = table.Column<int>(type: "INTEGER", nullable: false),
                    AwayClubId = table.Column<int>(type: "INTEGER", nullable: false),
                    MatchSeed = table.Column<long>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    EngineVersion = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    HomeGoals = table.Column<int>(type: "INTEGER", nullable: true),
                    AwayGoals = table.Column<int>(type: "INTEGER", nullable: true),
                    HomePenaltyGoals = table.Column<int>(type: "INTEGER", nullable: true),
                    AwayPenaltyGoals = table.Column<int>(type: "INTEGER", nullable: true),
                    StageLabel = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    Attendance = table.Column<int>(type: "INTEGER", nullable: true),
                    ManOfTheMatchPlayerId = table.Column<int>(type: "INTEGER", nullable: true),
                    StatsJson = table.Column<string>(type: "TEXT", nullable: true),
                    ReplayCommandsJson = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Fixtures", x => x.Id);
                    // This check rejects a fixture whose home and away club are the same. For
                    // example, HomeClubId 3 with AwayClubId 3 fails, while 3 against 7 passes.
                    table.CheckConstraint("CK_Fixtures_DifferentClubs", "\"HomeClubId\" <> \"AwayClubId\"");
                    // Both club links on Fixtures are Restrict, so a club that appears in any
                    // fixture, home or away, cannot be deleted while that fixture exists.
                    table.ForeignKey(
                        name: "FK_Fixtures_Clubs_AwayClubId",
                        column: x => x.AwayClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Fixtures_Clubs_HomeClubId",
                        column: x => x.HomeClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A competition that has fixtures cannot be deleted until those fixtures are
                    // gone.
                    table.ForeignKey(
                        name: "FK_Fixtures_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a player keeps the fixture and only clears its
                    // ManOfTheMatchPlayerId.
                    table.ForeignKey(
                        name: "FK_Fixtures_Players_ManOfTheMatchPlayerId",
                        column: x => x.ManOfTheMatchPlayerId,
                        principalTable: "Players",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a season cascades to its fixtures, and through the FixtureEvents
                    // cascade further down it also removes every event of those fixtures.
                    table.ForeignKey(
                        name: "FK_Fixtures_Seasons_SeasonId",
                        column: x => x.SeasonId,
                        principalTable: "Seasons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // NewsItems links to a season, and optionally to a club and a player. Body has the
            // largest maxLength of any required text column in this schema.
            migrationBuilder.CreateTable(
                name: "NewsItems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Headline = table.Column<string>(type: "TEXT", maxLength: 160, nullable: false),
                    Body = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: false),
                    Category = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    RelatedClubId = table.Column<int>(type: "INTEGER", nullable: true),
                    RelatedPlayerId = table.Column<int>(type: "INTEGER", nullable: true),
                    IsRead = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NewsItems", x => x.Id);
                    // Both optional subject links use SetNull, so a news item outlives the club or
                    // player it mentions, with the reference cleared.
                    table.ForeignKey(
                        name: "FK_NewsItems_Clubs_RelatedClubId",
                        column: x => x.RelatedClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_NewsItems_Players_RelatedPlayerId",
                        column: x => x.RelatedPlayerId,
                        principalTable: "Players",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // News is removed together with its season.
                    table.ForeignKey(
                        name: "FK_NewsItems_Seasons_SeasonId",
                        column: x => x.SeasonId,
                        principalTable: "Seasons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PlayerSeasonStats keeps running totals per player, competition and season.
            // RatingSum, RatedMatchesCount and AverageRating are three separate stored columns,
            // and nothing in the schema ties their values to one another.
            migrationBuilder.CreateTable(
                name: "PlayerSeasonStats",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonId = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    PlayerId = table.Column<int>(type: "INTEGER", nullable: false),
                    ClubId = table.Column<int>(type: "INTEGER", nullable: false),
                    MatchesPlayed = table.Column<int>(type: "INTEGER", nullable: false),
                    MinutesPlayed = table.Column<int>(type: "INTEGER", nullable: false),
                    Goals = table.Column<int>(type: "INTEGER", nullable: false),
                    HeaderGoals = table.Column<int>(type: "INTEGER", nullable: false),
                    FreeKickGoals = table.Column<int>(type: "INTEGER", nullable: false),
                    PenaltyGoals = table.Column<int>(type: "INTEGER", nullable: false),
                    Assists = table.Column<int>(type: "INTEGER", nullable: false),
                    ShotsOnTarget = table.Column<int>(type: "INTEGER", nullable: false),
                    Saves = table.Column<int>(type: "INTEGER", nullable: false),
                    YellowCards = table.Column<int>(type: "INTEGER", nullable: false),
                    RedCards = table.Column<int>(type: "INTEGER", nullable: false),
                    RatingSum = table.Column<double>(type: "REAL", nullable: false),
                    RatedMatchesCount = table.Column<int>(type: "INTEGER", nullable: false),
                    AverageRating = table.Column<double>(type: "REAL", nullable: false),
                    ManOfTheMatchAwards = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PlayerSeasonStats", x => x.Id);
                    // A club referenced by any stats row cannot be deleted.
                    table.ForeignKey(
                        name: "FK_PlayerSeasonStats_Clubs_ClubId",
                        column: x => x.ClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PlayerSeasonStats_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade here means deleting a player silently removes that player's stats
                    // rows. This differs from TransferRecords, whose Restrict link blocks the
                    // player delete instead.
                    table.ForeignKey(
                        name: "FK_PlayerSeasonStats_Players_PlayerId",
                        column: x => x.PlayerId,
                        principalTable: "Players",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Stats rows are removed together with their season.
                    table.ForeignKey(
                        name: "FK_PlayerSeasonStats_Seasons_SeasonId",
                        column: x => x.SeasonId,
                        principalTable: "Seasons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SeasonStandingsArchive stores one final table row per club, competition and season.
            // GoalDifference and Points are stored columns, not computed by the database.
            migrationBuilder.CreateTable(
                name: "SeasonStandingsArchive",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonId = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    ClubId = table.Column<int>(type: "INTEGER", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    Played = table.Column<int>(type: "INTEGER", nullable: false),
                    Wins = table.Column<int>(type: "INTEGER", nullable: false),
                    Draws = table.Column<int>(type: "INTEGER", nullable: false),
                    Losses = table.Column<int>(type: "INTEGER", nullable: false),
                    GoalsFor = table.Column<int>(type: "INTEGER", nullable: false),
                    GoalsAgainst = table.Column<int>(type: "INTEGER", nullable: false),
                    GoalDifference = table.Column<int>(type: "INTEGER", nullable: false),
                    Points = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SeasonStandingsArchive", x => x.Id);
                    // Archived clubs and competitions are protected by Restrict, while the season
                    // link below cascades.
                    table.ForeignKey(
                        name: "FK_SeasonStandingsArchive_Clubs_ClubId",
                        column: x => x.ClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SeasonStandingsArchive_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a season clears its archived tables.
                    table.ForeignKey(
                        name: "FK_SeasonStandingsArchive_Seasons_SeasonId",
                        column: x => x.SeasonId,
                        principalTable: "Seasons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TransferRecords has nullable FromClubId and ToClubId, so a record may have no club
            // on either side. Kind falls back to its defaultValue when an insert omits it. Fee and
            // MonthlySalary are long columns.
            migrationBuilder.CreateTable(
                name: "TransferRecords",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    PlayerId = table.Column<int>(type: "INTEGER", nullable: false),
                    FromClubId = table.Column<int>(type: "INTEGER", nullable: true),
                    ToClubId = table.Column<int>(type: "INTEGER", nullable: true),
                    Fee = table.Column<long>(type: "INTEGER", nullable: false),
                    MonthlySalary = table.Column<long>(type: "INTEGER", nullable: false),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 24, nullable: false, defaultValue: "Permanent")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TransferRecords", x => x.Id);
                    // Neither club side of a transfer can be deleted while a record points at it.
                    // A NULL side blocks nothing.
                    table.ForeignKey(
                        name: "FK_TransferRecords_Clubs_FromClubId",
                        column: x => x.FromClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_TransferRecords_Clubs_ToClubId",
                        column: x => x.ToClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict on PlayerId means a player with any transfer record cannot be
                    // deleted at all. In that case the whole delete is refused, including the
                    // SetNull and Cascade effects it would otherwise have on other tables.
                    table.ForeignKey(
                        name: "FK_TransferRecords_Players_PlayerId",
                        column: x => x.PlayerId,
                        principalTable: "Players",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Transfer history is removed together with its season.
                    table.ForeignKey(
                        name: "FK_TransferRecords_Seasons_SeasonId",
                        column: x => x.SeasonId,
                        principalTable: "Seasons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Trophies stores one awarded title. TitleName and SeasonYearLabel are stored as text
            // on the row itself, next to the SeasonId link.
            migrationBuilder.CreateTable(
                name: "Trophies",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SeasonId = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    ClubId = table.Column<int>(type: "INTEGER", nullable: false),
                    TitleName = table.Column<string>(type: "TEXT", maxLength: 160, nullable: false),
                    SeasonYearLabel = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    AwardedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Trophies", x => x.Id);
                    // Clubs and competitions that hold trophies cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Trophies_Clubs_ClubId",
                        column: x => x.ClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Trophies_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Trophies are removed together with their season.
                    table.ForeignKey(
                        name: "FK_Trophies_Seasons_SeasonId",
                        column: x => x.SeasonId,
                        principalTable: "Seasons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FixtureEvents is created last because it references Fixtures. Minute and
            // StoppageMinute are both required integers. ClubId and both player ids are nullable,
            // so an event may name no club and no player.
            migrationBuilder.CreateTable(
                name: "FixtureEvents",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FixtureId = table.Column<int>(type: "INTEGER", nullable: false),
                    Minute = table.Column<int>(type: "INTEGER", nullable: false),
                    StoppageMinute = table.Column<int>(type: "INTEGER", nullable: false),
                    EventType = table.Column<string>(type: "TEXT", maxLength: 48, nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 400, nullable: false),
                    ClubId = table.Column<int>(type: "INTEGER", nullable: true),
                    PrimaryPlayerId = table.Column<int>(type: "INTEGER", nullable: true),
                    SecondaryPlayerId = table.Column<int>(type: "INTEGER", nullable: true),
                    GoalOrigin = table.Column<string>(type: "TEXT", maxLength: 48, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FixtureEvents", x => x.Id);
                    // A club referenced by an event cannot be deleted. Events whose ClubId is NULL
                    // block nothing.
                    table.ForeignKey(
                        name: "FK_FixtureEvents_Clubs_ClubId",
                        column: x => x.ClubId,
                        principalTable: "Clubs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a fixture removes its events. A season delete reaches here in two
                    // steps: the season cascades to its fixtures, and the fixtures cascade to
                    // their events.
                    table.ForeignKey(
                        name: "FK_FixtureEvents_Fixtures_FixtureId",
                        column: x => x.FixtureId,
                        principalTable: "Fixtures",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Both player references on an event use SetNull, so the event row stays when
                    // a player is deleted, with that id cleared.
                    table.ForeignKey(
                        name: "FK_FixtureEvents_Players_PrimaryPlayerId",
                        column: x => x.PrimaryPlayerId,
                        principalTable: "Players",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_FixtureEvents_Players_SecondaryPlayerId",
                        column: x => x.SecondaryPlayerId,
                        principalTable: "Players",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Index for PlayerClubId, whose foreign key is added after all tables exist.
            migrationBuilder.CreateIndex(
                name: "IX_CareerMetadata_PlayerClubId",
                table: "CareerMetadata",
                column: "PlayerClubId");

            // The composite primary key already serves lookups by ClubAId because ClubAId is its
            // leading column. ClubBId is not leading, so it gets its own index for finding
            // rivalries from that side.
            migrationBuilder.CreateIndex(
                name: "IX_ClubRivalries_ClubBId",
                table: "ClubRivalries",
                column: "ClubBId");

            // One index per set-piece taker column, matching the three foreign keys to Players
            // added at the end of Up.
            migrationBuilder.CreateIndex(
                name: "IX_Clubs_CornerTakerId",
                table: "Clubs",
                column: "CornerTakerId");

            migrationBuilder.CreateIndex(
                name: "IX_Clubs_FreeKickTakerId",
                table: "Clubs",
                column: "FreeKickTakerId");

            migrationBuilder.CreateIndex(
                name: "IX_Clubs_PenaltyTakerId",
                table: "Clubs",
                column: "PenaltyTakerId");

            // This index also serves lookups by ClubId alone because ClubId is its leading column.
            // SeasonId is not leading here, so it gets the separate index below.
            migrationBuilder.CreateIndex(
                name: "IX_FinancialTransactions_ClubId_SeasonId_RoundNumber",
                table: "FinancialTransactions",
                columns: new[] { "ClubId", "SeasonId", "RoundNumber" });

            migrationBuilder.CreateIndex(
                name: "IX_FinancialTransactions_SeasonId",
                table: "FinancialTransactions",
                column: "SeasonId");

            migrationBuilder.CreateIndex(
                name: "IX_FixtureEvents_ClubId",
                table: "FixtureEvents",
                column: "ClubId");

            // Events of one fixture can be read in match order from this index: by Minute, then by
            // StoppageMinute within the same minute.
            migrationBuilder.CreateIndex(
                name: "IX_FixtureEvents_FixtureId_Minute_StoppageMinute",
                table: "FixtureEvents",
                columns: new[] { "FixtureId", "Minute", "StoppageMinute" });

            migrationBuilder.CreateIndex(
                name: "IX_FixtureEvents_PrimaryPlayerId",
                table: "FixtureEvents",
                column: "PrimaryPlayerId");

            migrationBuilder.CreateIndex(
                name: "IX_FixtureEvents_SecondaryPlayerId",
                table: "FixtureEvents",
                column: "SecondaryPlayerId");

            migrationBuilder.CreateIndex(
                name: "IX_Fixtures_AwayClubId",
                table: "Fixtures",
                column: "AwayClubId");

            migrationBuilder.CreateIndex(
                name: "IX_Fixtures_CompetitionId",
                table: "Fixtures",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Fixtures_HomeClubId",
                table: "Fixtures",
                column: "HomeClubId");

            migrationBuilder.CreateIndex(
                name: "IX_Fixtures_ManOfTheMatchPlayerId",
                table: "Fixtures",
                column: "ManOfTheMatchPlayerId");

            // This non-unique index serves reading one round of one competition in a season, and
            // its leading SeasonId also covers season-only lookups.
            migrationBuilder.CreateIndex(
                name: "IX_Fixtures_SeasonId_CompetitionId_RoundNumber",
                table: "Fixtures",
                columns: new[] { "SeasonId", "CompetitionId", "RoundNumber" });

            // This unique index stops the same home-away pairing from being scheduled twice in one
            // round of one competition and season. For example, (season 1, competition 2, round 5,
            // home 3, away 7) can exist only once, while the reversed pairing with home 7 and away
            // 3 is still allowed in that round.
            migrationBuilder.CreateIndex(
                name: "IX_Fixtures_SeasonId_CompetitionId_RoundNumber_HomeClubId_AwayClubId",
                table: "Fixtures",
                columns: new[] { "SeasonId", "CompetitionId", "RoundNumber", "HomeClubId", "AwayClubId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_NewsItems_RelatedClubId",
                table: "NewsItems",
                column: "RelatedClubId");

            migrationBuilder.CreateIndex(
                name: "IX_NewsItems_RelatedPlayerId",
                table: "NewsItems",
                column: "RelatedPlayerId");

            // Serves listing a season's news round by round. SeasonId leads, so no separate
            // SeasonId index is needed.
            migrationBuilder.CreateIndex(
                name: "IX_NewsItems_SeasonId_RoundNumber",
                table: "NewsItems",
                columns: new[] { "SeasonId", "RoundNumber" });

            migrationBuilder.CreateIndex(
                name: "IX_Players_ClubId",
                table: "Players",
                column: "ClubId");

            // Non-unique index on club and lineup slot. Combined with the range check, a club's
            // lineup slots are still not unique at the database level.
            migrationBuilder.CreateIndex(
                name: "IX_Players_ClubId_LineupSlot",
                table: "Players",
                columns: new[] { "ClubId", "LineupSlot" });

            migrationBuilder.CreateIndex(
                name: "IX_Players_LoanOriginClubId",
                table: "Players",
                column: "LoanOriginClubId");

            migrationBuilder.CreateIndex(
                name: "IX_PlayerSeasonStats_ClubId",
                table: "PlayerSeasonStats",
                column: "ClubId");

            migrationBuilder.CreateIndex(
                name: "IX_PlayerSeasonStats_CompetitionId",
                table: "PlayerSeasonStats",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_PlayerSeasonStats_PlayerId",
                table: "PlayerSeasonStats",
                column: "PlayerId");

            // Allows one stats row per player per competition per season. ClubId is not part of
            // the key, so a player who changes club within a season still has only one row for
            // that competition, with a single ClubId.
            migrationBuilder.CreateIndex(
                name: "IX_PlayerSeasonStats_SeasonId_CompetitionId_PlayerId",
                table: "PlayerSeasonStats",
                columns: new[] { "SeasonId", "CompetitionId", "PlayerId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Seasons_ChampionClubId",
                table: "Seasons",
                column: "ChampionClubId");

            // SeasonNumber is unique, so two seasons can never share a number.
            migrationBuilder.CreateIndex(
                name: "IX_Seasons_SeasonNumber",
                table: "Seasons",
                column: "SeasonNumber",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SeasonStandingsArchive_ClubId",
                table: "SeasonStandingsArchive",
                column: "ClubId");

            migrationBuilder.CreateIndex(
                name: "IX_SeasonStandingsArchive_CompetitionId",
                table: "SeasonStandingsArchive",
                column: "CompetitionId");

            // Each club appears at most once in one archived table for a given season and
            // competition.
            migrationBuilder.CreateIndex(
                name: "IX_SeasonStandingsArchive_SeasonId_CompetitionId_ClubId",
                table: "SeasonStandingsArchive",
                columns: new[] { "SeasonId", "CompetitionId", "ClubId" },
                unique: true);

            // Each position is also taken by at most one club. For example, two clubs both stored
            // at Position 1 for the same season and competition would fail this index.
            migrationBuilder.CreateIndex(
                name: "IX_SeasonStandingsArchive_SeasonId_CompetitionId_Position",
                table: "SeasonStandingsArchive",
                columns: new[] { "SeasonId", "CompetitionId", "Position" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TransferRecords_FromClubId",
                table: "TransferRecords",
                column: "FromClubId");

            migrationBuilder.CreateIndex(
                name: "IX_TransferRecords_PlayerId",
                table: "TransferRecords",
                column: "PlayerId");

            // Serves listing transfers by season and round; SeasonId leads this index.
            migrationBuilder.CreateIndex(
                name: "IX_TransferRecords_SeasonId_RoundNumber",
                table: "TransferRecords",
                columns: new[] { "SeasonId", "RoundNumber" });

            migrationBuilder.CreateIndex(
                name: "IX_TransferRecords_ToClubId",
                table: "TransferRecords",
                column: "ToClubId");

            migrationBuilder.CreateIndex(
                name: "IX_Trophies_ClubId",
                table: "Trophies",
                column: "ClubId");

            migrationBuilder.CreateIndex(
                name: "IX_Trophies_CompetitionId",
                table: "Trophies",
                column: "CompetitionId");

            // Allows at most one trophy per competition per season. A second trophy row for the
            // same pair is rejected no matter which club it names.
            migrationBuilder.CreateIndex(
                name: "IX_Trophies_SeasonId_CompetitionId",
                table: "Trophies",
                columns: new[] { "SeasonId", "CompetitionId" },
                unique: true);

            // Added here because Clubs was created after CareerMetadata. Restrict means the club
            // named as PlayerClubId cannot be deleted while the career row exists.
            migrationBuilder.AddForeignKey(
                name: "FK_CareerMetadata_Clubs_PlayerClubId",
                table: "CareerMetadata",
                column: "PlayerClubId",
                principalTable: "Clubs",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // No onDelete is given for either rivalry link, so the builder's default action
            // applies. Deleting a club neither clears nor cascades its rivalry rows.
            migrationBuilder.AddForeignKey(
                name: "FK_ClubRivalries_Clubs_ClubAId",
                table: "ClubRivalries",
                column: "ClubAId",
                principalTable: "Clubs",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_ClubRivalries_Clubs_ClubBId",
                table: "ClubRivalries",
                column: "ClubBId",
                principalTable: "Clubs",
                principalColumn: "Id");

            // The three taker links are added last because Players did not exist when Clubs was
            // created. SetNull means deleting a player clears any taker column on a club that
            // points at that player.
            migrationBuilder.AddForeignKey(
                name: "FK_Clubs_Players_CornerTakerId",
                table: "Clubs",
                column: "CornerTakerId",
                principalTable: "Players",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            migrationBuilder.AddForeignKey(
                name: "FK_Clubs_Players_FreeKickTakerId",
                table: "Clubs",
                column: "FreeKickTakerId",
                principalTable: "Players",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            migrationBuilder.AddForeignKey(
                name: "FK_Clubs_Players_PenaltyTakerId",
                table: "Clubs",
                column: "PenaltyTakerId",
                principalTable: "Players",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The Players-to-Clubs links are dropped first. Clubs is dropped before Players below,
            // and by that point Players must no longer reference it. Clubs' own links to Players
            // disappear with the Clubs table itself.
            migrationBuilder.DropForeignKey(
                name: "FK_Players_Clubs_ClubId",
                table: "Players");

            // The loan-origin link is removed for the same reason as ClubId: both point from
            // Players to Clubs.
            migrationBuilder.DropForeignKey(
                name: "FK_Players_Clubs_LoanOriginClubId",
                table: "Players");

            // CareerMetadata and ClubRivalries reference Clubs, so they are dropped before Clubs.
            migrationBuilder.DropTable(
                name: "CareerMetadata");

            migrationBuilder.DropTable(
                name: "ClubRivalries");

            // Season-scoped tables go before Seasons. FixtureEvents in particular must go before
            // Fixtures, which it references.
            migrationBuilder.DropTable(
                name: "FinancialTransactions");

            migrationBuilder.DropTable(
                name: "FixtureEvents");

            migrationBuilder.DropTable(
                name: "NewsItems");

            migrationBuilder.DropTable(
                name: "PlayerSeasonStats");

            migrationBuilder.DropTable(
                name: "SeasonStandingsArchive");

            migrationBuilder.DropTable(
                name: "TransferRecords");

            migrationBuilder.DropTable(
                name: "Trophies");

            // Fixtures is dropped only after FixtureEvents. It still references Competitions,
            // Seasons, Clubs and Players, so it has to go before all four of them.
            migrationBuilder.DropTable(
                name: "Fixtures");

            // Competitions is dropped once Fixtures, PlayerSeasonStats, SeasonStandingsArchive and
            // Trophies, which all reference it, are gone.
            migrationBuilder.DropTable(
                name: "Competitions");

            migrationBuilder.DropTable(
                name: "Seasons");

            // Clubs can be dropped ahead of Players only because the two Players foreign keys to
            // Clubs were dropped at the start of Down.
            migrationBuilder.DropTable(
                name: "Clubs");

            // Players is dropped last, after every table that referenced it is already gone.
            migrationBuilder.DropTable(
                name: "Players");
        }
    }
}
