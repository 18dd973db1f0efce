/*
 * Builds read-only squad and club-inspection views from a save's database, and rewrites the player
 * club's lineup slots from an automatic pick. LoadClubInspection gathers three things: the club's
 * league standing, its per-player league stats and the newest completed fixture that has a
 * recorded lineup for the club. It then turns the players into snapshots with
 * BuildSquadPlayerSnapshots. Pitch slots come from that recorded lineup if one exists, otherwise
 * from BuildInspectionPitchSlots. BuildInspectionPitchSlots and ApplyAutoLineup both fill gaps
 * left by AutoLineupSelector with the least-unavailable, highest-rated remaining players.
 * ApplyAutoLineup writes LineupSlot values inside a transaction, then reloads through
 * LoadSquadAndTactics.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Lineups;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
    /// <summary>
    /// Turns non-retired players into display snapshots, summing their stat rows and resolving
    /// loan-origin club short names. Sorting puts slotted players first in slot order, then the
    /// rest by overall descending, position and culture-insensitive name.
    /// </summary>
    private static List<SquadPlayerSnapshot> BuildSquadPlayerSnapshots(
        CareerDbContext db,
        IEnumerable<PlayerEntity> rawPlayers,
        Dictionary<int, List<PlayerSeasonStatEntity>> statsByPlayer)
    {
        var activePlayers = rawPlayers.Where(p => !p.IsRetired).ToList();

        var loanOriginIds = activePlayers
            .Where(p => p.LoanOriginClubId is not null)
            .Select(p => p.LoanOriginClubId!.Value)
            .Distinct()
            .ToList();

        // Runs one lookup query for all loan origins at once, and none when the squad has no
        // loanees.
        Dictionary<int, string> loanOriginNames = loanOriginIds.Count == 0
            ? new Dictionary<int, string>()
            : db.Clubs
                .AsNoTracking()
                .Where(c => loanOriginIds.Contains(c.Id))
                .ToDictionary(c => c.Id, c => c.ShortName);

        // A null slot sorts as int.MaxValue, so a player in slot 18 still comes before any
        // unslotted player. Among unslotted players, overall 80 precedes overall 75.
        return activePlayers
            .OrderBy(p => p.LineupSlot ?? int.MaxValue)
            .ThenByDescending(p => p.Overall)
            .ThenBy(p => p.PrimaryPosition)
            .ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(p =>
            {
                // A player with no stat rows keeps seasonStats null, so every sum below falls back
                // to 0.
                statsByPlayer.TryGetValue(p.Id, out var seasonStats);
                var matchesPlayed = seasonStats?.Sum(s => s.MatchesPlayed) ?? 0;
                var minutesPlayed = seasonStats?.Sum(s => s.MinutesPlayed) ?? 0;
                var goals = seasonStats?.Sum(s => s.Goals) ?? 0;
                var assists = seasonStats?.Sum(s => s.Assists) ?? 0;
                var yellowCards = seasonStats?.Sum(s => s.YellowCards) ?? 0;
                var redCards = seasonStats?.Sum(s => s.RedCards) ?? 0;
                var mom = seasonStats?.Sum(s => s.ManOfTheMatchAwards) ?? 0;
                var ratedMatches = seasonStats?.Sum(s => s.RatedMatchesCount) ?? 0;
                var ratingSum = seasonStats?.Sum(s => s.RatingSum) ?? 0d;
                // Prefers the weighted average over rated matches. For example, rows with
                // RatingSum 14.0 over 2 rated matches and 7.5 over 1 give 21.5 / 3 ≈ 7.17.
                // Otherwise it averages the per-row AverageRating values that are positive.
                // DefaultIfEmpty stops Average from throwing when no row qualifies.
                var averageRating = ratedMatches > 0
                    ? ratingSum / ratedMatches
                    : matchesPlayed > 0 && seasonStats is not null
                        ? seasonStats.Where(s => s.MatchesPlayed > 0 && s.AverageRating > 0d).Select(s => s.AverageRating).DefaultIfEmpty(0d).Average()
                        : 0d;
                // An origin club absent from the lookup gives a null short name rather than an
                // exception.
                string? loanOriginShortName = p.LoanOriginClubId is int origin
                    ? loanOriginNames.GetValueOrDefault(origin)
                    : null;

                // FullName falls back to Name when it is blank or whitespace.
                return new SquadPlayerSnapshot(
                    PlayerId: p.Id,
                    Name: p.Name,
                    Age: p.Age,
                    HeightCm: p.HeightCm,
                    PrimaryPosition: p.PrimaryPosition,
                    SecondaryPositions: p.SecondaryPositions,
                    Velocity: p.Velocity,
                    Finishing: p.Finishing,
                    Passing: p.Passing,
                    Technique: p.Technique,
                    Defense: p.Defense,
                    Strength: p.Strength,
                    Stamina: p.Stamina,
                    Goalkeeping: p.Goalkeeping,
                    Overall: p.Overall,
                    Potential: p.Potential,
                    Energy: p.Energy,
                    Morale: p.Morale,
                    InjuryRounds: p.InjuryRounds,
                    YellowCardsAccumulated: p.YellowCardsAccumulated,
                    SuspendedRounds: p.SuspendedRounds,
                    MonthlySalary: p.MonthlySalary,
                    ContractEndSeason: p.ContractEndSeason,
                    MarketValue: p.MarketValue,
                    IsListedForSale: p.IsListedForSale,
                    LineupSlot: p.LineupSlot,
                    MatchesPlayed: matchesPlayed,
                    MinutesPlayed: minutesPlayed,
                    Goals: goals,
                    Assists: assists,
                    YellowCards: yellowCards,
                    RedCards: redCards,
                    AverageRating: averageRating,
                    ManOfTheMatchAwards: mom,
                    LoanOriginClubId: p.LoanOriginClubId,
                    LoanOriginClubShortName: loanOriginShortName,
                    LoanEndSeason: p.LoanEndSeason,
                    LoanWageSharePercent: p.LoanWageSharePercent,
                    PreferredFoot: p.PreferredFoot,
                    FullName: string.IsNullOrWhiteSpace(p.FullName) ? p.Name : p.FullName);
            })
            .ToList();
    }

    /// <summary>
    /// Ficha de um clube aberta pela classificação: campanha na liga da divisão, elenco e a tática do
    /// último jogo do clube na temporada (ou a escalação salva, se ainda não jogou). Null se o clube não existe.
    /// </summary>
    public ClubInspectionSnapshot? LoadClubInspection(string saveId, int clubId, int competitionId)
    {
        using var db = _saveGameManager.OpenDbContext(saveId);

        // Career metadata lives in the single row with Id 1; Single throws if that row is absent.
        var metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);
        // Players are loaded with the club so the squad needs no separate query.
        var club = db.Clubs.AsNoTracking().Include(c => c.Players).SingleOrDefault(c => c.Id == clubId);
        if (club is null)
            return null;

        var season = db.Seasons.AsNoTracking().SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);
        var leagues = db.Competitions.AsNoTracking()
            .Where(c => c.Type == CompetitionType.League && c.DivisionLevel == club.DivisionLevel)
            .OrderBy(c => c.Id)
            .ToList();
        // Uses the requested competition only if it is a league at the club's division level.
        // Otherwise it takes the lowest-Id league of that division, or null if the division has
        // none.
        var league = leagues.FirstOrDefault(c => c.Id == competitionId) ?? leagues.FirstOrDefault();

        // Season fixtures are loaded once for both the standings and the last-lineup search.
        // HomeClub and AwayClub are included because the context label reads their abbreviations.
        var seasonFixtures = season is null
            ? new List<FixtureEntity>()
            : db.Fixtures.AsNoTracking()
                .Include(f => f.HomeClub)
                .Include(f => f.AwayClub)
                .Where(f => f.SeasonId == season.Id)
                .ToList();

        // Standings come from every club in the division and only this league's fixtures, then the
        // row for the inspected club is picked. A null standing makes every league figure below 0.
        StandingsRowSnapshot? standing = league is null
            ? null
            : BuildStandingsRows(
                    db.Clubs.AsNoTracking().Where(c => c.DivisionLevel == league.DivisionLevel).ToList(),
                    seasonFixtures.Where(f => f.CompetitionId == league.Id).ToList(),
                    metadata.PlayerClubId,
                    league.RelegationSlots)
                .FirstOrDefault(r => r.Club.ClubId == club.Id);

        // Stats are limited to this season, league and club, so rows from other competitions or
        // other clubs are not summed. They are grouped per player for BuildSquadPlayerSnapshots.
        var statsByPlayer = season is null || league is null
            ? new Dictionary<int, List<PlayerSeasonStatEntity>>()
            : db.PlayerSeasonStats.AsNoTracking()
                .Where(s => s.SeasonId == season.Id && s.CompetitionId == league.Id && s.ClubId == club.Id)
                .ToList()
                .GroupBy(s => s.PlayerId)
                .ToDictionary(g => g.Key, g => g.ToList());

        var activePlayers = club.Players.Where(p => !p.IsRetired).ToList();
        var players = BuildSquadPlayerSnapshots(db, activePlayers, statsByPlayer);
        var playersById = players.ToDictionary(p => p.PlayerId);

        // Último jogo concluído do clube com a escalação gravada no fixture.
        FixtureEntity? lastFixture = null;
        FixtureLineup? lastLineup = null;
        // Walks completed fixtures newest first by round, then by Id. The first one whose stats
        // yield a lineup for this club's side is used. Fixtures with blank or malformed StatsJson
        // are skipped, so the view still loads.
        foreach (var fixture in seasonFixtures
                     .Where(f => f.Status == FixtureStatus.Completed && (f.HomeClubId == club.Id || f.AwayClubId == club.Id))
                     .OrderByDescending(f => f.RoundNumber)
                     .ThenByDescending(f => f.Id))
        {
            FixtureStatsPayload? stats = null;
            if (!string.IsNullOrWhiteSpace(fixture.StatsJson))
            {
                // A JsonException leaves stats null, and the loop moves to the next older fixture.
                try { stats = JsonSerializer.Deserialize<FixtureStatsPayload>(fixture.StatsJson, JsonOptions); }
                catch (JsonException) { stats = null; }
            }

            // Reads the lineup for whichever side the club played on.
            lastLineup = fixture.HomeClubId == club.Id ? stats?.HomeLineup : stats?.AwayLineup;
            if (lastLineup is not null)
            {
                lastFixture = fixture;
                break;
            }
        }

        // Uses the recorded formation when a lineup was found, otherwise the club's saved
        // formation. Style and posture follow the same rule below.
        Formation formation = lastLineup?.Formation ?? club.Formation;
        List<ClubInspectionPitchSlotSnapshot> pitchSlots;
        if (lastLineup is not null)
        {
            var templateSlots = FormationDefinition.GetSlots(formation);
            pitchSlots = new List<ClubInspectionPitchSlotSnapshot>(templateSlots.Length);
            // A starter id past the end of StarterIds, or one not among the current active
            // players, leaves that slot's player null. The null-forgiving operator does not change
            // that.
            for (var i = 0; i < templateSlots.Length; i++)
            {
                SquadPlayerSnapshot? starter = i < lastLineup.StarterIds.Length
                    ? playersById.GetValueOrDefault(lastLineup.StarterIds[i])
                    : null;
                pitchSlots.Add(new ClubInspectionPitchSlotSnapshot(i, i + 1, templateSlots[i], starter!));
            }
        }
        else
        {
            // With no recorded lineup, the saved or automatically filled lineup is shown instead.
            pitchSlots = BuildInspectionPitchSlots(activePlayers, playersById, formation);
        }

        // The label is in the same language as the rest of the UI text and shows either the
        // saved-lineup note or the last score.
        string tacticalContext = lastFixture is null
            ? "Escalação salva para o próximo jogo"
            : $"Último jogo: {lastFixture.HomeClub.Abbreviation} {lastFixture.HomeGoals} x {lastFixture.AwayGoals} {lastFixture.AwayClub.Abbreviation}";

        return new ClubInspectionSnapshot(
            club.Id,
            club.Name,
            club.ShortName,
            club.Abbreviation,
            club.PrimaryColor,
            club.SecondaryColor,
            club.CrestFile ?? string.Empty,
            club.Reputation,
            club.StadiumName,
            club.StadiumCapacity,
            club.DivisionLevel,
            IsPlayerClub: club.Id == metadata.PlayerClubId,
            CompetitionName: league?.Name ?? string.Empty,
            LeaguePosition: standing?.Position ?? 0,
            LeaguePoints: standing?.Points ?? 0,
            LeaguePlayed: standing?.Played ?? 0,
            LeagueWins: standing?.Wins ?? 0,
            LeagueDraws: standing?.Draws ?? 0,
            LeagueLosses: standing?.Losses ?? 0,
            LeagueGoalDifference: standing?.GoalDifference ?? 0,
            RecentForm: standing?.RecentForm ?? Array.Empty<FenlaNia.Core.Competitions.MatchOutcome>(),
            LastMatchFormation: formation,
            LastMatchStyle: lastLineup?.Style ?? club.Style,
            LastMatchPosture: lastLineup?.Posture ?? club.Posture,
            metadata.Difficulty,
            HasPlayedLastMatch: lastFixture is not null,
            TacticalContextLabel: tacticalContext,
            club.PenaltyTakerId,
            club.FreeKickTakerId,
            club.CornerTakerId,
            players,
            pitchSlots);
    }

    /// <summary>
    /// Fills 11 pitch positions in three passes: saved LineupSlot values 1–11, then
    /// AutoLineupSelector picks for empty positions, then any remaining players. usedIds keeps each
    /// player in at most one position.
    /// </summary>
    private static List<ClubInspectionPitchSlotSnapshot> BuildInspectionPitchSlots(
        List<PlayerEntity> activePlayers,
        Dictionary<int, SquadPlayerSnapshot> snapshotsById,
        Formation formation)
    {
        var templateSlots = FormationDefinition.GetSlots(formation);
        var assigned = new PlayerEntity?[11];
        var usedIds = new HashSet<int>(11);
        var saved = activePlayers
            .Where(static p => p.LineupSlot is >= 1 and <= 11)
            .OrderBy(static p => p.LineupSlot!.Value);

        // Players are ordered by slot, so when two share a slot the first keeps it and the other
        // is skipped.
        foreach (var player in saved)
        {
            var index = player.LineupSlot!.Value - 1;
            if (assigned[index] is not null)
                continue;

            if (usedIds.Add(player.Id))
                assigned[index] = player;
        }

        // The selector runs only when the saved lineup leaves gaps.
        if (usedIds.Count < 11)
        {
            var lineupCandidates = activePlayers
                .Select(static player => new LineupCandidate(
                    player.Id,
                    player.Name,
                    player.PrimaryPosition,
                    ParseFirstSecondaryPosition(player.SecondaryPositions),
                    player.Overall,
                    player.Energy,
                    player.Morale,
                    player.SuspendedRounds,
                    player.InjuryRounds,
                    player.IsRetired))
                .ToList();

            // Only the selector's starters are used here; the bench count of 7 matches
            // ApplyAutoLineup.
            var fallback = AutoLineupSelector.SelectBestLineup(lineupCandidates, formation, 7);
            var byId = activePlayers.ToDictionary(static player => player.Id);

            // A selector pick never displaces a saved player. It is skipped if its position is
            // taken or the player is already placed.
            foreach (var starter in fallback.Starters)
            {
                var index = starter.SlotIndex;
                if (assigned[index] is not null)
                    continue;

                if (!usedIds.Add(starter.Player.PlayerId))
                    continue;

                assigned[index] = byId[starter.Player.PlayerId];
            }

            if (usedIds.Count < 11)
            {
                // Orders remaining players by rounds unavailable (suspension plus injury), then
                // overall descending, then Id. A player with 0 rounds and overall 60 comes before
                // one with 2 rounds and overall 80.
                var extras = activePlayers
                    .Where(p => !usedIds.Contains(p.Id))
                    .OrderBy(static p => p.SuspendedRounds + p.InjuryRounds)
                    .ThenByDescending(static p => p.Overall)
                    .ThenBy(static p => p.Id);

                foreach (var extra in extras)
                {
                    // Each extra takes the first empty position; the loop stops once all 11 are
                    // filled.
                    var openIndex = Array.FindIndex(assigned, static p => p is null);
                    if (openIndex < 0)
                        break;

                    assigned[openIndex] = extra;
                    usedIds.Add(extra.Id);
                }
            }
        }

        var slots = new List<ClubInspectionPitchSlotSnapshot>(11);
        for (var i = 0; i < 11; i++)
        {
            SquadPlayerSnapshot? snapshot = null;
            // A position stays null when it has no player or the player has no snapshot.
            if (assigned[i] is { } player && snapshotsById.TryGetValue(player.Id, out var found))
                snapshot = found;

            slots.Add(new ClubInspectionPitchSlotSnapshot(
                i,
                i + 1,
                templateSlots[i],
                snapshot));
        }

        return slots;
    }

    public SquadAndTacticsSnapshot ApplyAutoLineup(string saveId)
    {
        using (var db = _saveGameManager.OpenDbContext(saveId))
        {
            // The transaction makes the slot rewrite commit as a whole or not at all.
            using var tx = db.Database.BeginTransaction();

            var metadata = db.CareerMetadata.Single(m => m.Id == 1);
            var club = db.Clubs
                .Include(c => c.Players)
                .Single(c => c.Id == metadata.PlayerClubId);

            // Ordering by Id gives the selector the same input order on every call.
            var availablePlayers = club.Players
                .Where(p => !p.IsRetired)
                .OrderBy(p => p.Id)
                .ToList();

            var candidates = availablePlayers
                .Select(p => new LineupCandidate(
                    p.Id,
                    p.Name,
                    p.PrimaryPosition,
                    ParseFirstSecondaryPosition(p.SecondaryPositions),
                    p.Overall,
                    p.Energy,
                    p.Morale,
                    p.SuspendedRounds,
                    p.InjuryRounds,
                    p.IsRetired))
                .ToList();

            var best = AutoLineupSelector.SelectBestLineup(candidates, club.Formation, 7);

            var byId = availablePlayers.ToDictionary(p => p.Id);
            // Every id the selector returns comes from availablePlayers, so the byId lookups find
            // a match.
            var starterAssignments = best.Starters
                .Select(s => (s.SlotIndex, Player: byId[s.Player.PlayerId]))
                .ToList();

            var bench = best.Bench
                .Select(b => byId[b.PlayerId])
                .ToList();

            // Tops up when the selector returns fewer than 11 starters. Extras go into the lowest
            // free slot indices and are removed from the bench so no player is listed twice.
            if (starterAssignments.Count < 11)
            {
                var usedStarterIds = starterAssignments.Select(s => s.Player.Id).ToHashSet();

                var extras = availablePlayers
                    .Where(p => !usedStarterIds.Contains(p.Id))
                    .OrderBy(p => p.SuspendedRounds + p.InjuryRounds)
                    .ThenByDescending(p => p.Overall)
                    .ThenBy(p => p.Id);

                foreach (var extra in extras)
                {
                    if (starterAssignments.Count >= 11)
                        break;

                    // Acha o primeiro slot que ainda não tem ninguém (qualquer um).
                    var emptySlot = Enumerable.Range(0, 11).First(idx => starterAssignments.All(s => s.SlotIndex != idx));
                    starterAssignments.Add((emptySlot, extra));
                    usedStarterIds.Add(extra.Id);

                    // O jogador que estava reserva na lista, se existir
                    bench.RemoveAll(b => b.Id == extra.Id);
                }

                // Restores slot order after extras were appended.
                starterAssignments.Sort((a, b) => a.SlotIndex.CompareTo(b.SlotIndex));
            }

            // Maps player Id to a 1-based LineupSlot value. Starters get 1–11 and the first seven
            // bench players get 12–18.
            var assignmentBySlot = new Dictionary<int, int>(18);
            foreach (var (slotIndex, player) in starterAssignments)
            {
                assignmentBySlot[player.Id] = slotIndex + 1;
            }
            for (var i = 0; i < bench.Count && i < 7; i++)
            {
                assignmentBySlot[bench[i].Id] = 12 + i;
            }
            foreach (var p in availablePlayers)
            {
                // Any available player not chosen gets null, which clears slots left over from an
                // earlier lineup.
                p.LineupSlot = assignmentBySlot.TryGetValue(p.Id, out var slot) ? slot : null;
            }

            // Saving before Commit puts the writes inside the transaction.
            SaveGameManager.SaveChangesAndTouch(db);
            tx.Commit();
        }

        // Reloads after the context is disposed, so the returned snapshot reads the committed
        // slots.
        return LoadSquadAndTactics(saveId);
    }
}
