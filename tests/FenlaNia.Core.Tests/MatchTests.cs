/*
 * Tests for MatchSession, in both full simulation and minute-by-minute live play. They check that
 * a fixed seed replays the same match, that the score always matches the goal events and player
 * reports, and that live commands obey the substitution and formation rules. A drawn cup match
 * must be settled by a shootout that CupBracketGenerator can resolve.
 */
using FenlaNia.Core.Competitions;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Simulation;

namespace FenlaNia.Core.Tests;

public class MatchTests
{
    /// <summary>
    /// Counts regular-play goals for one side, including penalties scored in play. Shootout kicks
    /// are left out, because they never count toward HomeGoals or AwayGoals.
    /// </summary>
    private static int InPlayGoals(MatchResult r, TeamSide side) => r.Events.Count(e =>
        e.Side == side && e.Phase != MatchPhase.PenaltyShootout && e.EventType is MatchEventType.Goal or MatchEventType.PenaltyScored);

    [Fact]
    public void Simulate_is_repeatable_and_its_score_is_the_goal_events_with_a_man_of_the_match()
    {
        // Eight seeds cover several scorelines. Each setup is simulated twice to prove the result
        // depends only on the setup.
        for (ulong seed = 1; seed <= 8; seed++)
        {
            var setup = TestData.Match(seed);
            var result = MatchSession.Simulate(setup);
            var again = MatchSession.Simulate(setup);

            Assert.Equal(result.Events, again.Events);
            Assert.Equal(result.PlayerReports, again.PlayerReports);
            Assert.Equal(result.HomeGoals, InPlayGoals(result, TeamSide.Home));
            Assert.Equal(result.AwayGoals, InPlayGoals(result, TeamSide.Away));
            Assert.Equal(result.HomeGoals, result.HomeStats.Goals);
            Assert.Equal(result.HomeGoals, result.PlayerReports.Where(p => p.Side == TeamSide.Home).Sum(p => p.Goals));
            Assert.Equal(MatchEventType.KickOff, result.Events[0].EventType);
            Assert.Equal(MatchEventType.FullTime, result.Events[^1].EventType);
            var motm = Assert.Single(result.PlayerReports, p => p.IsManOfTheMatch);
            Assert.Equal(result.ManOfTheMatchPlayerId, motm.PlayerId);
            // Without the shootout option, a drawn match has no shootout score.
            Assert.Null(result.HomePenaltyShootoutGoals);
        }
    }

    [Fact]
    public void Live_match_applies_substitutions_and_formation_change_and_refuses_invalid_substitutions()
    {
        var session = new MatchSession(TestData.Match(7));
        // Steps to minute 30 first, so the commands below are applied in mid-match.
        while (session.CurrentMinute < 30)
        {
            session.StepMinute();
        }

        var home = TeamSide.Home;
        // Player 126 must take the CA slot that 109 leaves, and must leave the bench.
        var sub = session.ApplyCommand(MatchCommandFactory.Substitute(30, home, outPlayerId: 109, inPlayerId: 126));
        Assert.True(sub.Succeeded, sub.FailureReason);
        Assert.Equal(MatchEventType.Substitution, sub.GeneratedEvent!.EventType);
        var onPitch = session.GetOnPitchPlayers(home);
        Assert.Contains(onPitch, p => p.PlayerId == 126 && p.SlotPosition == PlayerPosition.CA);
        Assert.DoesNotContain(onPitch, p => p.PlayerId == 109);
        Assert.DoesNotContain(session.GetBenchPlayers(home), p => p.PlayerId == 126);

        // The player taken off cannot be taken off again.
        var again = session.ApplyCommand(MatchCommandFactory.Substitute(31, home, 109, 125));
        // Player 109 is already off. The failure message names that player id.
        Assert.False(again.Succeeded);
        Assert.Contains("109", again.FailureReason);

        var formation = session.ApplyCommand(MatchCommandFactory.ChangeFormation(31, home, Formation.F433));
        Assert.True(formation.Succeeded);
        Assert.Equal(Formation.F433, session.GetCurrentTactics(home).Formation);
        // After the switch to 4-3-3, the on-pitch slots must be exactly that formation's slots,
        // compared as sorted lists. The away side keeps its 4-4-2.
        Assert.Equal(
            FormationDefinition.GetSlots(Formation.F433).Order(),
            session.GetOnPitchPlayers(home).Select(p => p.SlotPosition).Order());
        Assert.Equal(Formation.F442, session.GetCurrentTactics(TeamSide.Away).Formation);

        // Four more substitutions reach the limit of five; the sixth is refused.
        int[] outIds = [101, 102, 105, 107];
        // These four successful substitutions plus the one at minute 30 make five, which is the
        // limit.
        int[] inIds = [121, 122, 123, 124];
        for (var i = 0; i < 4; i++)
        {
            Assert.True(session.ApplyCommand(MatchCommandFactory.Substitute(32, home, outIds[i], inIds[i])).Succeeded);
        }

        Assert.Equal(5, session.GetSubstitutionsUsed(home));
        var sixth = session.ApplyCommand(MatchCommandFactory.Substitute(33, home, 108, 125));
        Assert.False(sixth.Succeeded);
        Assert.Contains("5", sixth.FailureReason);

        while (!session.IsFinished)
        {
            session.StepMinute();
        }

        var result = session.BuildResult();
        // Six commands were recorded: five substitutions plus the formation change. The two
        // refused substitutions are not kept in the replay.
        Assert.Equal(6, result.Replay.Commands.Length);
        Assert.Equal(5, result.Events.Count(e => e.EventType == MatchEventType.Substitution && e.Side == home));
        // Once the match is finished, every further command fails.
        Assert.False(session.ApplyCommand(MatchCommandFactory.ChangePosture(95, home, TacticalPosture.Ofensiva)).Succeeded);
    }

    [Fact]
    public void Drawn_cup_match_goes_to_penalties_and_the_shootout_decides_the_winner()
    {
        // Searches seeds 1 to 200 for the first draw with the shootout option. The test fails if
        // none of them draws.
        var result = Enumerable.Range(1, 200)
            .Select(seed => MatchSession.Simulate(TestData.Match((ulong)seed, shootout: true)))
            .First(r => r.HomeGoals == r.AwayGoals);

        Assert.NotNull(result.HomePenaltyShootoutGoals);
        // The shootout must produce a winner, so the two totals can never be equal.
        Assert.NotEqual(result.HomePenaltyShootoutGoals, result.AwayPenaltyShootoutGoals);
        int Kicks(TeamSide side) => result.Events.Count(e =>
            e.Phase == MatchPhase.PenaltyShootout && e.Side == side && e.EventType == MatchEventType.PenaltyScored);
        Assert.Equal(result.HomePenaltyShootoutGoals, Kicks(TeamSide.Home));
        Assert.Equal(result.AwayPenaltyShootoutGoals, Kicks(TeamSide.Away));

        // Clubs 1 and 2 stand for home and away. With level scores, the shootout totals pick the
        // winner.
        var winner = CupBracketGenerator.ResolveKnockoutWinner(1, 2, result.HomeGoals, result.AwayGoals,
            result.HomePenaltyShootoutGoals, result.AwayPenaltyShootoutGoals);
        Assert.Equal(result.HomePenaltyShootoutGoals > result.AwayPenaltyShootoutGoals ? 1 : 2, winner);
    }
}
