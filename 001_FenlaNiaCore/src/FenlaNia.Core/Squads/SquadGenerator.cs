using FenlaNia.Core.Packs;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.Squads;

/// <summary>
/// Gera o elenco de cada clube. Respeita os jogadores reais do pacote (nunca troca nem some com
/// nenhum deles) e só preenche as lacunas até as cotas com jogadores gerados. Tudo é derivado
/// sob demanda de uma seed de carreira fixa.
/// </summary>
public sealed class SquadGenerator
{
    /// <summary>
    /// Starting ids for free agents sit above every club's id range of the form club.Id * 100 +
    /// slot.
    /// </summary>
    public const int DefaultInitialFreeAgentsCount = 46;
    private const int DefaultFreeAgentStartId = 10001;
    private const ulong FreeAgentsDomainTag = 0x465245454147454EUL; // ASCII "FREEAGEN" em uint64 big-endian.
    /// <summary>
    /// Bound on how far a generated player's overall may sit from the club target, in either
    /// direction.
    /// </summary>
    private const int MaxOffset = 6;

    /// <summary>Seed raiz da carreira; toda a geração do mundo deriva dela.</summary>
    public ulong CareerSeed { get; }

    public SquadGenerator(ulong careerSeed)
    {
        CareerSeed = careerSeed;
    }

    /// <summary>Gera o elenco de todos os clubes do pacote, indexado por id do clube.</summary>
    public IReadOnlyDictionary<int, IReadOnlyList<Player>> GenerateAll(ClubPack pack)
    {
        // Pack players are matched to clubs by ClubId, and those with no matching club are
        // ignored. Duplicate club ids make ToDictionary throw.
        return pack.Clubs.ToDictionary(
            c => c.Id,
            c => Generate(c, pack.Players.Where(p => p.ClubId == c.Id).ToList()));
    }

    /// <summary>
    /// Gera a leva inicial de jogadores livres de carreira. O nível de referência é baseado na
    /// média dos overalls alvo do pacote, com fallback num nível padrão quando não há clubes.
    /// </summary>
    public IReadOnlyList<Player> GenerateFreeAgents(
        ClubPack pack,
        int count = DefaultInitialFreeAgentsCount)
    {
        ArgumentNullException.ThrowIfNull(pack);

        // Levels are rounded away from zero. For example, an average of 70.5 gives 71. With no
        // clubs the level falls back to 67.
        var referenceSquadLevel = pack.Clubs.Count > 0
            ? (int)Math.Round(pack.Clubs.Average(c => c.TargetSquadLevel), MidpointRounding.AwayFromZero)
            : 67;

        // This stays above the highest club's id range. With a max club id of 150 it gives 15101,
        // while small ids keep the 10001 floor.
        var startId = pack.Clubs.Count == 0
            ? DefaultFreeAgentStartId
            : Math.Max(
                DefaultFreeAgentStartId,
                (pack.Clubs.Max(c => c.Id) + 1) * 100 + 1);

        return GenerateFreeAgents(referenceSquadLevel, count, startId);
    }

    /// <summary>
    /// Gera jogadores livres fora de elenco: mais novos, mais baratos e um pouco mais fracos que
    /// a média dos clubes, com variação estável por seed e ids fora da faixa dos clubes.
    /// </summary>
    public IReadOnlyList<Player> GenerateFreeAgents(
        int referenceSquadLevel = 67,
        int count = DefaultInitialFreeAgentsCount,
        int startId = DefaultFreeAgentStartId)
    {
        // Invalid arguments are rejected before anything is drawn. A count of zero returns empty
        // without creating a generator.
        if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), count, "Quantidade de jogadores livres não pode ser negativa.");
        if (startId <= 0) throw new ArgumentOutOfRangeException(nameof(startId), startId, "Id inicial deve ser positivo.");
        if (count == 0) return Array.Empty<Player>();

        // Keeps the reference level in 50..85 whatever the pack average is.
        var clampedReferenceSquadLevel = Math.Clamp(referenceSquadLevel, 50, 85);
        // The count is part of the sub-seed, so changing it reshuffles every free agent rather
        // than just appending more.
        var marketSubSeed = SeedDerivation.DeriveSubSeed(CareerSeed, FreeAgentsDomainTag, (ulong)count);
        var rng = new Xoshiro256StarStar(marketSubSeed);

        // Positions are drawn first from the same stream. Reordering these draws changes every
        // player generated after them.
        var positions = BuildFreeAgentPositions(count, rng);
        // These sets span the whole batch, so names are unique only within this call, ignoring
        // case.
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var usedFirstNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var usedIsolatedFirstWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var players = new List<Player>(count);

        for (var i = 0; i < count; i++)
        {
            var position = positions[i];
            var (minHeight, maxHeight) = SquadComposition.HeightRange(position);
            // Averaging two rolls pulls heights toward the middle of the range. For example, 170
            // and 191 give 180 because integer division truncates.
            var heightCm = (rng.NextIntInclusive(minHeight, maxHeight) + rng.NextIntInclusive(minHeight, maxHeight)) / 2;
            var preferredFoot = SquadComposition.RollPreferredFoot(position, rng.NextInt(0, 100));
            var age = RollFreeAgentAge(position, rng);
            var overall = RollFreeAgentOverall(clampedReferenceSquadLevel, rng);

            var (displayName, fullName) = BrazilianNameGenerator.ResolveUniqueYouthName(
                heightCm,
                usedNames,
                usedFirstNames,
                usedIsolatedFirstWords,
                rng);

            // Free agents have ClubId 0 and consecutive ids from startId.
            players.Add(new Player(
                Id: startId + i,
                ClubId: 0,
                Name: displayName,
                Position: position,
                Age: age,
                HeightCm: heightCm,
                Overall: overall,
                IsFromPack: false,
                PreferredFoot: preferredFoot,
                FullName: fullName));
        }

        return players;
    }

    /// <summary>Gera o elenco integral de um clube (determinístico para a mesma seed + id).</summary>
    public IReadOnlyList<Player> Generate(ClubDefinition club, IReadOnlyList<PlayerDefinition> realPlayers)
    {
        // A pack with more real players in a position than its quota is rejected, because real
        // players are never dropped.
        foreach (var group in realPlayers.GroupBy(p => p.Position))
        {
            var quota = SquadComposition.Quota[group.Key];
            if (group.Count() > quota)
                throw new InvalidDataException(
                    $"players.json: clube {club.Id} tem {group.Count()} jogadores em {group.Key} (máximo {quota}).");
        }

        // The seed mixes in the club id, so each squad is the same no matter which other clubs are
        // generated or in what order.
        var rng = new DeterministicRng(DeterministicRng.Mix(CareerSeed, (ulong)club.Id));

        // 1) Um slot por vaga do elenco-tipo, na ordem GK → CB → FB → DM → CM → AM → W → FW.
        var slots = BuildSlots(club, rng);

        // 2) Sobrepõe, por posição, os jogadores reais nos primeiros slots dessa posição.
        var merged = new List<(Player Player, BrazilianNameCandidate? Generated)>(SquadComposition.SquadSize);
        // This walks positions in the same order as BuildSlots. Final ids depend on the resulting
        // index, so the order must stay aligned.
        foreach (var position in SquadComposition.Quota.Keys)
        {
            var realOnes = realPlayers.Where(p => p.Position == position).ToList();
            var generatedSlots = slots.Where(s => s.Player.Position == position).ToList();
            for (var k = 0; k < generatedSlots.Count; k++)
            {
                var (player, generated) = generatedSlots[k];
                // Real players take the first slots of their position, in pack order. Missing age,
                // height or foot come from the slot. A missing overall uses the club target
                // without an offset.
                if (k < realOnes.Count)
                {
                    var real = realOnes[k];
                    var name = real.Name.Trim();
                    var fullName = string.IsNullOrWhiteSpace(real.FullName) ? name : real.FullName!.Trim();
                    merged.Add((new Player(
                        Id: 0,
                        ClubId: club.Id,
                        Name: name,
                        Position: position,
                        Age: real.Age ?? player.Age,
                        HeightCm: real.HeightCm ?? player.HeightCm,
                        Overall: real.Overall ?? club.TargetSquadLevel,
                        IsFromPack: true,
                        PreferredFoot: real.PreferredFoot ?? player.PreferredFoot,
                        FullName: fullName), null));
                }
                else
                {
                    merged.Add((player, generated));
                }
            }
        }

        // 3) Anti-duplicata de nome exibido no elenco completo (reais + novos): os nomes reais são
        //    reservados primeiro; um nome novo repetido tenta um composto alternativo, depois novos
        //    sorteios e, sem alternativa, recebe um sufixo numérico.
        var usedDisplayNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var usedFirstWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var usedIsolatedFirstWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Real names are reserved before any generated name is checked, so a real player is never
        // renamed.
        foreach (var (player, _) in merged.Where(m => m.Player.IsFromPack))
        {
            usedDisplayNames.Add(player.Name);
            var firstWord = BrazilianNameGenerator.ExtractFirstWord(player.Name);
            if (!string.IsNullOrEmpty(firstWord))
            {
                usedFirstWords.Add(firstWord);
                // A single-word real name reserves its first word outright. No generated player
                // may then use that first word.
                if (!player.Name.Contains(' '))
                    usedIsolatedFirstWords.Add(firstWord);
            }
            var fullNameFirstWord = BrazilianNameGenerator.ExtractFirstWord(player.FullName);
            if (!string.IsNullOrEmpty(fullNameFirstWord))
                usedFirstWords.Add(fullNameFirstWord);
        }

        // Rng de desempate separado do ordenamento das posições: desfechos do anti-duplicata só
        // mudam o próprio elenco, sem reembaralhar os demais jogadores de slot novo do clube.
        var disambigSeed = DeterministicRng.Mix(CareerSeed ^ 0xA5A5A5A5UL, (ulong)club.Id);
        // A zero seed is never handed to the generator; a fixed constant replaces it. The same
        // rule applies to the name seeds in BuildSlots.
        var disambigRng = new Xoshiro256StarStar(disambigSeed == 0 ? 0x9E3779B97F4A7C15UL : disambigSeed);

        var final = new List<Player>(merged.Count);
        var pendingSoloStarter = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < merged.Count; i++)
        {
            var (player, generated) = merged[i];
            if (player.IsFromPack || generated is null)
            {
                // Ids are club.Id * 100 + index + 1. For example, club 7 at index 0 gets 701.
                final.Add(player with { Id = club.Id * 100 + i + 1 });
                continue;
            }

            var displayName = generated.DisplayName;
            var fullName = generated.FullName;
            var firstWord = generated.FirstWord;
            var isSoloStarter = generated.Pattern == BrazilianNamePattern.OnlyFirstName;

            // A clash occurs when the display name is taken, when a first-name-only candidate
            // reuses any known first word, or when the first word is reserved by a single-word
            // real name.
            if (usedDisplayNames.Contains(displayName)
                || (isSoloStarter && usedFirstWords.Contains(firstWord))
                || usedIsolatedFirstWords.Contains(firstWord))
            {
                var resolvedInPlace = false;

                // Mantém o primeiro nome com um composto alternativo livre, desde que esse primeiro
                // nome não esteja reservado por um jogador isolado; senão, sorteia outro nome.
                if (!usedIsolatedFirstWords.Contains(firstWord))
                {
                    foreach (var fallback in generated.GetCompoundFallbacks())
                    {
                        if (usedDisplayNames.Contains(fallback)) continue;
                        displayName = fallback;
                        // Virar composto tira o jogador da lista de isolados.
                        isSoloStarter = false;
                        resolvedInPlace = true;
                        break;
                    }
                }

                if (!resolvedInPlace)
                {
                    // Redraws use disambigRng. The number of draws spent here shifts every later
                    // redraw in this club's squad.
                    for (var attempt = 0; attempt < 24; attempt++)
                    {
                        var re = BrazilianNameGenerator.GenerateCandidate(player.HeightCm, disambigRng);
                        if (usedIsolatedFirstWords.Contains(re.FirstWord)) continue;

                        var reSolo = re.Pattern == BrazilianNamePattern.OnlyFirstName;
                        if (!usedDisplayNames.Contains(re.DisplayName)
                            && (!reSolo || !usedFirstWords.Contains(re.FirstWord)))
                        {
                            displayName = re.DisplayName;
                            fullName = re.FullName;
                            firstWord = re.FirstWord;
                            isSoloStarter = reSolo;
                            // The stored candidate is replaced so a later upgrade of this slot
                            // uses the new candidate's compound fallbacks.
                            merged[i] = (player, re);
                            resolvedInPlace = true;
                            break;
                        }

                        foreach (var fallback in re.GetCompoundFallbacks())
                        {
                            if (usedDisplayNames.Contains(fallback)) continue;
                            displayName = fallback;
                            fullName = re.FullName;
                            firstWord = re.FirstWord;
                            isSoloStarter = false;
                            resolvedInPlace = true;
                            break;
                        }

                        if (resolvedInPlace) break;
                    }

                    // The last resort appends a counter starting at 2 to first word and first
                    // surname, raising it until the name is free.
                    if (!resolvedInPlace)
                    {
                        var number = 2;
                        var fb = $"{generated.FirstWord} {generated.LastName1} {number}";
                        while (usedDisplayNames.Contains(fb))
                            fb = $"{generated.FirstWord} {generated.LastName1} {++number}";
                        displayName = fb;
                        isSoloStarter = false;
                    }
                }
            }

            // Antes de registrar o nome: se um jogador anterior ficou isolado com este mesmo primeiro
            // nome, ele passa a um nome composto (ou numerado, sem alternativa).
            if (pendingSoloStarter.TryGetValue(firstWord, out var earlierSoloIndex))
            {
                // final[i] always matches merged[i], because exactly one player is added per
                // index. That lets the earlier index be edited in place.
                UpgradeIsolatedPlayerToCompound(final, merged, earlierSoloIndex, usedDisplayNames, disambigRng);
                pendingSoloStarter.Remove(firstWord);
            }

            usedDisplayNames.Add(displayName);
            usedFirstWords.Add(firstWord);
            // The first word of the chosen name is reserved too, since a fallback may not start
            // with the candidate's first word.
            var newFirstWord = BrazilianNameGenerator.ExtractFirstWord(displayName);
            if (!string.IsNullOrEmpty(newFirstWord))
                usedFirstWords.Add(newFirstWord);
            // Only generated first-name-only players wait here to be upgraded if the same first
            // word appears later.
            if (isSoloStarter)
                pendingSoloStarter[firstWord] = i;

            final.Add(player with { Id = club.Id * 100 + i + 1, Name = displayName, FullName = fullName });
        }

        return final;
    }

    /// <summary>
    /// Gives an earlier first-name-only player a compound or numbered name. Its id and full name
    /// are kept.
    /// </summary>
    private static void UpgradeIsolatedPlayerToCompound(
        List<Player> final,
        List<(Player Player, BrazilianNameCandidate? Generated)> merged,
        int index,
        HashSet<string> usedDisplayNames,
        Xoshiro256StarStar disambigRng)
    {
        var existing = final[index];
        var generated = merged[index].Generated;
        if (generated is null) return;

        // The old name is released first, because Add is used both to test whether a fallback is
        // free and to reserve it.
        usedDisplayNames.Remove(existing.Name);

        foreach (var fallback in generated.GetCompoundFallbacks())
        {
            if (usedDisplayNames.Add(fallback))
            {
                final[index] = existing with { Name = fallback };
                return;
            }
        }

        var number = 2;
        var fb = $"{generated.FirstWord} {generated.LastName1} {number}";
        while (!usedDisplayNames.Add(fb))
            fb = $"{generated.FirstWord} {generated.LastName1} {++number}";
        final[index] = existing with { Name = fb };
    }

    /// <summary>
    /// Um slot por vaga do elenco-tipo, na ordem GK → CB → FB → DM → CM → AM → W → FW. Cada slot
    /// nasce com o seu nome já gerado (sorteado por altura), para o anti-duplicata da mesclagem
    /// poder recorrer às alternativas do mesmo candidato.
    /// </summary>
    private static List<(Player Player, BrazilianNameCandidate Generated)> BuildSlots(ClubDefinition club, DeterministicRng rng)
    {
        var slots = new List<(Player, BrazilianNameCandidate)>(SquadComposition.SquadSize);
        var offsets = new List<int>(SquadComposition.SquadSize);
        foreach (var (position, quota) in SquadComposition.Quota)
        {
            var (minHeight, maxHeight) = SquadComposition.HeightRange(position);
            for (var k = 0; k < quota; k++)
            {
                // A sum of two draws clusters ages in the middle of the range. Goalkeepers get a
                // third draw, so they are older on average.
                var age = 18 + rng.Next(0, 8) + rng.Next(0, 8) + (position == Position.GOL ? rng.Next(0, 3) : 0);
                var height = (rng.Next(minHeight, maxHeight) + rng.Next(minHeight, maxHeight)) / 2;
                var foot = SquadComposition.RollPreferredFoot(position, rng.Next(0, 99));
                // Each name gets its own generator, so the main stream spends exactly one draw per
                // name whatever the name generator consumes.
                var nameSeed = rng.NextULong();
                var nameRng = new Xoshiro256StarStar(nameSeed == 0 ? 0x9E3779B97F4A7C15UL : nameSeed);
                var generated = BrazilianNameGenerator.GenerateCandidate(height, nameRng);
                // Every slot draws in a fixed order: age, height, foot, name seed, offset.
                // Changing that order changes all later slots.
                offsets.Add(rng.Next(-MaxOffset, MaxOffset));

                var player = new Player(0, club.Id, generated.DisplayName, position, age, height, 0, false, foot, generated.FullName);
                slots.Add((player, generated));
            }
        }

        // Centraliza o nível do clube na média alvo exata: empurra os desvios até a soma dar zero.
        var delta = -offsets.Sum();
        var i = 0;
        // Offsets move by 1 in round-robin while staying within MaxOffset, until they sum to zero.
        // For example, 3, -1, 4 (sum 6) becomes 1, -3, 2. This always ends because there is room
        // toward zero.
        while (delta != 0)
        {
            var direction = Math.Sign(delta);
            if (Math.Abs(offsets[i] + direction) <= MaxOffset)
            {
                offsets[i] += direction;
                delta -= direction;
            }
            i = (i + 1) % offsets.Count;
        }

        for (var k = 0; k < slots.Count; k++)
        {
            var (player, generated) = slots[k];
            // Overall is the target plus the offset with no clamp, so the squad average equals
            // TargetSquadLevel exactly.
            slots[k] = (player with { Overall = club.TargetSquadLevel + offsets[k] }, generated);
        }

        return slots;
    }

    /// <summary>
    /// Each cycle lists every position once, then the extra copies each quota needs. Any count of
    /// at least the number of positions therefore covers every position.
    /// </summary>
    private static List<Position> BuildFreeAgentPositions(int count, Xoshiro256StarStar rng)
    {
        var positionsPerCycle = new List<Position>(SquadComposition.SquadSize);
        foreach (var position in SquadComposition.Quota.Keys)
            positionsPerCycle.Add(position);
        foreach (var (position, quota) in SquadComposition.Quota)
        {
            for (var i = 1; i < quota; i++)
                positionsPerCycle.Add(position);
        }

        var positions = new List<Position>(count);
        for (var i = 0; i < count; i++)
            positions.Add(positionsPerCycle[i % positionsPerCycle.Count]);

        // Shuffles the order with the same stream, back to front.
        for (var i = positions.Count - 1; i > 0; i--)
        {
            var j = rng.NextInt(0, i + 1);
            (positions[i], positions[j]) = (positions[j], positions[i]);
        }

        return positions;
    }

    private static int RollFreeAgentAge(Position position, Xoshiro256StarStar rng)
    {
        // Out of 100 roll values: 48 give 29–33, 30 give 34–36 (goalkeepers 37), 15 give 24–28 and
        // 7 give 19–23.
        var roll = rng.NextInt(0, 100);
        if (roll < 48)
            return rng.NextIntInclusive(29, 33);
        if (roll < 78)
            return rng.NextIntInclusive(34, position == Position.GOL ? 37 : 36);
        if (roll < 93)
            return rng.NextIntInclusive(24, 28);
        return rng.NextIntInclusive(19, 23);
    }

    /// <summary>
    /// Out of 100 rolls: 45 give 8–13 below baseline, 35 give 4–7 below, 15 give 0–3 below and 5
    /// give 1–5 above. With 67 that spans 54–72.
    /// </summary>
    private static int RollFreeAgentOverall(int baselineOverall, Xoshiro256StarStar rng)
    {
        var roll = rng.NextInt(0, 100);
        var overall = roll switch
        {
            < 45 => baselineOverall - rng.NextIntInclusive(8, 13),
            < 80 => baselineOverall - rng.NextIntInclusive(4, 7),
            < 95 => baselineOverall - rng.NextIntInclusive(0, 3),
            _ => baselineOverall + rng.NextIntInclusive(1, 5)
        };
        // The final clamp keeps every free agent within 45..82 whatever the baseline is.
        return Math.Clamp(overall, 45, 82);
    }

}
