using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Lineups;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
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

        Dictionary<int, string> loanOriginNames = loanOriginIds.Count == 0
            ? new Dictionary<int, string>()
            : db.Clubs
                .AsNoTracking()
                .Where(c => loanOriginIds.Contains(c.Id))
                .ToDictionary(c => c.Id, c => c.ShortName);

        return activePlayers
            .OrderBy(p => p.LineupSlot ?? int.MaxValue)
            .ThenByDescending(p => p.Overall)
            .ThenBy(p => p.PrimaryPosition)
            .ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(p =>
            {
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
                var averageRating = ratedMatches > 0
                    ? ratingSum / ratedMatches
                    : matchesPlayed > 0 && seasonStats is not null
                        ? seasonStats.Where(s => s.MatchesPlayed > 0 && s.AverageRating > 0d).Select(s => s.AverageRating).DefaultIfEmpty(0d).Average()
                        : 0d;
                string? loanOriginShortName = p.LoanOriginClubId is int origin
                    ? loanOriginNames.GetValueOrDefault(origin)
                    : null;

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

        foreach (var player in saved)
        {
            var index = player.LineupSlot!.Value - 1;
            if (assigned[index] is not null)
                continue;

            if (usedIds.Add(player.Id))
                assigned[index] = player;
        }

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

            var fallback = AutoLineupSelector.SelectBestLineup(lineupCandidates, formation, 7);
            var byId = activePlayers.ToDictionary(static player => player.Id);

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
                var extras = activePlayers
                    .Where(p => !usedIds.Contains(p.Id))
                    .OrderBy(static p => p.SuspendedRounds + p.InjuryRounds)
                    .ThenByDescending(static p => p.Overall)
                    .ThenBy(static p => p.Id);

                foreach (var extra in extras)
                {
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
            using var tx = db.Database.BeginTransaction();

            var metadata = db.CareerMetadata.Single(m => m.Id == 1);
            var club = db.Clubs
                .Include(c => c.Players)
                .Single(c => c.Id == metadata.PlayerClubId);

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
            var starterAssignments = best.Starters
                .Select(s => (s.SlotIndex, Player: byId[s.Player.PlayerId]))
                .ToList();

            var bench = best.Bench
                .Select(b => byId[b.PlayerId])
                .ToList();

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

                starterAssignments.Sort((a, b) => a.SlotIndex.CompareTo(b.SlotIndex));
            }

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
                p.LineupSlot = assignmentBySlot.TryGetValue(p.Id, out var slot) ? slot : null;
            }

            SaveGameManager.SaveChangesAndTouch(db);
            tx.Commit();
        }

        return LoadSquadAndTactics(saveId);
    }
}
