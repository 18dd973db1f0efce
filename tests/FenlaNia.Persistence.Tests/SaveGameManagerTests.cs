/*
 * Tests the save-file work of SaveGameManager: creating a career, listing, loading, migrating,
 * saving, backup rotation, restore, delete and naming. Tests that only read use the fixture's
 * shared save, and most that change a save work on a CopyCareer copy or on a manager in a new
 * folder under Root. The one exception is the listing test, which drops an unreadable file into
 * the shared folder. Assertions rebuild counts from the pack, such as clubs, league fixtures and
 * cup ties, and compare them with what the database holds.
 */
using FenlaNia.Core;
using FenlaNia.Core.Packs;
using FenlaNia.Core.Squads;
using Microsoft.EntityFrameworkCore;

namespace FenlaNia.Persistence.Tests;

/// <summary>The save jobs through SaveGameManager: create, list, load, save, back up, restore, delete.</summary>
public sealed class SaveGameManagerTests(CareerFixture fx) : IClassFixture<CareerFixture>
{
    private string Id => fx.Career.SaveId;

    [Fact]
    public void CreateCareer_WritesClubsSquadsFreeAgentsSeasonFixturesFinancesAndBoardObjective()
    {
        using var db = fx.Manager.OpenDbContext(Id);
        int clubCount = fx.Pack.Clubs.Count;

        // Clubless players are left out and the rest are grouped by club. One group per club shows
        // that every club got a squad.
        var squadSizes = db.Players.Where(p => p.ClubId != null).GroupBy(p => p.ClubId).Select(g => g.Count()).ToList();
        Assert.Equal(clubCount, db.Clubs.Count());
        Assert.Equal(clubCount, squadSizes.Count);
        Assert.All(squadSizes, size => Assert.True(size >= SquadComposition.SquadSize, $"squad of {size}"));
        Assert.True(db.Players.Count(p => p.ClubId == null) > 0, "no free agents");
        // Columns with a database default keep the CLR-default members they were given.
        Assert.Equal(3, db.Players.Select(p => p.PreferredFoot).Distinct().Count());
        Assert.Equal(SquadMode.Real, fx.Career.SquadMode);

        var season = Assert.Single(db.Seasons);
        Assert.Equal((1, "2026", SeasonStatus.Active), (season.SeasonNumber, season.YearLabel, season.Status));

        var league = db.Competitions.Single(c => c.Type == CompetitionType.League);
        var leagueFixtures = db.Fixtures.Where(f => f.CompetitionId == league.Id).ToList();
        // Every club meets every other home and away, n(n - 1) matches: 20 clubs give 380.
        Assert.Equal(clubCount * (clubCount - 1), leagueFixtures.Count);
        Assert.Equal(fx.Pack.Info.League.Rounds, leagueFixtures.Select(f => f.RoundNumber).Distinct().Count());
        var cup = db.Competitions.Single(c => c.Type == CompetitionType.Cup);
        // Only the cup's first round exists at creation: half its clubs, so 16 clubs give 8 ties.
        Assert.Equal(fx.Pack.Info.Cup!.ClubCount / 2, db.Fixtures.Count(f => f.CompetitionId == cup.Id));
        Assert.All(db.Fixtures, f => Assert.Equal(FixtureStatus.Scheduled, f.Status));

        Assert.All(db.Clubs, c => Assert.True(c.Balance > 0 && c.MonthlySponsorAmount > 0 && c.MonthlyTvRightsAmount > 0, c.Name));
        var metadata = db.CareerMetadata.Include(m => m.PlayerClub).Single();
        Assert.True(metadata.PlayerClub!.IsPlayerControlled);
        Assert.InRange(metadata.BoardTargetMaxPosition, 1, clubCount);
        // A new career starts at round 1 with confidence 75.
        Assert.Equal((1, 75), (metadata.CurrentRound, metadata.BoardConfidence));
    }

    [Fact]
    public void ListCareers_ShowsTheCareerAndSkipsAnUnreadableDb()
    {
        // This file is text rather than SQLite. ListCareers must skip it instead of failing, so
        // only the real career is listed.
        File.WriteAllText(Path.Combine(fx.Manager.SavesDirectory, "estragado.db"), "isto não é um banco SQLite");

        var summary = Assert.Single(fx.Manager.ListCareers());

        Assert.Equal(
            ("Carreira Teste", fx.Pack.Clubs[0].Name, "2026", CareerFixture.CreatedAt),
            (summary.CareerName, summary.PlayerClubName, summary.CurrentSeasonYearLabel, summary.LastSavedAtUtc));
    }

    [Fact]
    public void LoadCareer_ReopensTheCareerWithoutBackup()
    {
        // The shared save is already up to date, so loading it creates no backup.
        var loaded = fx.Manager.LoadCareer(Id);

        Assert.Equal(fx.Career, loaded.Summary);
        Assert.False(loaded.BackupCreatedBeforeMigration);
        Assert.Empty(fx.Manager.ListBackups(Id));
    }

    [Fact]
    public void EnsureMigrated_BacksUpASaveWithPendingMigrationsBeforeMigrating()
    {
        var manager = new SaveGameManager(Path.Combine(fx.Root, "old"));
        Directory.CreateDirectory(manager.SavesDirectory);
        // An empty file counts as a save that needs migrating. The test expects one migration to
        // bring it to the current schema.
        File.WriteAllBytes(manager.GetSaveFilePath("antiga"), []);

        var (migrated, backupPath, applied) = manager.EnsureMigratedWithBackup("antiga");

        Assert.True(migrated);
        Assert.Equal(1, applied);
        var backup = Assert.Single(manager.ListBackups("antiga"));
        Assert.Equal((backupPath, BackupReason.PreMigration), (backup.FilePath, backup.Reason));
        // A second call finds nothing pending: it reports no migration, no backup path and zero
        // applied.
        Assert.Equal((false, null, 0), manager.EnsureMigratedWithBackup("antiga"));
    }

    [Fact]
    public void SaveChangesAndTouch_UpdatesTheSavedTime()
    {
        var manager = fx.CopyCareer();
        var savedAt = new DateTime(2026, 3, 1, 9, 30, 0, DateTimeKind.Utc);

        using (var db = manager.OpenDbContext(Id))
        {
            // A change is made so there is something to save. SaveChangesAndTouch also stamps the
            // save time.
            db.Clubs.First().Balance += 1;
            SaveGameManager.SaveChangesAndTouch(db, savedAt);
        }

        Assert.Equal(savedAt, manager.LoadCareer(Id).Summary.LastSavedAtUtc);
    }

    [Fact]
    public void Backups_RotateToTheMaximumAndRestoreTheSave()
    {
        // With at most two backups kept, the third one evicts the oldest.
        var manager = fx.CopyCareer(maxBackups: 2);
        var t0 = new DateTime(2026, 2, 1, 10, 0, 0, DateTimeKind.Utc);

        var oldest = manager.CreateBackup(Id, BackupReason.Manual, t0);
        var first = manager.CreateBackup(Id, BackupReason.Manual, t0.AddMinutes(1));
        // A backup at the same instant as the last one must still get its own file, since both
        // appear in the list.
        var sameInstant = manager.CreateBackup(Id, BackupReason.Manual, t0.AddMinutes(1));

        // The list runs newest first and keeps two backups. The oldest file is removed from disk.
        Assert.Equal([sameInstant.FilePath, first.FilePath], manager.ListBackups(Id).Select(b => b.FilePath));
        Assert.False(File.Exists(oldest.FilePath));

        using (var db = manager.OpenDbContext(Id))
        {
            // The save is moved a day on, so the effect of the restore can be seen.
            SaveGameManager.SaveChangesAndTouch(db, t0.AddDays(1));
        }

        manager.RestoreBackup(Id, first.FilePath);
        // The backup was taken from the untouched copy, so after the restore the saved time is
        // back to CreatedAt.
        Assert.Equal(CareerFixture.CreatedAt, manager.LoadCareer(Id).Summary.LastSavedAtUtc);
    }

    [Fact]
    public void DeleteCareer_RemovesTheSaveAndItsBackups()
    {
        var manager = fx.CopyCareer();
        // One backup exists, so deleteBackups has something to remove.
        manager.CreateBackup(Id);

        manager.DeleteCareer(Id, deleteBackups: true);

        Assert.False(File.Exists(manager.GetSaveFilePath(Id)));
        Assert.Empty(manager.ListBackups(Id));
        Assert.Empty(manager.ListCareers());
    }

    [Fact]
    public void CreateCareer_TakenNameGetsSuffixAndCustomClubTakesTheStartingSlot()
    {
        var manager = fx.CopyCareer();
        // The abbreviation is given in lower case. The summary later expects it upper-cased.
        var custom = new CustomClubOptions("Clube Novo", "cnv", "#123456", "#FEDCBA");
        var options = new NewCareerOptions("Carreira Teste", "Outro Técnico", fx.Pack.Clubs[0].Id, 7UL, CustomClub: custom);

        // The abbreviation "C1" is refused with ArgumentException. The refused call must leave no
        // save behind, or the next one would not get the -2 suffix.
        Assert.Throws<ArgumentException>(() => manager.CreateCareer(options with { CustomClub = custom with { Abbreviation = "C1" } }, fx.Pack));
        var summary = manager.CreateCareer(options, fx.Pack);

        // The name is already taken, so the new save id is the existing id plus "-2".
        Assert.Equal(Id + "-2", summary.SaveId);
        // The custom club takes the pack's starting slot id and carries its own name.
        Assert.Equal(
            (CustomClubOptions.GetStartingSlot(fx.Pack).Id, "Clube Novo", "CNV"),
            (summary.PlayerClubId, summary.PlayerClubName, summary.PlayerClubAbbreviation));
        // Two careers are listed: the copy and the new one.
        Assert.Equal(2, manager.ListCareers().Count);
    }
}
