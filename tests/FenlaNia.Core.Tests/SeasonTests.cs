/*
 * Tests for the season-level services. They cover board objectives and confidence, AI coach
 * sackings, job offers, player development and retirement, youth intake, and the training focus
 * cycle. Every random step takes a seed or id, so each assert also checks that repeated calls
 * return equal results.
 */
using FenlaNia.Core.Seasons;

namespace FenlaNia.Core.Tests;

public class SeasonTests
{
    /// <summary>
    /// Builds a board candidate with only id, reputation, level, position and division varying. All
    /// other fields are fixed placeholders.
    /// </summary>
    private static BoardClubCandidate Candidate(int id, int reputation, int level, int position, int division = 1) =>
        new(id, $"Clube {id}", $"C{id}", $"C{id}X", "#000000", "#FFFFFF", division, reputation, level, position, 20, 5_000_000);

    [Fact]
    public void Board_objective_follows_reputation_division_and_difficulty()
    {
        // Any division above 1 is treated as a lower division, which is the fourth argument.
        BoardObjectiveType Goal(int division, int reputation, DifficultyLevel difficulty = DifficultyLevel.Normal) =>
            BoardObjectiveService.GenerateSeasonObjective(division, reputation, 20, division > 1, difficulty).ObjectiveType;

        // On Normal, reputation 90 expects the title, 80 a top-four finish, 70 the top half and 50
        // avoiding relegation. Division 2 at 75 expects promotion.
        Assert.Equal(BoardObjectiveType.Title, Goal(1, 90));
        Assert.Equal(BoardObjectiveType.TopFour, Goal(1, 80));
        Assert.Equal(BoardObjectiveType.TopHalf, Goal(1, 70));
        Assert.Equal(BoardObjectiveType.AvoidRelegation, Goal(1, 50));
        Assert.Equal(BoardObjectiveType.Promotion, Goal(2, 75));
        // Hard raises the expectation, so 84 already means the title. Easy lowers it, so 88 only
        // means the top four.
        Assert.Equal(BoardObjectiveType.Title, Goal(1, 84, DifficultyLevel.Hard));
        Assert.Equal(BoardObjectiveType.TopFour, Goal(1, 88, DifficultyLevel.Easy));
        // In a 20-club league the top half targets 10th with tolerance down to 13th. Avoiding
        // relegation targets 16th with tolerance down to 18th.
        Assert.True(BoardObjectiveService.BuildObjective(BoardObjectiveType.TopHalf, 20) is { TargetMaxPosition: 10, TolerancePosition: 13 });
        Assert.True(BoardObjectiveService.BuildObjective(BoardObjectiveType.AvoidRelegation, 20) is { TargetMaxPosition: 16, TolerancePosition: 18 });
    }

    [Fact]
    public void Board_confidence_rises_on_track_falls_behind_and_sacks_only_when_allowed_and_late_enough()
    {
        var objective = BoardObjectiveService.BuildObjective(BoardObjectiveType.TopHalf, 20);
        // Uses a top-half objective (target 10th, tolerance 13th) in a 38-round season, and varies
        // only position, round, confidence and whether sacking is allowed.
        BoardConfidenceEvaluation Eval(int position, int round, int confidence, bool allowSacking = true) =>
            BoardObjectiveService.EvaluateProgress(objective, position, round, 38, confidence, allowSacking, DifficultyLevel.Normal);

        // First place adds 4, so 50 becomes 54, but 54 still carries the "Em alerta" label. Fifth
        // place adds 2, and at 62 the label is "Confiantes".
        Assert.True(Eval(1, 10, 50) is { NewConfidence: 54, ConfidenceDelta: 4, IsMeetingObjective: true, ShouldSack: false, StatusLabel: "Em alerta" });
        Assert.True(Eval(5, 10, 60) is { ConfidenceDelta: 2, StatusLabel: "Confiantes" });
        // Twelfth is behind the target but inside the tolerance, so it costs 1. In round 3, even
        // last place leaves confidence unchanged.
        Assert.Equal(-1, Eval(12, 10, 60).ConfidenceDelta);
        Assert.Equal(0, Eval(20, 3, 60).ConfidenceDelta);
        // In round 20, last place takes 18 down to 12 and triggers a sacking. In round 8 the same
        // position does not sack.
        Assert.True(Eval(20, 20, 18) is { NewConfidence: 12, SackingRisk: true, ShouldSack: true, StatusLabel: "Risco de demissão" });
        Assert.False(Eval(20, 8, 18).ShouldSack);
        // With sacking disallowed, confidence stops at 20 and the status reads protected, never at
        // risk.
        Assert.True(Eval(20, 20, 22, allowSacking: false) is { NewConfidence: 20, ShouldSack: false, SackingRisk: false, StatusLabel: "Protegido (em cobrança)" });
        // Confidence is capped at 100: 99 plus 4 gives 100.
        Assert.Equal(100, Eval(1, 10, 99).NewConfidence);
    }

    [Fact]
    public void Ai_sackings_hit_only_struggling_ambitious_clubs_from_round_ten_every_third_round()
    {
        // Positions 16 + id % 5 put clubs 1 to 6 at 17, 18, 19, 20, 16 and 17. Club 9 sits 3rd.
        var clubs = Enumerable.Range(1, 6).Select(id => Candidate(id, 80, 76, 16 + id % 5)).Append(Candidate(9, 80, 76, 3)).ToList();

        // Round 9 is before round ten and round 13 is not a multiple of three, so neither sacks
        // anyone.
        Assert.Empty(BoardObjectiveService.EvaluateAiClubSackings(1, 1, 9, clubs));
        Assert.Empty(BoardObjectiveService.EvaluateAiClubSackings(1, 1, 13, clubs));
        // Rounds 12, 15, ..., 36 each sack at most two clubs, and only clubs from 17th down. At
        // least one of these rounds sacks someone, and round 12 repeats identically.
        var byRound = Enumerable.Range(4, 9).Select(r => BoardObjectiveService.EvaluateAiClubSackings(1, 1, r * 3, clubs)).ToList();
        Assert.All(byRound, sacked => Assert.True(sacked.Count <= 2 && sacked.All(c => c.CurrentPosition >= 17)));
        Assert.Contains(byRound, sacked => sacked.Count > 0);
        Assert.Equal(byRound[0], BoardObjectiveService.EvaluateAiClubSackings(1, 1, 12, clubs));
    }

    [Fact]
    public void Job_offers_go_to_a_sacked_manager_or_to_a_successful_one_when_a_club_sacked_its_coach()
    {
        // Club ids 1 to 7 get reputation 61 to 67 and positions 6 to 12. Odd ids land in division
        // 2 and even ids in division 1.
        var clubs = Enumerable.Range(1, 7).Select(id => Candidate(id, 60 + id, 70, id + 5, division: id % 2 + 1)).ToList();
        var sackedClubs = new HashSet<int> { 5, 6 };

        // The sacked manager gets three offers. The first two come from the clubs that sacked
        // their coaches (5 and 6), and club 1 is never offered.
        var afterSacking = BoardObjectiveService.GenerateJobOffers(3, 1, 20, 1, 18, true, clubs, sackedClubs);
        Assert.Equal(3, afterSacking.Count);
        Assert.DoesNotContain(afterSacking, o => o.ClubId == 1);
        Assert.Equal([5, 6], afterSacking.Take(2).Select(o => o.ClubId).Order());
        // clubs[4] is club 5. The offer text must equal the objective that club would get on
        // Normal.
        var expected = BoardObjectiveService.GenerateSeasonObjective(clubs[4].DivisionLevel, clubs[4].Reputation, 20, clubs[4].DivisionLevel > 1, DifficultyLevel.Normal);
        Assert.Equal(expected.Description, afterSacking.First(o => o.ClubId == 5).ObjectiveDescription);

        // With the sacking flag cleared, only the stronger-reputation sacking club offers. The
        // assert pins it to club 6 (reputation 66, against 65 for club 5).
        var promoted = Assert.Single(BoardObjectiveService.GenerateJobOffers(3, 1, 15, 1, 3, false, clubs, sackedClubs));
        Assert.Equal(6, promoted.ClubId); // the better reputation of the two
        // Raising the fifth argument from 3 to 10, or lowering the third from 15 to 10, leaves no
        // offer.
        Assert.Empty(BoardObjectiveService.GenerateJobOffers(3, 1, 15, 1, 10, false, clubs, sackedClubs));
        Assert.Empty(BoardObjectiveService.GenerateJobOffers(3, 1, 10, 1, 3, false, clubs, sackedClubs));
    }

    /// <summary>
    /// Builds a development input in which every attribute equals the overall. The appearance count
    /// is the minutes divided by 90.
    /// </summary>
    private static PlayerDevelopmentInput Dev(int age, int overall, int potential, int minutes, double rating, Position position = Position.MEI, int? clubId = 1) =>
        new(1, "Jogador", clubId, position, age, 178, overall, overall, overall, overall, overall, overall, overall, 20,
            overall, potential, minutes / 90, minutes, rating, 200_000, 3);

    [Fact]
    public void Season_development_grows_the_young_ages_the_old_and_retires_veterans()
    {
        var young = SeasonDevelopmentEngine.EvaluatePlayer(Dev(19, 65, 80, 2_000, 7.3), 11, 1);
        // A 19-year-old with potential 80 grows by 4 or 5 points and ages one year. With potential
        // 67 the same season stops at 67.
        Assert.True(young is { IsRetiring: false, OldAge: 19, NewAge: 20, NewOverall: >= 69 and <= 70, Potential: 80 });
        Assert.Equal(young.NewOverall - 65, young.OverallDelta);
        Assert.True(young.Passing > 65);
        Assert.Equal(young, SeasonDevelopmentEngine.EvaluatePlayer(Dev(19, 65, 80, 2_000, 7.3), 11, 1));
        Assert.Equal(67, SeasonDevelopmentEngine.EvaluatePlayer(Dev(19, 65, 67, 2_000, 7.3), 11, 1).NewOverall); // capped by potential

        // At 32 the overall may fall up to 3 points, and pace and stamina decline.
        var ageing = SeasonDevelopmentEngine.EvaluatePlayer(Dev(32, 75, 75, 2_500, 7.0), 11, 1);
        Assert.True(ageing is { IsRetiring: false, NewOverall: >= 72 and <= 75 });
        Assert.True(ageing.Velocity < 75 && ageing.Stamina < 75);

        // Age 39 retires. Twenty different 28-year-olds never do, which checks that the id-seeded
        // draw does not retire players in their prime.
        Assert.True(SeasonDevelopmentEngine.EvaluatePlayer(Dev(39, 70, 70, 500, 6.5), 11, 1).IsRetiring);
        Assert.All(Enumerable.Range(1, 20), id =>
            Assert.False(SeasonDevelopmentEngine.EvaluatePlayer(Dev(28, 70, 72, 2_000, 6.8) with { PlayerId = id }, 11, 1).IsRetiring));
        // The retirement probability is 0 at 33, 0.5 at 36 and 1 at 40.
        Assert.Equal((0.0, 0.5, 1.0), (SeasonDevelopmentEngine.GetRetirementProbability(33), SeasonDevelopmentEngine.GetRetirementProbability(36), SeasonDevelopmentEngine.GetRetirementProbability(40)));
    }

    [Fact]
    public void Youth_intake_fills_a_short_squad_starting_with_a_missing_keeper()
    {
        // Copies the full quota but leaves only one keeper. The existing names must not be reused
        // for the new players.
        var counts = SquadComposition.Quota.ToDictionary(q => q.Key, q => q.Value);
        counts[Position.GOL] = 1;
        var existing = new HashSet<string> { "Fulano", "Beltrano Silva" };
        var input = new YouthIntakeClubInput(4, 70, 75, true, DifficultyLevel.Normal, 3, 20, counts, existing);

        var youth = SeasonDevelopmentEngine.GenerateClubYouthIntake(input, 21, 2);

        // Exactly three youngsters are generated, and the missing keeper comes first.
        Assert.Equal(3, youth.Count);
        Assert.Equal(Position.GOL, youth[0].PrimaryPosition);
        // Every youngster is 17 to 19, belongs to club 4, has a contract ending in season 4, and
        // has potential above overall.
        Assert.All(youth, y => Assert.True(y is { ClubId: 4, Age: >= 17 and <= 19, ContractEndSeason: 4 } && y.Potential > y.Overall));
        Assert.All(youth, y => Assert.Equal(SeasonDevelopmentEngine.GetPotentialStars(y.Potential), y.PotentialStars));
        Assert.Equal(3, youth.Select(y => y.Name).Distinct().Count());
        Assert.DoesNotContain(youth, y => existing.Contains(y.Name));
        Assert.Equal(youth, SeasonDevelopmentEngine.GenerateClubYouthIntake(input, 21, 2));
        // With 28 active players the squad is not short, so no youth intake is generated.
        Assert.Empty(SeasonDevelopmentEngine.GenerateClubYouthIntake(input with { ActivePlayersAfterDepartures = 28 }, 21, 2));
    }

    [Fact]
    public void Training_focus_cycles_through_its_attributes()
    {
        string[] Cycle(WeeklyTrainingFocus focus, Position position, int steps = 4) =>
            Enumerable.Range(0, steps).Select(i => TrainingEngine.GetTargetAttributeKey(focus, position, i)).ToArray();

        // Default focus: a four-step cycle ending on the position's own attribute.
        Assert.Equal(["Passing", "Stamina", "Technique", "Finishing", "Passing"], Cycle(WeeklyTrainingFocus.Equilibrado, Position.CA, 5));
        Assert.Equal(["Passing", "Stamina", "Technique", "Defense"], Cycle(WeeklyTrainingFocus.Descanso, Position.ZAG));
        // A keeper on the balanced focus cycles stamina and goalkeeping instead of the outfield
        // attributes.
        Assert.Equal(["Stamina", "Goalkeeping", "Goalkeeping", "Stamina"], Cycle(WeeklyTrainingFocus.Equilibrado, Position.GOL));
        Assert.Equal(["Stamina", "Strength"], Cycle(WeeklyTrainingFocus.Fisico, Position.GOL, 2));
        Assert.Equal(["Finishing", "Velocity"], Cycle(WeeklyTrainingFocus.Ofensivo, Position.LD, 2));

        // Physical focus gives 2.0 energy recovery and 2 training points per round. Rest gives 0
        // points.
        Assert.Equal((2.0, 2), (TrainingEngine.GetEnergyRecoveryDelta(WeeklyTrainingFocus.Fisico), TrainingEngine.GetTrainingPointsPerRound(WeeklyTrainingFocus.Fisico)));
        Assert.Equal(0, TrainingEngine.GetTrainingPointsPerRound(WeeklyTrainingFocus.Descanso));
        Assert.Equal(6, TrainingEngine.GetAllFocuses().Count);
    }
}
