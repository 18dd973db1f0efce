/*
 * Builds small deterministic fixtures for the engine, pack and market tests. Snap makes one player
 * whose attributes share a single level, and Team lays that player type over a formation's slots
 * and a seven-man bench. Match pairs two such teams under a seed. Club and Pack build pack
 * definitions in memory, and WritePack writes a two-club pack to disk as JSON. MPlayer and MClub
 * build market snapshots whose salary, value, sponsor and TV money all come from FinancialEngine,
 * so changes to those formulas move every market fixture.
 */
using System.Collections.Immutable;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Core.Packs;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Tests;

/// <summary>Small builders shared by the tests: match sides, pack clubs and market squads.</summary>
internal static class TestData
{
    /// <summary>
    /// Seven attributes equal level; the last one takes level only for a GOL and is 20 for every
    /// other position, so Snap(5, ZAG, 70) gets seven 70s and a 20.
    /// </summary>
    public static PlayerSnapshot Snap(int id, PlayerPosition pos, int level) =>
        new(id, $"Jogador {id}", pos, null, pos, 180,
            new PlayerAttributes(level, level, level, level, level, level, level, pos == PlayerPosition.GOL ? level : 20));

    /// <summary>Eleven in the formation's slot order (ids clubId*100+0..10) and seven on the bench (+20..26).</summary>
    public static TeamSetup Team(int clubId, int level, Formation formation = Formation.F442)
    {
        // The bench order fixes the ids: GOL gets clubId*100+20 and CA gets +26. Bench players are
        // built three levels below the starters, so a level-72 team has 69-rated reserves.
        PlayerPosition[] bench = [PlayerPosition.GOL, PlayerPosition.ZAG, PlayerPosition.LD, PlayerPosition.VOL, PlayerPosition.MEI, PlayerPosition.PON, PlayerPosition.CA];
        // Starter ids follow the slot index i, so club 2's first slot holds player 200 and its
        // eleventh holds 210.
        return new TeamSetup(
            clubId,
            $"Clube {clubId}",
            FormationDefinition.GetSlots(formation).Select((p, i) => Snap(clubId * 100 + i, p, level)).ToImmutableArray(),
            bench.Select((p, i) => Snap(clubId * 100 + 20 + i, p, level - 3)).ToImmutableArray(),
            new TacticsSnapshot(formation));
    }

    /// <summary>
    /// The home club 1 at level 72 is slightly stronger than the away club 2 at 70. The seed and
    /// the shootout flag pass straight through to MatchSetup.
    /// </summary>
    public static MatchSetup Match(ulong seed, bool shootout = false) =>
        new(Team(1, 72), Team(2, 70), seed, HasPenaltyShootout: shootout);

    /// <summary>
    /// The short code comes from 'A' + id, so club 1 gets "CBX". Each club has no rivals, a fixed
    /// capacity and a fixed cash figure, and defaults to division 1 with no fictional level.
    /// </summary>
    public static ClubDefinition Club(int id, int reputation = 70, int level = 70, int division = 1, int? fictionalLevel = null) =>
        new(id, $"Clube {id}", $"C{id}", $"C{(char)('A' + id)}X", "SP", "#112233", "#FFFFFF", "", $"Estádio {id}",
            30_000, reputation, 50_000_000, level, [], division, fictionalLevel);

    /// <summary>
    /// The league size is the club count and the rounds are 2*(n-1), so 20 clubs give 38 rounds.
    /// Players default to an empty list.
    /// </summary>
    public static ClubPack Pack(IReadOnlyList<ClubDefinition> clubs, IReadOnlyList<PlayerDefinition>? players = null) =>
        new(new PackInfo("Teste", 2026, new LeagueDefinition(clubs.Count, 2 * (clubs.Count - 1))), clubs, players ?? []);

    /// <summary>
    /// Potential is overall + 2. The salary and market value are derived from the same overall and
    /// age, so two players with equal arguments cost the same.
    /// </summary>
    public static MarketPlayerSnapshot MPlayer(int id, int? clubId, Position pos, int overall, int age = 26, bool listed = false) =>
        new(id, $"Jogador {id}", age, pos, null, overall, overall + 2, clubId,
            FinancialEngine.CalculateMonthlySalary(overall, age), 3, FinancialEngine.CalculateMarketValue(overall, age, overall + 2), listed);

    /// <summary>A full squad at the quotas (23, ids id*100+i), minus one player for each position in <paramref name="missing"/>.</summary>
    public static MarketClubSnapshot MClub(int id, int reputation, long balance, int level, bool isPlayer = false, params Position[] missing)
    {
        // Expands each quota entry into that many copies of its position. The running index i
        // across the whole list gives the ids id*100+i.
        var players = SquadComposition.Quota
            .SelectMany(q => Enumerable.Repeat(q.Key, q.Value))
            .Select((pos, i) => MPlayer(id * 100 + i, id, pos, level))
            .ToList();
        // Each entry removes one player, so a position listed twice loses two. If no player of
        // that position is left, Last throws InvalidOperationException.
        foreach (var pos in missing)
        {
            // Last picks the highest-indexed player of that position, which keeps the lower ids
            // stable.
            players.Remove(players.Last(p => p.PrimaryPosition == pos));
        }

        // The sponsor money depends on reputation alone, and the TV rights on reputation with a
        // fixed second argument of 10.
        return new MarketClubSnapshot(id, $"Clube {id}", $"C{id}", reputation, balance, level, isPlayer, Formation.F442,
            FinancialEngine.CalculateMonthlySponsor(reputation), FinancialEngine.CalculateMonthlyTvRights(reputation, 10), players);
    }

    /// <summary>
    /// Creates the folder first and then overwrites the three files on every call. Club 1 omits
    /// Divisao while club 2 sets it to 1, and the only player listed belongs to club 1.
    /// </summary>
    public static void WritePack(string dir)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "manifest.json"), """
            { "Nome": "Série Teste", "TemporadaInicial": 2026, "Liga": { "QuantidadeClubes": 2, "Rodadas": 2 },
              "Copa": { "Nome": "Copa Teste", "QuantidadeClubes": 2 } }
            """);
        File.WriteAllText(Path.Combine(dir, "clubs.json"), """
            [ { "Id": 1, "Nome": "Alfa FC", "NomeCurto": "Alfa", "Sigla": "ALF", "Estado": "SP", "CorPrimaria": "#000000",
                "CorSecundaria": "#FFFFFF", "ArquivoEscudo": "modelo:redondo", "NomeEstadio": "Arena Alfa", "CapacidadeEstadio": 40000,
                "ReputacaoInicial": 80, "CaixaInicial": 90000000, "NivelElencoAlvo": 74, "RivaisIds": [2] },
              { "Id": 2, "Nome": "Beta EC", "NomeCurto": "Beta", "Sigla": "BET", "Estado": "RJ", "CorPrimaria": "#FF0000",
                "CorSecundaria": "#00FF00", "ArquivoEscudo": "beta.png", "NomeEstadio": "Arena Beta", "CapacidadeEstadio": 30000,
                "ReputacaoInicial": 70, "CaixaInicial": 40000000, "NivelElencoAlvo": 68, "RivaisIds": [1], "Divisao": 1 } ]
            """);
        File.WriteAllText(Path.Combine(dir, "players.json"), """
            [ { "ClubeId": 1, "Nome": "Fulano", "Posicao": "GOL", "Idade": 30, "AlturaCm": 191, "Overall": 77, "PePreferido": "Canhoto" } ]
            """);
    }
}
