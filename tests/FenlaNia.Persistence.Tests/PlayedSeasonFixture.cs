using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Persistence.Tests;

/// <summary>A copy of the fixture's career played through season 1 by ExecuteRound, one save opening per round as the program does.</summary>
public sealed class PlayedSeasonFixture : IDisposable
{
    public static readonly DateTime PlayedAt = new(2026, 2, 1, 20, 0, 0, DateTimeKind.Utc);

    public PlayedSeasonFixture()
    {
        Manager = Career.CopyCareer();
        var orchestrator = new MatchDayOrchestrator();
        // The count check keeps `^1` from indexing an empty list on the first pass.
        while (Rounds.Count == 0 || !Rounds[^1].WasSeasonFinalRound)
        {
            // Each round gets its own context, disposed at the end of the iteration.
            using var db = Manager.OpenDbContext(Career.Career.SaveId);
            // Round k is stamped PlayedAt plus 7k days, so round 0 is at PlayedAt and round 3 is
            // 21 days later.
            Rounds.Add(orchestrator.ExecuteRound(db, new MatchDayExecutionOptions(UtcNow: PlayedAt.AddDays(7 * Rounds.Count))));
        }
    }

    /// <summary>
    /// Initialized before the constructor body runs, so the constructor can already copy from it.
    /// </summary>
    public CareerFixture Career { get; } = new();
    public SaveGameManager Manager { get; }
    public List<MatchDayResult> Rounds { get; } = [];

    public void Dispose() => Career.Dispose();
}
