/*
 * Enumerates four career stages, from pre-season through to finished.
 */
namespace FenlaNia.Core.Competitions;

public static class StandingsCalculator
{
    /// <summary>
    /// Id-only overload. It generates names as "Clube {id}", so the final name fallback compares
    /// those strings ordinally: "Clube 10" sorts before "Clube 9".
    /// </summary>
    public static IReadOnlyList<StandingsEntry> Calculate(
        IReadOnlyList<int> clubIds,
        IReadOnlyList<PlayedMatchResult> matches,
        int formWindow = 5)
    {
        ArgumentNullException.ThrowIfNull(clubIds);
        var clubs = clubIds.Select(id => new StandingsClub(id, $"Clube {id}")).ToList();
        return Calculate(clubs, matches, formWindow);
    }

    public static IReadOnlyList<StandingsEntry> Calculate(
        IReadOnlyList<StandingsClub> clubs,
        IReadOnlyList<PlayedMatchResult> matches,
        int formWindow = 5)
    {
        ArgumentNullException.ThrowIfNull(clubs);
        ArgumentNullException.ThrowIfNull(matches);
        // A window of 0 is allowed and leaves every RecentForm empty.
        if (formWindow < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(formWindow), formWindow, "Janela de forma não pode ser negativa.");
        }

        var accumulators = new Dictionary<int, ClubAccumulator>(clubs.Count);
        foreach (var club in clubs)
        {
            // Duplicate ids are rejected before any match is read, so every later lookup by id
            // hits exactly one accumulator.
            if (!accumulators.TryAdd(club.ClubId, new ClubAccumulator(club.ClubId, club.ClubName)))
            {
                throw new ArgumentException($"Clube duplicado na tabela (Id={club.ClubId}).", nameof(clubs));
            }
        }

        foreach (var match in matches)
        {
            // Validation runs before recording, so the indexer lookups below cannot miss. A bad
            // match throws partway through the loop, and nothing is returned.
            ValidateMatch(match, accumulators);
            // Each match is recorded once per side with the goals swapped. A 2–1 home win gives
            // the home club GF 2, GA 1 and a Win, and the away club GF 1, GA 2 and a Loss.
            accumulators[match.HomeClubId].Record(match.HomeGoals, match.AwayGoals, formWindow);
            accumulators[match.AwayClubId].Record(match.AwayGoals, match.HomeGoals, formWindow);
        }

        // The full match list is passed again because head-to-head tie-breaks re-read it.
        var sorted = SortWithTieBreakers(accumulators.Values.ToList(), matches);

        var entries = new List<StandingsEntry>(sorted.Count);
        for (var i = 0; i < sorted.Count; i++)
        {
            var acc = sorted[i];
            // Queue.ToArray yields the form oldest first, so the last element is the most recent
            // match.
            entries.Add(new StandingsEntry(
                Position: i + 1,
                ClubId: acc.ClubId,
                ClubName: acc.ClubName,
                Played: acc.Played,
                Wins: acc.Wins,
                Draws: acc.Draws,
                Losses: acc.Losses,
                GoalsFor: acc.GoalsFor,
                GoalsAgainst: acc.GoalsAgainst,
                GoalDifference: acc.GoalDifference,
                Points: acc.Points,
                RecentForm: acc.Form.ToArray()));
        }

        return entries;
    }

    /// <summary>
    /// Clubs share a group only when all four values are equal. Groups come out best first, and any
    /// group with more than one club goes to head-to-head resolution.
    /// </summary>
    private static List<ClubAccumulator> SortWithTieBreakers(
        List<ClubAccumulator> items,
        IReadOnlyList<PlayedMatchResult> allMatches)
    {
        // Sort primary by Points, then Wins, then GoalDifference, then GoalsFor.
        var primarySorted = items
            .GroupBy(c => (c.Points, c.Wins, c.GoalDifference, c.GoalsFor))
            .OrderByDescending(g => g.Key.Points)
            .ThenByDescending(g => g.Key.Wins)
            .ThenByDescending(g => g.Key.GoalDifference)
            .ThenByDescending(g => g.Key.GoalsFor);

        var result = new List<ClubAccumulator>(items.Count);

        foreach (var group in primarySorted)
        {
            var tiedClubs = group.ToList();
            if (tiedClubs.Count == 1)
            {
                result.Add(tiedClubs[0]);
            }
            else
            {
                result.AddRange(ResolveHeadToHead(tiedClubs, allMatches));
            }
        }

        return result;
    }

    private static List<ClubAccumulator> ResolveHeadToHead(
        List<ClubAccumulator> tiedClubs,
        IReadOnlyList<PlayedMatchResult> allMatches)
    {
        var tiedIds = tiedClubs.Select(c => c.ClubId).ToHashSet();
        
        // Fresh accumulators hold only results between the tied clubs. Form is not tracked here
        // because the window passed is 0.
        var miniTable = tiedClubs.ToDictionary(
            c => c.ClubId,
            c => new ClubAccumulator(c.ClubId, c.ClubName));

        foreach (var match in allMatches)
        {
            // Only matches with both sides in the tied set count. If A and B are tied and A beat B
            // 1–0 and then drew with them, A has 4 mini-table points to B's 1 and ranks first.
            if (tiedIds.Contains(match.HomeClubId) && tiedIds.Contains(match.AwayClubId))
            {
                miniTable[match.HomeClubId].Record(match.HomeGoals, match.AwayGoals, 0);
                miniTable[match.AwayClubId].Record(match.AwayGoals, match.HomeGoals, 0);
            }
        }

        var subSorted = tiedClubs
            .GroupBy(c =>
            {
                var h2h = miniTable[c.ClubId];
                return (h2h.Points, h2h.Wins, h2h.GoalDifference, h2h.GoalsFor);
            })
            .OrderByDescending(g => g.Key.Points)
            .ThenByDescending(g => g.Key.Wins)
            .ThenByDescending(g => g.Key.GoalDifference)
            .ThenByDescending(g => g.Key.GoalsFor);

        var result = new List<ClubAccumulator>(tiedClubs.Count);

        foreach (var group in subSorted)
        {
            var subTied = group.ToList();
            if (subTied.Count == 1)
            {
                result.Add(subTied[0]);
            }
            else
            {
                // Recursion happens only on a strictly smaller subset, which guarantees
                // termination. If the whole set is still level, for example because none of them
                // met, it falls back to ordering by name.
                if (subTied.Count < tiedClubs.Count)
                {
                    result.AddRange(ResolveHeadToHead(subTied, allMatches));
                }
                else
                {
                    // Ordering by id after the case-insensitive name keeps clubs with identical
                    // names in a fixed order.
                    result.AddRange(subTied.OrderBy(c => c.ClubName, StringComparer.OrdinalIgnoreCase).ThenBy(c => c.ClubId));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Rejects self-matches, negative scores and clubs missing from the table.
    /// </summary>
    private static void ValidateMatch(PlayedMatchResult match, Dictionary<int, ClubAccumulator> accumulators)
    {
        if (match.HomeClubId == match.AwayClubId)
        {
            throw new ArgumentException($"Partida inválida: mandante e visitante iguais (ClubId={match.HomeClubId}).");
        }

        if (match.HomeGoals < 0 || match.AwayGoals < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(match), "Placar não pode ser negativo.");
        }

        if (!accumulators.ContainsKey(match.HomeClubId))
        {
            throw new ArgumentException($"Mandante não encontrado na tabela (ClubId={match.HomeClubId}).");
        }

        if (!accumulators.ContainsKey(match.AwayClubId))
        {
            throw new ArgumentException($"Visitante não encontrado na tabela (ClubId={match.AwayClubId}).");
        }
    }

    /// <summary>
    /// Mutable per-club tally. It is used both for the full table and for each head-to-head
    /// mini-table.
    /// </summary>
    private sealed class ClubAccumulator
    {
        public ClubAccumulator(int clubId, string clubName)
        {
            ClubId = clubId;
            ClubName = clubName;
            Form = new Queue<MatchOutcome>();
        }

        public int ClubId { get; }

        public string ClubName { get; }

        public int Played { get; private set; }

        public int Wins { get; private set; }

        public int Draws { get; private set; }

        public int Losses { get; private set; }

        public int GoalsFor { get; private set; }

        public int GoalsAgainst { get; private set; }

        public int GoalDifference => GoalsFor - GoalsAgainst;

        /// <summary>
        /// A win is worth 3 and a draw 1, so 5 wins and 2 draws give 17 points.
        /// </summary>
        public int Points => Wins * 3 + Draws;

        public Queue<MatchOutcome> Form { get; }

        public void Record(int gf, int ga, int formWindow)
        {
            Played++;
            GoalsFor += gf;
            GoalsAgainst += ga;

            MatchOutcome outcome;
            if (gf > ga)
            {
                Wins++;
                outcome = MatchOutcome.Win;
            }
            else if (gf == ga)
            {
                Draws++;
                outcome = MatchOutcome.Draw;
            }
            else
            {
                Losses++;
                outcome = MatchOutcome.Loss;
            }

            // Form is trimmed from the front so only the latest formWindow outcomes remain. With a
            // window of 5, after 7 matches it holds matches 3 to 7.
            if (formWindow > 0)
            {
                Form.Enqueue(outcome);
                while (Form.Count > formWindow)
                {
                    Form.Dequeue();
                }
            }
        }
    }
}
