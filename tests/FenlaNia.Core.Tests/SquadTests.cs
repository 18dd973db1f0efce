/*
 * Tests for squad building and setup. They cover seeded squad and free-agent generation from a
 * pack, the fictional squad mode, validation of a custom club, the crest model codec, name
 * generation, automatic lineups, and reading a pack folder from disk. Equal seeds must always give
 * equal output, and invalid input must fail with an error that names the file at fault.
 */
using FenlaNia.Core.Lineups;
using FenlaNia.Core.Packs;
using FenlaNia.Core.Squads;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Tests;

public class SquadTests
{
    [Fact]
    public void GenerateAll_fills_every_club_to_the_quotas_keeping_the_real_players()
    {
        // The keeper has every field given. The striker leaves age, height and overall null, so
        // the generator has to fill them in.
        PlayerDefinition[] real = [new(1, "Goleiro Real", Position.GOL, 31, 190, 80), new(1, "Atacante Real", Position.CA, null, null, null, PreferredFoot.Canhoto)];
        var pack = TestData.Pack([TestData.Club(1, level: 75), TestData.Club(2, level: 62), TestData.Club(3)], real);

        var squads = new SquadGenerator(99).GenerateAll(pack);
        var again = new SquadGenerator(99).GenerateAll(pack);

        foreach (var (clubId, squad) in squads)
        {
            // Each squad must match the size and the per-position quota exactly, and must have
            // names that are unique regardless of case.
            Assert.Equal(SquadComposition.SquadSize, squad.Count);
            Assert.All(SquadComposition.Quota, q => Assert.Equal(q.Value, squad.Count(p => p.Position == q.Key)));
            Assert.All(squad, p => Assert.Equal(clubId, p.ClubId));
            Assert.Equal(squad.Count, squad.Select(p => p.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count());
            Assert.Equal(squad, again[clubId]);
        }

        // Player ids across the three generated squads must add up to 69 distinct values.
        Assert.Equal(69, squads.Values.SelectMany(s => s).Select(p => p.Id).Distinct().Count());
        // Club 2 has no real players, so its generated squad averages exactly its target level of
        // 62.
        Assert.Equal(62.0, squads[2].Average(p => p.Overall)); // generated players centre on the club's target level
        var keeper = Assert.Single(squads[1], p => p.Name == "Goleiro Real");
        Assert.True(keeper is { IsFromPack: true, Position: Position.GOL, Overall: 80, Age: 31, HeightCm: 190 });
        var striker = Assert.Single(squads[1], p => p.Name == "Atacante Real");
        // The striker's missing overall becomes 75, which is club 1's level. His given preferred
        // foot is kept.
        Assert.True(striker is { IsFromPack: true, Overall: 75, PreferredFoot: PreferredFoot.Canhoto });
        Assert.Equal(2, squads[1].Count(p => p.IsFromPack));

        // Four keepers for one club exceed the keeper quota. The error must point at players.json.
        var tooMany = Enumerable.Range(1, 4).Select(i => new PlayerDefinition(2, $"Goleiro {i}", Position.GOL, 25, 188, 70)).ToList();
        var error = Assert.Throws<InvalidDataException>(() => new SquadGenerator(99).GenerateAll(TestData.Pack([TestData.Club(2)], tooMany)));
        Assert.Contains("players.json", error.Message);
    }

    [Fact]
    public void GenerateFreeAgents_makes_unique_clubless_players_outside_the_club_id_range()
    {
        var pack = TestData.Pack([TestData.Club(1), TestData.Club(2, level: 80)]);
        var agents = new SquadGenerator(5).GenerateFreeAgents(pack);

        Assert.Equal(SquadGenerator.DefaultInitialFreeAgentsCount, agents.Count);
        Assert.All(agents, p => Assert.True(p is { ClubId: 0, IsFromPack: false, Overall: >= 45 and <= 82, Age: >= 19 and <= 37 }));
        // With clubs 1 and 2, free-agent ids must exceed 2 * 100 + 22 = 222, so they can never
        // collide with club player ids.
        Assert.All(agents, p => Assert.True(p.Id > 2 * 100 + 22));
        Assert.Equal(agents.Count, agents.Select(p => p.Id).Distinct().Count());
        Assert.Equal(agents.Count, agents.Select(p => p.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count());
        Assert.Equal(agents, new SquadGenerator(5).GenerateFreeAgents(pack));
        // A count of 0 yields no free agents.
        Assert.Empty(new SquadGenerator(5).GenerateFreeAgents(pack, 0));
    }

    [Fact]
    public void Fictional_squad_mode_drops_real_players_and_uses_the_fictional_level()
    {
        var pack = TestData.Pack([TestData.Club(1, level: 75, fictionalLevel: 66), TestData.Club(2, level: 70)], [new(1, "Real", Position.CA, 28, 180, 80)]);

        // Real mode returns the same pack instance unchanged.
        Assert.Same(pack, pack.ForSquadMode(SquadMode.Real));
        var fictional = pack.ForSquadMode(SquadMode.Fictional);
        Assert.Empty(fictional.Players);
        // Fictional mode drops every real player. Club 1 switches to its fictional level of 66,
        // and club 2 has none, so it keeps 70.
        Assert.Equal([66, 70], fictional.Clubs.Select(c => c.TargetSquadLevel));
        Assert.DoesNotContain(new SquadGenerator(1).GenerateAll(fictional)[1], p => p.IsFromPack);
    }

    [Fact]
    public void CustomClubOptions_takes_the_weakest_slot_or_reports_each_error()
    {
        var pack = TestData.Pack([TestData.Club(1, reputation: 80), TestData.Club(2, reputation: 60), TestData.Club(3, reputation: 50, division: 1), TestData.Club(4, reputation: 75, division: 2)]);

        // The name is trimmed and also used as the short name, the abbreviation and colour are
        // upper-cased, and a blank stadium name falls back to the default.
        var draft = new CustomClubOptions("  Meu Time ", "mtm", "#aa0000", "#00aa00") { CrestModel = CrestModel.Listrado, StadiumName = " " }.Prepare(pack);
        var club = Assert.IsType<ClubDefinition>(draft.Club);
        // Club 4 is the only second-division club, so the lowest division is taken first and the
        // custom club replaces it.
        Assert.Equal(4, club.Id); // lowest division first
        Assert.True(club is { Name: "Meu Time", ShortName: "Meu Time", Abbreviation: "MTM", PrimaryColor: "#AA0000", CrestFile: "modelo:listrado" });
        Assert.Equal(CustomClubOptions.DefaultStadiumName, club.StadiumName);
        Assert.Empty(club.RivalIds);

        // This draft fails on name, abbreviation and colour at the same time. The two colours
        // match regardless of case, and every error is reported instead of stopping at the first.
        var bad = new CustomClubOptions("Clube 1", "M1X", "#aa0000", "#AA0000").Prepare(pack);
        Assert.Null(bad.Club);
        Assert.NotNull(bad.NameError);
        Assert.NotNull(bad.AbbreviationError);
        Assert.NotNull(bad.ColorError);
        Assert.NotNull(new CustomClubOptions("Outro", "CBX", "#aa0000", "#00aa00").Prepare(pack).AbbreviationError); // Club 1 uses CBX
    }

    [Fact]
    public void Crest_codec_round_trips_every_model_and_ignores_image_files()
    {
        // Every enum value must survive encoding to a crest file string and back.
        foreach (var model in Enum.GetValues<CrestModel>())
        {
            Assert.Equal(model, CrestModelCodec.FromCrestFile(CrestModelCodec.ToCrestFile(model)));
        }

        // The model prefix and name are read regardless of case. Image file names, unknown model
        // names and null all give null.
        Assert.Equal(CrestModel.Brasao, CrestModelCodec.FromCrestFile("MODELO:Brasao"));
        Assert.Null(CrestModelCodec.FromCrestFile("escudo.png"));
        Assert.Null(CrestModelCodec.FromCrestFile("modelo:triangular"));
        Assert.Null(CrestModelCodec.FromCrestFile(null));
    }

    [Fact]
    public void BrazilianNameGenerator_is_deterministic_per_seed()
    {
        var names = Enumerable.Range(1, 20).Select(s => BrazilianNameGenerator.Generate(180, (ulong)s)).ToList();

        // The same seed always gives the same name. Twenty seeds must give more than ten distinct
        // display names.
        Assert.Equal(names, Enumerable.Range(1, 20).Select(s => BrazilianNameGenerator.Generate(180, (ulong)s)));
        Assert.True(names.Select(n => n.DisplayName).Distinct().Count() > 10);
        Assert.All(names, n => Assert.False(string.IsNullOrWhiteSpace(n.DisplayName) || string.IsNullOrWhiteSpace(n.FullName)));
    }

    [Fact]
    public void AutoLineup_picks_a_full_eleven_with_a_fit_goalkeeper_and_a_bench_led_by_a_keeper()
    {
        var squad = new SquadGenerator(3).GenerateAll(TestData.Pack([TestData.Club(1)]))[1]
            .Select(p => LineupCandidate.FromPlayer(p)).ToList();
        var keepers = squad.Where(p => p.PrimaryPosition == Position.GOL).OrderByDescending(p => p.Overall).ToList();
        // The best keeper is marked injured for two rounds, so the lineup must fall back to the
        // next one.
        squad[squad.IndexOf(keepers[0])] = keepers[0] with { InjuryRounds = 2 };

        var lineup = AutoLineupSelector.SelectBestLineup(squad, Formation.F433);

        Assert.True(lineup.HasFullEleven);
        Assert.True(lineup.HasGoalkeeperInGoal);
        // The starters follow the 4-3-3 slot order exactly.
        Assert.Equal(FormationDefinition.GetSlots(Formation.F433).Select(p => (Position)p), lineup.Starters.Select(s => s.SlotPosition));
        Assert.Equal(keepers[1].PlayerId, lineup.Starters.Single(s => s.SlotPosition == Position.GOL).Player.PlayerId);
        Assert.Equal(7, lineup.Bench.Count);
        // The third keeper heads the seven-man bench. Together the starters and bench use 18
        // distinct players and leave out the injured keeper.
        Assert.Equal(keepers[2].PlayerId, lineup.Bench[0].PlayerId);
        var used = lineup.Starters.Select(s => s.Player.PlayerId).Concat(lineup.Bench.Select(b => b.PlayerId)).ToList();
        Assert.Equal(18, used.Distinct().Count());
        Assert.DoesNotContain(keepers[0].PlayerId, used);

        // With no keepers at all, the selector still fields eleven players but reports that no
        // goalkeeper is in goal.
        var noKeeper = AutoLineupSelector.SelectBestLineup(squad.Where(p => p.PrimaryPosition != Position.GOL).ToList());
        Assert.True(noKeeper.HasFullEleven);
        Assert.False(noKeeper.HasGoalkeeperInGoal);
    }

    [Fact]
    public void PackLoader_reads_a_pack_folder_that_feeds_the_squad_generator()
    {
        // A unique temporary folder keeps parallel or repeated runs apart. The finally block
        // removes it.
        var dir = Path.Combine(Path.GetTempPath(), "fenlania-pack-" + Guid.NewGuid().ToString("N"));
        TestData.WritePack(dir);
        try
        {
            var pack = PackLoader.Load(dir);

            Assert.Equal("Série Teste", pack.Info.Name);
            Assert.Equal(2026, pack.Info.StartingSeason);
            Assert.Equal((2, 2), (pack.Info.League.ClubCount, pack.Info.League.Rounds));
            Assert.Equal("Copa Teste", pack.Info.Cup!.Name);
            Assert.Equal(["Alfa", "Beta"], pack.Clubs.Select(c => c.ShortName));
            Assert.True(pack.Clubs[0] is { StadiumCapacity: 40000, InitialCash: 90000000, TargetSquadLevel: 74, DivisionLevel: 1 });
            Assert.Equal([2], pack.Clubs[0].RivalIds);
            Assert.Equal(CrestModel.Redondo, CrestModelCodec.FromCrestFile(pack.Clubs[0].CrestFile));
            var fulano = Assert.Single(new SquadGenerator(1).GenerateAll(pack)[1], p => p.IsFromPack);
            Assert.True(fulano is { Name: "Fulano", Position: Position.GOL, Overall: 77, PreferredFoot: PreferredFoot.Canhoto });

            // A truncated clubs.json must raise an InvalidDataException that names the file.
            File.WriteAllText(Path.Combine(dir, "clubs.json"), "[ { \"Id\": ");
            Assert.Contains("clubs.json", Assert.Throws<InvalidDataException>(() => PackLoader.Load(dir)).Message);
            // Rewrites a valid pack before deleting players.json, so the next failure can only
            // come from the missing file.
            TestData.WritePack(dir);
            File.Delete(Path.Combine(dir, "players.json"));
            Assert.Contains("players.json", Assert.Throws<FileNotFoundException>(() => PackLoader.Load(dir)).Message);
            // A folder that does not exist raises DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => PackLoader.Load(Path.Combine(dir, "nada")));
        }
        finally
        {
            Directory.Delete(dir, recursive: true);
        }
    }
}
