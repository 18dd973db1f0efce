using System;
using System.Collections.Generic;
using System.Linq;

namespace FenlaNia.Core.Competitions;

/// <summary>
/// Tabela pontos corridos ida e volta via round-robin circular.
/// Determinístico; mando alternado na ida e refletido na volta.
/// Seed opcional embaralha a ordem dos clubes antes do rodízio (confrontos/mando sorteados).
/// </summary>
public static class ScheduleGenerator
{
    /// <summary>
    /// Gera 2*(N-1) rodadas com N/2 partidas cada; sem seed usa a ordem informada.
    /// </summary>
    public static IReadOnlyList<ScheduledFixture> GenerateDoubleRoundRobin(
        IReadOnlyList<int> clubIds,
        ulong? seed = null)
    {
        ArgumentNullException.ThrowIfNull(clubIds);

        if (clubIds.Count < 2 || (clubIds.Count % 2) != 0)
        {
            throw new ArgumentException("O número de clubes deve ser par e maior ou igual a 2.", nameof(clubIds));
        }

        var ring = clubIds.ToArray();
        // Duplicates are rejected before any shuffle, since the rotation assumes distinct ids.
        if (ring.Distinct().Count() != ring.Length)
        {
            throw new ArgumentException("A lista de clubes não pode conter IDs duplicados.", nameof(clubIds));
        }

        // Without a seed the caller's order is used unchanged, so the same list always gives the
        // same table.
        if (seed is not null)
        {
            ShuffleDeterministic(ring, seed.Value);
        }

        var n = ring.Length;
        var firstHalf = n - 1;
        var half = n / 2;

        var firstLeg = new List<ScheduledFixture>(firstHalf * half);
        // Circle method: the last club stays fixed while the first n-1 rotate one place per round.
        // E.g. 4 clubs give 3 first-leg rounds of 2 matches.
        var fixedPosition = ring[n - 1];

        for (var roundIndex = 0; roundIndex < firstHalf; roundIndex++)
        {
            var roundNumber = roundIndex + 1;
            var rotating0 = ring[roundIndex];

            // The fixed club alternates home and away from round to round in the first leg.
            if (roundIndex % 2 == 0)
            {
                firstLeg.Add(new ScheduledFixture(roundNumber, HomeClubId: rotating0, AwayClubId: fixedPosition));
            }
            else
            {
                firstLeg.Add(new ScheduledFixture(roundNumber, HomeClubId: fixedPosition, AwayClubId: rotating0));
            }

            for (var k = 1; k < half; k++)
            {
                // Pairs clubs k places either side of the round's pivot, modulo n-1, so each pair
                // meets exactly once in the first leg.
                var clubA = ring[(roundIndex + k) % firstHalf];
                var clubB = ring[(roundIndex + firstHalf - k) % firstHalf];

                // The home side alternates with k, spreading home games across the table.
                if (k % 2 == 1)
                {
                    firstLeg.Add(new ScheduledFixture(roundNumber, HomeClubId: clubB, AwayClubId: clubA));
                }
                else
                {
                    firstLeg.Add(new ScheduledFixture(roundNumber, HomeClubId: clubA, AwayClubId: clubB));
                }
            }
        }

        var all = new List<ScheduledFixture>(firstLeg.Count * 2);
        all.AddRange(firstLeg);

        // The return leg repeats the first leg in the same order with home and away swapped,
        // numbered from n onward; e.g. 20 clubs give return rounds 20..38.
        foreach (var first in firstLeg)
        {
            all.Add(new ScheduledFixture(
                RoundNumber: first.RoundNumber + firstHalf,
                HomeClubId: first.AwayClubId,
                AwayClubId: first.HomeClubId));
        }

        return all;
    }

    /// <summary>
    /// Embaralha clubes com RNG próprio (sem consumir o MatchSeed do motor); mesmo seed → mesma ordem.
    /// </summary>
    private static void ShuffleDeterministic(int[] items, ulong seed)
    {
        var rng = new Squads.DeterministicRng(seed);
        for (var i = items.Length - 1; i > 0; i--)
        {
            var j = rng.Next(0, i);
            (items[i], items[j]) = (items[j], items[i]);
        }
    }
}
