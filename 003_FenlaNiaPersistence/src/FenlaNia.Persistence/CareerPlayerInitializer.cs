/*
 * Turns Player records into PlayerEntity rows for a new career, both for club squads and for free
 * agents. Each player gets its own random stream, derived from the career seed, a fixed domain
 * constant and the player's Id, so the same seed and Id always give the same attributes,
 * potential, contract, value and salary, whatever order players are processed in. BuildClubSquad
 * passes each new entity to AutoLineupSelector, stores starters in slots 1–11 and the bench from
 * 12 upward, and then picks set-piece takers from that starting eleven. BuildFreeAgents uses the
 * same creation path, with one-season contracts and no club.
 */
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Lineups;
using FenlaNia.Core.Squads;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Random;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Persistence;

/// <summary>Inicialização das <see cref="PlayerEntity"/> de uma carreira nova (plantéis e jogadores livres).</summary>
internal static class CareerPlayerInitializer
{
    /// <summary>
    /// Mixed with the career seed and player Id in DeriveSubSeed, so every generated roster depends
    /// on this value; altering it would alter the players produced from any given seed.
    /// </summary>
    private const ulong RosterSeedDomain = 5786071472935160142UL;

    /// <summary>Monta as <see cref="PlayerEntity"/> do plantel e define <see cref="PlayerEntity.LineupSlot"/> (1–18).</summary>
    public static InitializedClubSquad BuildClubSquad(
        IReadOnlyList<Player> squad,
        ulong careerSeed,
        bool isPlayerControlled = false,
        DifficultyLevel difficulty = DifficultyLevel.Normal
    ) {
        List<PlayerEntity> entities = new(squad.Count);
        List<LineupCandidate> candidates = new(squad.Count);

        foreach (Player p in squad) {
            PlayerEntity entity = CreatePlayerEntity(p, careerSeed, isPlayerControlled, difficulty);
            entities.Add(entity);
            // The candidate takes the entity's Energy and Morale, which CreatePlayerEntity sets to
            // 100 and 50, so the first lineup is chosen from fresh players with neutral morale.
            candidates.Add(LineupCandidate.FromPlayer(p, energy: entity.Energy, morale: entity.Morale));
        }

        AutoLineupResult auto = AutoLineupSelector.SelectBestLineup(candidates);
        Dictionary<int, int> slotByPlayerId = new(18);
        // SlotIndex is zero-based, so adding 1 stores starters as slots 1–11.
        foreach (LineupSlotAssignment assignment in auto.Starters)
            slotByPlayerId[assignment.Player.PlayerId] = assignment.SlotIndex + 1;

        // Bench players fill slots from 12 upward: index 0 gets 12 and index 6 gets 18.
        for (int i = 0; i < auto.Bench.Count; i++)
            slotByPlayerId[auto.Bench[i].PlayerId] = 12 + i;

        // Players the selector did not place keep the null LineupSlot set at creation.
        foreach (PlayerEntity entity in entities)
        {
            if (slotByPlayerId.TryGetValue(entity.Id, out int slot))
                entity.LineupSlot = slot;
        }

        var layoutXi = entities.Where(p => p.LineupSlot is >= 1 and <= 11).ToList();
        // Takers come from outfield starters. Goalkeepers are used only if the eleven has no one
        // else, and an empty eleven leaves all three taker ids null.
        var preferredXi = layoutXi.Where(p => p.PrimaryPosition != Position.GOL).ToList();
        List<PlayerEntity> cobrancePool = preferredXi.Count > 0 ? preferredXi : layoutXi;

        // Highest Finishing wins, then higher Overall, then lower Id, so ties resolve the same way
        // on every run.
        int? penaltyTakerId = cobrancePool
            .OrderByDescending(p => p.Finishing)
            .ThenByDescending(p => p.Overall)
            .ThenBy(p => p.Id)
            .Select(p => (int?)p.Id)
            .FirstOrDefault();
        // Ranked on the sum of Technique and Passing, with the same Overall and Id tie-breaks as
        // the penalty taker.
        int? freeKickTakerId = cobrancePool
            .OrderByDescending(p => p.Technique + p.Passing)
            .ThenByDescending(p => p.Overall)
            .ThenBy(p => p.Id)
            .Select(p => (int?)p.Id)
            .FirstOrDefault();
        int? cornerTakerId = cobrancePool
            .OrderByDescending(p => p.Passing + p.Technique)
            .ThenByDescending(p => p.Overall)
            .ThenBy(p => p.Id)
            .Select(p => (int?)p.Id)
            .FirstOrDefault();

        return new InitializedClubSquad(entities, penaltyTakerId, freeKickTakerId, cornerTakerId);
    }

    /// <summary>
    /// Monta as <see cref="PlayerEntity"/> da lista de jogadores livres,
    /// com contrato de uma temporada e sem clube (<see cref="PlayerEntity.ClubId"/> = null).
    /// Reusa o mesmo pipeline do plantel (atributos distribuídos por posição, potencial, mercado) com
    /// <c>isPlayerControlled: false</c> — os agentes livres nunca são do jogador humano.
    /// </summary>
    public static IReadOnlyList<PlayerEntity> BuildFreeAgents(
        IReadOnlyList<Player> freeAgents,
        ulong careerSeed)
    {
        // Null lists are rejected here. An empty list returns an empty result.
        ArgumentNullException.ThrowIfNull(freeAgents);

        var entities = new List<PlayerEntity>(freeAgents.Count);
        foreach (Player p in freeAgents)
            entities.Add(CreatePlayerEntity(p, careerSeed, isPlayerControlled: false, DifficultyLevel.Normal, isFreeAgent: true));
        return entities;
    }

    private static PlayerEntity CreatePlayerEntity(
        Player player,
        ulong careerSeed,
        bool isPlayerControlled,
        DifficultyLevel difficulty,
        bool isFreeAgent = false)
    {
        // Every random draw below comes from this stream in a fixed order, so adding, removing or
        // reordering a draw changes every later value for the same seed.
        var rngPlayer = new Xoshiro256StarStar(
            SeedDerivation.DeriveSubSeed(careerSeed, RosterSeedDomain, (ulong)player.Id));

        // The cast maps by the enum's underlying value, so both position enums must keep matching
        // numbers.
        PositionWeightProfile profile = PositionWeights.GetProfile((FenlaNia.Engine.Contracts.PlayerPosition)player.Position);
        int velocity, finishing, passing, technique, defense, strength, stamina, goalkeeping;

        if (player.Position == Position.GOL)
        {
            // A keeper's Goalkeeping sits within ±3 of Overall. The other stats are drawn from the
            // lower keeper bands.
            goalkeeping = ClampAttr(player.Overall + rngPlayer.NextIntInclusive(-3, 3));
            velocity = DeriveKeeperOutfieldStat(player.Overall, profile.Velocidade, rngPlayer);
            finishing = DeriveKeeperOutfieldStat(player.Overall, profile.Finalizacao, rngPlayer);
            passing = DeriveKeeperOutfieldStat(player.Overall, profile.Passe, rngPlayer);
            technique = DeriveKeeperOutfieldStat(player.Overall, profile.Tecnica, rngPlayer);
            defense = DeriveKeeperOutfieldStat(player.Overall, profile.Defesa, rngPlayer);
            strength = DeriveKeeperOutfieldStat(player.Overall, profile.Forca, rngPlayer);
            stamina = DeriveKeeperOutfieldStat(player.Overall, profile.Resistencia, rngPlayer);
        }
        else
        {
            velocity = DeriveOutfieldStat(player.Overall, profile.Velocidade, rngPlayer);
            finishing = DeriveOutfieldStat(player.Overall, profile.Finalizacao, rngPlayer);
            passing = DeriveOutfieldStat(player.Overall, profile.Passe, rngPlayer);
            technique = DeriveOutfieldStat(player.Overall, profile.Tecnica, rngPlayer);
            defense = DeriveOutfieldStat(player.Overall, profile.Defesa, rngPlayer);
            strength = DeriveOutfieldStat(player.Overall, profile.Forca, rngPlayer);
            stamina = DeriveOutfieldStat(player.Overall, profile.Resistencia, rngPlayer);
            // Outfield players always get a low Goalkeeping value between 15 and 25.
            goalkeeping = rngPlayer.NextIntInclusive(15, 25);
        }

        // Potential depends on age. With Overall 70, age 21 gives 72–84, age 25 gives 70–74, and
        // age 28 or over stays at 70. The result is capped at 99.
        int potential = player.Age switch
        {
            <= 23 => Math.Min(99, player.Overall + rngPlayer.NextIntInclusive(2, 14)),
            <= 27 => Math.Min(99, player.Overall + rngPlayer.NextIntInclusive(0, 4)),
            _ => player.Overall
        };
        // Club players get 1–3 seasons. The count is stored as ContractEndSeason as-is, and
        // Math.Max keeps the value passed to the market formula at least 1.
        int contractSeasons = isFreeAgent ? 1 : 1 + rngPlayer.NextIntInclusive(0, 2);
        long marketValue = FinancialEngine.CalculateMarketValue(
            player.Overall, player.Age, potential, Math.Max(1, contractSeasons));
        long monthlySalary = FinancialEngine.CalculateMonthlySalary(
            player.Overall, player.Age, isPlayerControlled, difficulty);

        return new PlayerEntity
        {
            Id = player.Id,
            Name = player.Name,
            FullName = string.IsNullOrWhiteSpace(player.FullName) ? player.Name : player.FullName,
            Age = player.Age,
            HeightCm = player.HeightCm,
            PreferredFoot = player.PreferredFoot,
            PrimaryPosition = player.Position,
            SecondaryPositions = string.Empty,
            Velocity = velocity,
            Finishing = finishing,
            Passing = passing,
            Technique = technique,
            Defense = defense,
            Strength = strength,
            Stamina = stamina,
            Goalkeeping = goalkeeping,
            Overall = player.Overall,
            Potential = potential,
            Energy = 100.0,
            Morale = 50.0,
            InjuryRounds = 0,
            YellowCardsAccumulated = 0,
            SuspendedRounds = 0,
            IsRetired = false,
            ClubId = isFreeAgent ? null : player.ClubId,
            MonthlySalary = monthlySalary,
            ContractEndSeason = contractSeasons,
            MarketValue = marketValue,
            IsListedForSale = false,
            LineupSlot = null
        };
    }

    /// <summary>Atributo de linha a partir do Overall, conforme o peso do atributo na posição.</summary>
    private static int DeriveOutfieldStat(int overall, double weight, Xoshiro256StarStar rng)
    {
        // Heavier weights keep the stat near Overall. With Overall 70: weight 0.25 gives 67–75,
        // 0.15 gives 63–73, 0.05 gives 54–66, and 0 gives 44–58.
        if (weight >= 0.2)
            return ClampAttr(overall + rng.NextIntInclusive(-3, 5));
        if (weight >= 0.1)
            return ClampAttr(overall + rng.NextIntInclusive(-7, 3));
        if (weight > 0.0)
            return ClampAttr(overall - rng.NextIntInclusive(4, 16));
        return ClampAttr(overall - rng.NextIntInclusive(12, 26));
    }

    /// <summary>Atributo de linha de um goleiro, bem abaixo do Overall.</summary>
    private static int DeriveKeeperOutfieldStat(int overall, double weight, Xoshiro256StarStar rng)
    {
        // With Overall 70, a weight of 0.08 or more gives 56–66, and anything lower gives 36–52.
        if (weight >= 0.08)
            return ClampAttr(overall - rng.NextIntInclusive(4, 14));
        return ClampAttr(overall - rng.NextIntInclusive(18, 34));
    }

    /// <summary>
    /// Every derived attribute passes through here. For example, 20 − 26 = −6 is raised to 15, and
    /// anything above 99 is cut to 99.
    /// </summary>
    private static int ClampAttr(int value) => Math.Clamp(value, 15, 99);

    /// <summary>Resultado da inicialização do elenco: entidades + taker ids.</summary>
    public sealed record InitializedClubSquad(
        IReadOnlyList<PlayerEntity> Players,
        int? PenaltyTakerId,
        int? FreeKickTakerId,
        int? CornerTakerId
    );
}
