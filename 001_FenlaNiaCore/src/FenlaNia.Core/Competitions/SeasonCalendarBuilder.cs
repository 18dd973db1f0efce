/*
 * Builds a season calendar that interleaves cup rounds with league rounds. Build gets the number
 * of cup rounds from the cup team count, picks which calendar rounds go to the cup (fixed tables
 * for a 38-round league, otherwise even spacing), then gives the remaining calendar rounds to
 * league rounds 1..N in order. The resulting plan maps each league round to its calendar round and
 * lists the cup rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenlaNia.Core.Competitions;

/// <summary>
/// Calendário numérico da temporada: rodadas 1..N;
/// rodadas de copa são slots virtuais (sem partidas de liga); demais = rodadas de liga em ordem crescente.
/// </summary>
public static class SeasonCalendarBuilder
{
    private static readonly int[] FiveRoundCupSlots = [4, 10, 18, 28, 36];
    private static readonly int[] FourRoundCupSlots = [4, 12, 22, 32];
    private static readonly int[] ThreeRoundCupSlots = [6, 18, 30];
    private static readonly int[] TwoRoundCupSlots = [10, 26];
    private static readonly int[] OneRoundCupSlots = [20];

    /// <summary>
    /// Monta o plano do calendário com slots de copa espalhados antes, durante e perto do fim da temporada.
    /// </summary>
    public static SeasonCalendarPlan Build(int leagueRoundsCount, int cupTeamsCount)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(leagueRoundsCount, 1);

        // Fewer than 2 cup teams gives 0 cup rounds, so the calendar equals the league rounds and
        // the mapping is identity.
        var cupRoundsCount = CalculateCupRoundsCount(cupTeamsCount);
        var totalRounds = leagueRoundsCount + cupRoundsCount;
        var cupCalendarRounds = ResolveCupCalendarRounds(leagueRoundsCount, cupRoundsCount, totalRounds);
        var cupSet = cupCalendarRounds.ToHashSet();

        var mapping = new Dictionary<int, int>(leagueRoundsCount);
        var leagueRound = 1;
        // Example: 38 league rounds with cup slots [4, 12, 22, 32] gives 42 rounds; calendar
        // rounds 1–3 hold league rounds 1–3, round 4 is skipped, so league round 4 lands on
        // calendar round 5.
        for (var round = 1; round <= totalRounds; round++)
        {
            if (cupSet.Contains(round))
            {
                continue;
            }

            mapping[leagueRound] = round;
            leagueRound++;
        }

        return new SeasonCalendarPlan(
            TotalRounds: totalRounds,
            LeagueRoundsCount: leagueRoundsCount,
            CupRoundsCount: cupRoundsCount,
            LeagueToCalendarRound: mapping,
            CupCalendarRounds: cupCalendarRounds);
    }

    /// <summary>
    /// Log2(N) para N ≥ 2; 0 quando não há copa.
    /// </summary>
    public static int CalculateCupRoundsCount(int cupTeamsCount)
    {
        if (cupTeamsCount < 2)
        {
            return 0;
        }

        if ((cupTeamsCount & (cupTeamsCount - 1)) != 0)
        {
            throw new ArgumentException("Quantidade de clubes da Copa deve ser potência de 2.", nameof(cupTeamsCount));
        }

        // For a power of two, the trailing zero count equals log2, e.g. 32 gives 5 rounds.
        return System.Numerics.BitOperations.TrailingZeroCount((uint)cupTeamsCount);
    }

    private static IReadOnlyList<int> ResolveCupCalendarRounds(int leagueRoundsCount, int cupRoundsCount, int totalRounds)
    {
        if (cupRoundsCount == 0)
        {
            return [];
        }

        // The hand-placed slot tables apply only to a 38-round league; other lengths use even
        // spacing.
        if (leagueRoundsCount == 38)
        {
            return cupRoundsCount switch
            {
                5 => FiveRoundCupSlots,
                4 => FourRoundCupSlots,
                3 => ThreeRoundCupSlots,
                2 => TwoRoundCupSlots,
                1 => OneRoundCupSlots,
                _ => SpaceEvenly(cupRoundsCount, totalRounds)
            };
        }

        return SpaceEvenly(cupRoundsCount, totalRounds);
    }

    private static IReadOnlyList<int> SpaceEvenly(int cupRoundsCount, int totalRounds)
    {
        var slots = new List<int>(cupRoundsCount);
        for (var i = 1; i <= cupRoundsCount; i++)
        {
            // Example: 20 league rounds and 3 cup rounds give 23 total, step 5.75; 5.75, 11.5 and
            // 17.25 round to slots 6, 12 and 17.
            var slot = (int)Math.Round(i * (totalRounds / (double)(cupRoundsCount + 1)), MidpointRounding.AwayFromZero);
            // The clamp keeps a slot from landing on the last round whenever there is more than
            // one round.
            slot = Math.Clamp(slot, 1, Math.Max(1, totalRounds - 1));

            // A duplicate slot is pushed forward until it is free, stopping at totalRounds.
            while (slots.Contains(slot) && slot < totalRounds)
            {
                slot++;
            }

            slots.Add(slot);
        }

        // Sorting keeps the cup rounds in ascending order after any forward moves.
        slots.Sort();
        return slots;
    }
}

/// <summary>
/// Plano do calendário com mapeamento rodada de liga → rodada global.
/// </summary>
public sealed record SeasonCalendarPlan(
    int TotalRounds,
    int LeagueRoundsCount,
    int CupRoundsCount,
    IReadOnlyDictionary<int, int> LeagueToCalendarRound,
    IReadOnlyList<int> CupCalendarRounds);
