/*
 * Maps a career save's entities to relational tables through Entity Framework Core, with each
 * DbSet exposing one table. The model is built in two stages. ConfigureConventions first attaches
 * a UTC converter to DateTime properties. OnModelCreating then hands the ModelBuilder to one
 * static Configure method per entity, which sets keys, column limits, enum-to-string storage,
 * check constraints, indexes and delete behaviour. Most dependent tables cascade from Seasons but
 * are restricted against Clubs and Competitions, so deleting a season clears its records while a
 * club or competition cannot be deleted as long as records still point at it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using FenlaNia.Core;
using FenlaNia.Core.Market;
using FenlaNia.Core.Squads;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Persistence;

/// <summary>
/// One career save per file. Gameplay rules (squad size, quotas, eligibility windows) are NOT
/// enforced here.
/// </summary>
public sealed class CareerDbContext : DbContext
{
    public const int CurrentSchemaVersion = 7;

    /// <summary>
    /// Options, including the provider and connection, come from the caller; this constructor only
    /// passes them on to DbContext.
    /// </summary>
    public CareerDbContext(DbContextOptions<CareerDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Each property forwards to Set&lt;T&gt;() and holds no field of its own; the fourteen entity
    /// types listed here are the same ones OnModelCreating configures, one method each.
    /// </summary>
    public DbSet<CareerMetadataEntity> CareerMetadata => Set<CareerMetadataEntity>();
    public DbSet<ClubEntity> Clubs => Set<ClubEntity>();
    public DbSet<ClubRivalryEntity> ClubRivalries => Set<ClubRivalryEntity>();
    public DbSet<PlayerEntity> Players => Set<PlayerEntity>();
    public DbSet<CompetitionEntity> Competitions => Set<CompetitionEntity>();
    public DbSet<SeasonEntity> Seasons => Set<SeasonEntity>();
    public DbSet<FixtureEntity> Fixtures => Set<FixtureEntity>();
    public DbSet<FixtureEventEntity> FixtureEvents => Set<FixtureEventEntity>();
    public DbSet<PlayerSeasonStatEntity> PlayerSeasonStats => Set<PlayerSeasonStatEntity>();
    public DbSet<FinancialTransactionEntity> FinancialTransactions => Set<FinancialTransactionEntity>();
    public DbSet<TransferRecordEntity> TransferRecords => Set<TransferRecordEntity>();
    public DbSet<NewsItemEntity> NewsItems => Set<NewsItemEntity>();
    public DbSet<SeasonStandingsArchiveEntity> SeasonStandingsArchive => Set<SeasonStandingsArchiveEntity>();
    public DbSet<TrophyEntity> Trophies => Set<TrophyEntity>();

    // Provider-native value conversions, configured once for every save file.
    //
    // • ulong -> long: SQLite stores signed 64-bit integers. A career seed or a fixture match seed can
    //   use the full ulong range, so it is reinterpreted (unchecked) as a long on write and back on read.
    //
    // • DateTime: UtcDateTimeValueConverter pins every DateTime to Kind=Utc on both write and read.
    static readonly ValueConverter<ulong, long> UlongToLongConverter = new(
        v => unchecked((long)v),
        v => unchecked((ulong)v));

    /// <summary>
    /// On write, a value already marked Utc passes through unchanged, and any other Kind goes
    /// through ToUniversalTime, which treats Local and Unspecified values as local time and shifts
    /// them.
    /// </summary>
    sealed class UtcDateTimeValueConverter : ValueConverter<DateTime, DateTime>
    {
        /// <summary>
        /// On read, SpecifyKind only relabels the stored ticks as Utc without shifting them, so a
        /// value written as 14:00 Local at UTC+2 is stored as 12:00 and reads back as 12:00 Utc.
        /// </summary>
        public UtcDateTimeValueConverter()
            : base(
                v => v.Kind == DateTimeKind.Utc ? v : v.ToUniversalTime(),
                v => DateTime.SpecifyKind(v, DateTimeKind.Utc))
        {
        }
    }

    /// <summary>
    /// Pins every DateTime column to UTC. Applied as a convention, so any column configured later
    /// inherits it unless an explicit <c>HasConversion</c> overrides it.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        ArgumentNullException.ThrowIfNull(configurationBuilder);
        // HaveConversion with a type argument lets EF Core construct the converter itself, which
        // is why the nested class keeps a public parameterless constructor.
        configurationBuilder.Properties<DateTime>()
            .HaveConversion<UtcDateTimeValueConverter>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);

        // None of these calls reads what another one set up; a new table follows the same pattern
        // of a DbSet property above plus one Configure method called here.
        ConfigureCareerMetadata(modelBuilder);
        ConfigureClubs(modelBuilder);
        ConfigureClubRivalries(modelBuilder);
        ConfigurePlayers(modelBuilder);
        ConfigureCompetitions(modelBuilder);
        ConfigureSeasons(modelBuilder);
        ConfigureFixtures(modelBuilder);
        ConfigureFixtureEvents(modelBuilder);
        ConfigurePlayerSeasonStats(modelBuilder);
        ConfigureFinancialTransactions(modelBuilder);
        ConfigureTransferRecords(modelBuilder);
        ConfigureNewsItems(modelBuilder);
        ConfigureSeasonStandingsArchive(modelBuilder);
        ConfigureTrophies(modelBuilder);
    }

    static void ConfigureCareerMetadata(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<CareerMetadataEntity>();
        // The check only admits Id 1, so the table holds at most one row; because the key is never
        // generated, the caller must set Id to 1 before inserting, and a second insert fails on
        // the key.
        entity.ToTable("CareerMetadata", t => t.HasCheckConstraint(
            "CK_CareerMetadata_Singleton", $"\"{nameof(CareerMetadataEntity.Id)}\" = 1"));
        entity.HasKey(e => e.Id);
        entity.Property(e => e.Id).ValueGeneratedNever();

        entity.Property(e => e.CareerName).IsRequired().HasMaxLength(120);
        entity.Property(e => e.ManagerName).IsRequired().HasMaxLength(120);
        // Example: a seed of ulong.MaxValue is stored as -1 and reads back as ulong.MaxValue, so
        // SQL comparisons on this column follow signed order, not unsigned order.
        entity.Property(e => e.CareerSeed).HasConversion(UlongToLongConverter);
        entity.Property(e => e.EngineVersion).IsRequired().HasMaxLength(32);
        // Enum columns store the member name, so renaming an enum member no longer matches rows
        // already saved, while reordering or renumbering members leaves them readable.
        entity.Property(e => e.Difficulty).HasConversion<string>().HasMaxLength(32);
        // EF Core leaves this column out of the INSERT when the property still holds its CLR
        // default, and the database then writes Real.
        entity.Property(e => e.SquadMode).HasConversion<string>().HasMaxLength(32)
            .HasDefaultValue(SquadMode.Real);
        entity.Property(e => e.Phase).HasConversion<string>().HasMaxLength(32);

        // The standing objective is persisted as its enum name, like every other enum here.
        entity.Property(e => e.BoardObjectiveType).HasConversion<string>().HasMaxLength(32);

        // The pending job offers are serialized into one bounded JSON text column.
        entity.Property(e => e.PendingJobOffersJson).HasMaxLength(8000);

        // A club referenced by PlayerClubId cannot be deleted while the metadata row points at it;
        // WithMany() with no argument gives Clubs no navigation back to the metadata.
        entity.HasOne(e => e.PlayerClub)
            .WithMany()
            .HasForeignKey(e => e.PlayerClubId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    static void ConfigureClubs(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<ClubEntity>();
        entity.ToTable("Clubs");
        entity.HasKey(c => c.Id);

        entity.Property(c => c.Name).IsRequired().HasMaxLength(120);
        entity.Property(c => c.ShortName).IsRequired().HasMaxLength(60);
        entity.Property(c => c.Abbreviation).IsRequired().HasMaxLength(8);
        entity.Property(c => c.State).IsRequired().HasMaxLength(8);
        entity.Property(c => c.PrimaryColor).IsRequired().HasMaxLength(16);
        entity.Property(c => c.SecondaryColor).IsRequired().HasMaxLength(16);
        entity.Property(c => c.CrestFile).HasMaxLength(260);
        entity.Property(c => c.StadiumName).IsRequired().HasMaxLength(120);

        entity.Property(c => c.Formation).HasConversion<string>().HasMaxLength(32);
        entity.Property(c => c.Posture).HasConversion<string>().HasMaxLength(32);
        entity.Property(c => c.Style).HasConversion<string>().HasMaxLength(32);
        entity.Property(c => c.Intensity).HasConversion<string>().HasMaxLength(32);
        entity.Property(c => c.TrainingFocus).HasConversion<string>().HasMaxLength(32);

        // Set-piece takers: removing a player that a club names as taker clears that role.
        entity.HasOne(c => c.PenaltyTaker).WithMany()
            .HasForeignKey(c => c.PenaltyTakerId).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(c => c.FreeKickTaker).WithMany()
            .HasForeignKey(c => c.FreeKickTakerId).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(c => c.CornerTaker).WithMany()
            .HasForeignKey(c => c.CornerTakerId).OnDelete(DeleteBehavior.SetNull);
    }

    /// <summary>
    /// The club-rivalry table — one row per unordered neighbour pair, canonical order
    /// (ClubAId &lt; ClubBId) enforced by a database check constraint. The composite key doubles as
    /// the natural-key unique index; the explicit index covers the per-club lookups from the (B)
    /// half where club id sits second in the pair.
    /// </summary>
    static void ConfigureClubRivalries(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<ClubRivalryEntity>();
        entity.ToTable("ClubRivalries", t => t.HasCheckConstraint(
            "CK_ClubRivalries_OrderedPair", $"\"{nameof(ClubRivalryEntity.ClubAId)}\" < \"{nameof(ClubRivalryEntity.ClubBId)}\""));
        // Example: a pairing of clubs 9 and 3 must be stored as (3, 9); the row (9, 3) fails the
        // check, and a club can never be its own rival because A < B excludes A = B.
        entity.HasKey(r => new { r.ClubAId, r.ClubBId });

        // The key's leading column already serves lookups by ClubAId; finding every rival of club
        // 5 means matching ClubAId = 5 or ClubBId = 5, and this index covers the second half.
        entity.HasIndex(r => r.ClubBId);

        // Both ends point back to Clubs with NO ACTION: a rival club cannot be removed while the
        // roster still names it rival, and the application service clears both of a club's rival
        // columns in the same transaction before removing it (the FinancialTransactions idiom).
        entity.HasOne(r => r.ClubA).WithMany()
            .HasForeignKey(r => r.ClubAId).OnDelete(DeleteBehavior.NoAction);
        entity.HasOne(r => r.ClubB).WithMany()
            .HasForeignKey(r => r.ClubBId).OnDelete(DeleteBehavior.NoAction);
    }

    static void ConfigurePlayers(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<PlayerEntity>();
        // The slot must be NULL or 1 through 18, so a value of 0 or 19 fails the save on the
        // database check. Column names come from nameof inside double quotes, so the constraint
        // text stays correct only while each property maps to a column of the same name.
        entity.ToTable("Players", t => t.HasCheckConstraint(
            "CK_Players_LineupSlotRange",
            $"\"{nameof(PlayerEntity.LineupSlot)}\" IS NULL OR (\"{nameof(PlayerEntity.LineupSlot)}\" >= 1 AND \"{nameof(PlayerEntity.LineupSlot)}\" <= 18)"));
        entity.HasKey(p => p.Id);

        entity.Property(p => p.Name).IsRequired().HasMaxLength(120);
        // FullName is required yet has a database default, so a player inserted with FullName
        // still null gets an empty string from the database rather than a NOT NULL failure.
        entity.Property(p => p.FullName).IsRequired().HasMaxLength(120).HasDefaultValue(string.Empty);
        // Destro is written by the database whenever the property holds the enum's zero value at
        // insert time.
        entity.Property(p => p.PreferredFoot).HasConversion<string>().HasMaxLength(16)
            .HasDefaultValue(PreferredFoot.Destro);
        entity.Property(p => p.PrimaryPosition).HasConversion<string>().HasMaxLength(16);
        entity.Property(p => p.SecondaryPositions).IsRequired().HasMaxLength(32);

        // Deleting a club sets ClubId to null on its players instead of deleting them; the club's
        // Players collection is the inverse side of this link.
        entity.HasOne(p => p.Club)
            .WithMany(c => c.Players)
            .HasForeignKey(p => p.ClubId)
            .OnDelete(DeleteBehavior.SetNull);

        // Loan origin: deleting the origin club clears the link.
        entity.HasOne(p => p.LoanOriginClub)
            .WithMany()
            .HasForeignKey(p => p.LoanOriginClubId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasIndex(p => p.ClubId);
        entity.HasIndex(p => p.LoanOriginClubId);

        // Lineup lookups per club; roster players leave LineupSlot NULL.
        entity.HasIndex(p => new { p.ClubId, p.LineupSlot });
    }

    static void ConfigureCompetitions(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<CompetitionEntity>();
        entity.ToTable("Competitions");
        entity.HasKey(c => c.Id);
        entity.Property(c => c.Name).IsRequired().HasMaxLength(120);
        entity.Property(c => c.Type).HasConversion<string>().HasMaxLength(32);
    }

    static void ConfigureSeasons(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<SeasonEntity>();
        entity.ToTable("Seasons");
        entity.HasKey(s => s.Id);
        entity.Property(s => s.YearLabel).IsRequired().HasMaxLength(32);
        entity.Property(s => s.Status).HasConversion<string>().HasMaxLength(32);

        // Each SeasonNumber may appear on at most one season row.
        entity.HasIndex(s => s.SeasonNumber).IsUnique();
        // A club named as a season's champion cannot be deleted while that season row remains.
        entity.HasOne(s => s.ChampionClub)
            .WithMany()
            .HasForeignKey(s => s.ChampionClubId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    static void ConfigureFixtures(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<FixtureEntity>();
        // A fixture between a club and itself is rejected by this check.
        entity.ToTable("Fixtures", t => t.HasCheckConstraint(
            "CK_Fixtures_DifferentClubs", $"\"{nameof(FixtureEntity.HomeClubId)}\" <> \"{nameof(FixtureEntity.AwayClubId)}\""));
        entity.HasKey(f => f.Id);

        // The same unchecked reinterpretation as the career seed, so a match seed round-trips bit
        // for bit, including values above long.MaxValue.
        entity.Property(f => f.MatchSeed).HasConversion(UlongToLongConverter);
        entity.Property(f => f.EngineVersion).IsRequired().HasMaxLength(32);
        entity.Property(f => f.Status).HasConversion<string>().HasMaxLength(32);
        entity.Property(f => f.StageLabel).HasMaxLength(64);

        // Cascade only with the whole season; competitions and clubs are restricted while a fixture
        // still references them, and a deleted man of the match is cleared.
        entity.HasOne(f => f.Season)
            .WithMany()
            .HasForeignKey(f => f.SeasonId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(f => f.Competition)
            .WithMany()
            .HasForeignKey(f => f.CompetitionId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(f => f.HomeClub)
            .WithMany()
            .HasForeignKey(f => f.HomeClubId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(f => f.AwayClub)
            .WithMany()
            .HasForeignKey(f => f.AwayClubId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(f => f.ManOfTheMatchPlayer)
            .WithMany()
            .HasForeignKey(f => f.ManOfTheMatchPlayerId)
            .OnDelete(DeleteBehavior.SetNull);

        // The first index serves reads of one round of one competition in one season. The unique
        // one admits club 4 at home to club 7 in round 3 once, while club 7 at home to club 4 in
        // that round is a distinct key and remains allowed.
        entity.HasIndex(f => new { f.SeasonId, f.CompetitionId, f.RoundNumber });
        entity.HasIndex(f => new { f.SeasonId, f.CompetitionId, f.RoundNumber, f.HomeClubId, f.AwayClubId })
            .IsUnique();
    }

    static void ConfigureFixtureEvents(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<FixtureEventEntity>();
        entity.ToTable("FixtureEvents");
        entity.HasKey(e => e.Id);

        entity.Property(e => e.EventType).HasConversion<string>().HasMaxLength(48);
        entity.Property(e => e.GoalOrigin).HasConversion<string>().HasMaxLength(48);
        entity.Property(e => e.Description).IsRequired().HasMaxLength(400);

        // Deleting a fixture deletes its events, and deleting a season reaches them through the
        // fixture cascade.
        entity.HasOne(e => e.Fixture)
            .WithMany(f => f.Events)
            .HasForeignKey(e => e.FixtureId)
            .OnDelete(DeleteBehavior.Cascade);
        // The event's club is restricted, but the players an event names are only cleared when
        // deleted, so events outlive the players they mention.
        entity.HasOne(e => e.Club)
            .WithMany()
            .HasForeignKey(e => e.ClubId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(e => e.PrimaryPlayer)
            .WithMany()
            .HasForeignKey(e => e.PrimaryPlayerId)
            .OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(e => e.SecondaryPlayer)
            .WithMany()
            .HasForeignKey(e => e.SecondaryPlayerId)
            .OnDelete(DeleteBehavior.SetNull);

        // The column order matches reading one fixture's events in match-time order, regular
        // minute first and stoppage minute second.
        entity.HasIndex(e => new { e.FixtureId, e.Minute, e.StoppageMinute });
    }

    static void ConfigurePlayerSeasonStats(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<PlayerSeasonStatEntity>();
        entity.ToTable("PlayerSeasonStats");
        entity.HasKey(s => s.Id);

        entity.HasOne(s => s.Season)
            .WithMany()
            .HasForeignKey(s => s.SeasonId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(s => s.Competition)
            .WithMany()
            .HasForeignKey(s => s.CompetitionId)
            .OnDelete(DeleteBehavior.Restrict);
        // A stats row is removed with its season or with its player, while its competition and
        // club stay restricted.
        entity.HasOne(s => s.Player)
            .WithMany()
            .HasForeignKey(s => s.PlayerId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(s => s.Club)
            .WithMany()
            .HasForeignKey(s => s.ClubId)
            .OnDelete(DeleteBehavior.Restrict);

        // ClubId is outside this unique key, so a player keeps a single row per competition per
        // season even after changing clubs, and a second row for the same triple is rejected.
        entity.HasIndex(s => new { s.SeasonId, s.CompetitionId, s.PlayerId }).IsUnique();
    }

    static void ConfigureFinancialTransactions(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<FinancialTransactionEntity>();
        entity.ToTable("FinancialTransactions");
        entity.HasKey(t => t.Id);

        entity.Property(t => t.Category).HasConversion<string>().HasMaxLength(32);
        entity.Property(t => t.Description).IsRequired().HasMaxLength(240);

        entity.HasOne(t => t.Season)
            .WithMany()
            .HasForeignKey(t => t.SeasonId)
            .OnDelete(DeleteBehavior.Cascade);
        // A club with any transaction row cannot be deleted until those rows are removed or their
        // season is deleted.
        entity.HasOne(t => t.Club)
            .WithMany()
            .HasForeignKey(t => t.ClubId)
            .OnDelete(DeleteBehavior.Restrict);

        // The index leads with ClubId, matching per-club ledger reads narrowed to a season and
        // then a round.
        entity.HasIndex(t => new { t.ClubId, t.SeasonId, t.RoundNumber });
    }

    static void ConfigureTransferRecords(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<TransferRecordEntity>();
        entity.ToTable("TransferRecords");
        entity.HasKey(r => r.Id);

        // Permanent is written by the database when Kind holds the enum's zero value at insert,
        // and the stored name is capped at 24 characters.
        entity.Property(r => r.Kind).HasConversion<string>().HasMaxLength(24)
            .HasDefaultValue(TransferKind.Permanent);

        entity.HasOne(r => r.Season)
            .WithMany()
            .HasForeignKey(r => r.SeasonId)
            .OnDelete(DeleteBehavior.Cascade);
        // Unlike the stats table, the player link is restricted: a player with any transfer record
        // cannot be deleted, although deleting the season removes those records.
        entity.HasOne(r => r.Player)
            .WithMany()
            .HasForeignKey(r => r.PlayerId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(r => r.FromClub)
            .WithMany()
            .HasForeignKey(r => r.FromClubId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(r => r.ToClub)
            .WithMany()
            .HasForeignKey(r => r.ToClubId)
            .OnDelete(DeleteBehavior.Restrict);

        entity.HasIndex(r => new { r.SeasonId, r.RoundNumber });
    }

    static void ConfigureNewsItems(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<NewsItemEntity>();
        entity.ToTable("NewsItems");
        entity.HasKey(n => n.Id);

        entity.Property(n => n.Category).HasConversion<string>().HasMaxLength(32);
        entity.Property(n => n.Headline).IsRequired().HasMaxLength(160);
        entity.Property(n => n.Body).IsRequired().HasMaxLength(2000);

        entity.HasOne(n => n.Season)
            .WithMany()
            .HasForeignKey(n => n.SeasonId)
            .OnDelete(DeleteBehavior.Cascade);
        // Related club and player are optional links cleared on deletion, so a news item outlives
        // the club or player it mentions and goes only with its season.
        entity.HasOne(n => n.RelatedClub)
            .WithMany()
            .HasForeignKey(n => n.RelatedClubId)
            .OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(n => n.RelatedPlayer)
            .WithMany()
            .HasForeignKey(n => n.RelatedPlayerId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasIndex(n => new { n.SeasonId, n.RoundNumber });
    }

    static void ConfigureSeasonStandingsArchive(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<SeasonStandingsArchiveEntity>();
        entity.ToTable("SeasonStandingsArchive");
        entity.HasKey(a => a.Id);

        entity.HasOne(a => a.Season)
            .WithMany()
            .HasForeignKey(a => a.SeasonId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(a => a.Competition)
            .WithMany()
            .HasForeignKey(a => a.CompetitionId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(a => a.Club)
            .WithMany()
            .HasForeignKey(a => a.ClubId)
            .OnDelete(DeleteBehavior.Restrict);

        // Within one season and competition, each club appears once and each position is taken
        // once. Example: in season 2, competition 1, a second row for club 8 or a second row at
        // position 1 is rejected.
        entity.HasIndex(a => new { a.SeasonId, a.CompetitionId, a.ClubId }).IsUnique();
        entity.HasIndex(a => new { a.SeasonId, a.CompetitionId, a.Position }).IsUnique();
    }

    static void ConfigureTrophies(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<TrophyEntity>();
        entity.ToTable("Trophies");
        entity.HasKey(t => t.Id);

        entity.Property(t => t.TitleName).IsRequired().HasMaxLength(160);
        entity.Property(t => t.SeasonYearLabel).IsRequired().HasMaxLength(32);

        entity.HasOne(t => t.Season)
            .WithMany()
            .HasForeignKey(t => t.SeasonId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(t => t.Competition)
            .WithMany()
            .HasForeignKey(t => t.CompetitionId)
            .OnDelete(DeleteBehavior.Restrict);
        entity.HasOne(t => t.Club)
            .WithMany()
            .HasForeignKey(t => t.ClubId)
            .OnDelete(DeleteBehavior.Restrict);

        // At most one trophy row per season and competition, and the winning club cannot be
        // deleted while it holds one.
        entity.HasIndex(t => new { t.SeasonId, t.CompetitionId }).IsUnique();
    }
}
