/*
 * Manages the user's club in a save: moving players between lineup slots, setting tactics and
 * set-piece takers, renaming players, toggling sale listings, and assembling the pre-match view of
 * the next fixture. Each method opens its own context for the save and finds the user's club
 * through the metadata row with Id 1, considering only non-retired players. The write methods save
 * with SaveChangesAndTouch and then rebuild the squad view through LoadSquadAndTactics in a new
 * context. The pre-match methods start from BuildNextMatchLaunchContext. LoadPreMatch then rates
 * each side by passing SectorStrengthCalculator output through TacticalModifierCalculator.
 */
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
    /// <summary>
    /// Each end of the drag may name a player, a slot or both, and either may be null. A missing
    /// slot falls back to the resolved player's current LineupSlot. On failure the result carries
    /// only a message; on success it also carries a rebuilt squad snapshot.
    /// </summary>
    public LineupSwapResult SwapLineupPlayers(
        string saveId,
        int? sourcePlayerId,
        int? sourceSlot,
        int? targetPlayerId,
        int? targetSlot)
    {
        using var db = _saveGameManager.OpenDbContext(saveId);
        // The transaction covers both players' slot changes, so they are stored together or not at
        // all.
        using var transaction = db.Database.BeginTransaction();
        var metadata = db.CareerMetadata.Single(m => m.Id == 1);
        var players = db.Players
            .Where(p => p.ClubId == metadata.PlayerClubId && !p.IsRetired)
            .ToList();

        var source = ResolveEndpointPlayer(players, sourcePlayerId, sourceSlot);
        var target = ResolveEndpointPlayer(players, targetPlayerId, targetSlot);
        // An explicit slot wins over the player's stored one. Example: a reserve with no slot
        // dropped on slot 5 gives source slot null and target slot 5.
        var resolvedSourceSlot = sourceSlot ?? source?.LineupSlot;
        var resolvedTargetSlot = targetSlot ?? target?.LineupSlot;

        // Both slots null means neither end refers to a lineup position, so nothing can be
        // assigned.
        if (resolvedSourceSlot is null && resolvedTargetSlot is null)
        {
            return new LineupSwapResult(false, "Selecione uma vaga no campo ou nos reservas para escalar este jogador.");
        }

        // The same player on the same slot is a no-op. It returns success with a fresh snapshot
        // and writes nothing.
        if (resolvedSourceSlot == resolvedTargetSlot && source?.Id == target?.Id)
        {
            return new LineupSwapResult(true, string.Empty, LoadSquadAndTactics(saveId));
        }

        // A player counts as unavailable while any suspension or injury rounds remain.
        var sourceUnavailable = source is not null && (source.SuspendedRounds > 0 || source.InjuryRounds > 0);
        var targetUnavailable = target is not null && (target.SuspendedRounds > 0 || target.InjuryRounds > 0);

        // Slots 1 to 18 form the matchday list. An unavailable player who is outside it cannot be
        // moved into it. An unavailable player already in it passes this check and is cleared
        // below instead.
        if (resolvedTargetSlot is >= 1 and <= 18 && sourceUnavailable && source is not null && source.LineupSlot is null)
        {
            return new LineupSwapResult(false, source.Name + " está " + FormatUnavailableStatus(source) + " e não pode entrar na escalação.");
        }

        if (resolvedSourceSlot is >= 1 and <= 18 && targetUnavailable && target is not null && target.LineupSlot is null)
        {
            return new LineupSwapResult(false, target.Name + " está " + FormatUnavailableStatus(target) + " e não pode entrar na escalação.");
        }

        // The two players exchange slots, but an unavailable one is set to null instead of moving.
        // Example: injured source in slot 3 and healthy target in slot 14 leave source at null and
        // target at 3.
        if (source is not null)
        {
            source.LineupSlot = sourceUnavailable ? null : resolvedTargetSlot;
        }

        if (target is not null)
        {
            target.LineupSlot = targetUnavailable ? null : resolvedSourceSlot;
        }

        // If saving throws, the transaction is disposed without Commit and both slot changes are
        // discarded.
        SaveGameManager.SaveChangesAndTouch(db);
        transaction.Commit();

        // The message depends on which ends had a player and which were dropped. Moves are
        // described with the slot each player ended up in, not the requested one.
        var message = source is null && target is null
            ? "Escalação atualizada."
            : source is null ? target!.Name + " movido para " + FormatSlotDescription(target!.LineupSlot) + "."
            : target is null ? source.Name + " movido para " + FormatSlotDescription(source.LineupSlot) + "."
            : sourceUnavailable && targetUnavailable ? source.Name + " e " + target.Name + " ficaram fora dos relacionados."
            : sourceUnavailable ? target.Name + " assumiu a vaga de " + source.Name + ", que ficou fora dos relacionados."
            : targetUnavailable ? source.Name + " assumiu a vaga de " + target.Name + ", que ficou fora dos relacionados."
            : $"Troca aplicada: {source.Name} ↔ {target.Name}.";

        return new LineupSwapResult(true, message, LoadSquadAndTactics(saveId));
    }

    /// <summary>
    /// Overwrites all four tactical settings at once. A set-piece taker is kept only if that id
    /// belongs to a non-retired player of the club; otherwise it is stored as null without an
    /// error.
    /// </summary>
    public SquadAndTacticsSnapshot UpdateTactics(
        string saveId,
        Formation formation,
        TacticalPosture posture,
        TacticalStyle style,
        TacticalIntensity intensity,
        int? penaltyTakerId,
        int? freeKickTakerId,
        int? cornerTakerId)
    {
        using (var db = _saveGameManager.OpenDbContext(saveId))
        using (var transaction = db.Database.BeginTransaction())
        {
            var metadata = db.CareerMetadata.Single(m => m.Id == 1);
            // Include loads the club's players so the squad id set can be built without another
            // query.
            var club = db.Clubs
                .Include(c => c.Players)
                .Single(c => c.Id == metadata.PlayerClubId);
            var squadIds = club.Players
                .Where(p => !p.IsRetired)
                .Select(p => p.Id)
                .ToHashSet();

            club.Formation = formation;
            club.Posture = posture;
            club.Style = style;
            club.Intensity = intensity;
            // Example: a taker id of a retired player or of another club's player is stored as
            // null.
            club.PenaltyTakerId = penaltyTakerId is not null && squadIds.Contains(penaltyTakerId.Value) ? penaltyTakerId : null;
            club.FreeKickTakerId = freeKickTakerId is not null && squadIds.Contains(freeKickTakerId.Value) ? freeKickTakerId : null;
            club.CornerTakerId = cornerTakerId is not null && squadIds.Contains(cornerTakerId.Value) ? cornerTakerId : null;

            SaveGameManager.SaveChangesAndTouch(db);
            transaction.Commit();
        }

        // The snapshot is loaded only after the using block has committed and disposed the
        // context, so it reads the saved state.
        return LoadSquadAndTactics(saveId);
    }

    /// <summary>
    /// Null is treated as empty. The 120-character limit applies after trimming. The change is a
    /// single SaveChanges with no explicit transaction.
    /// </summary>
    public SquadAndTacticsSnapshot RenamePlayer(string saveId, int playerId, string newName)
    {
        var trimmed = (newName ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
            throw new ArgumentException("O nome do jogador não pode ficar vazio.", nameof(newName));
        if (trimmed.Length > 120)
            throw new ArgumentException("O nome do jogador deve ter no máximo 120 caracteres.", nameof(newName));

        using (var db = _saveGameManager.OpenDbContext(saveId))
        {
            var metadata = db.CareerMetadata.Single(m => m.Id == 1);
            // The lookup only matches a non-retired player of the user's club; anyone else raises
            // InvalidOperationException.
            var player = db.Players.SingleOrDefault(p => p.Id == playerId && p.ClubId == metadata.PlayerClubId && !p.IsRetired)
                ?? throw new InvalidOperationException($"Jogador Id={playerId} não encontrado no clube.");

            player.Name = trimmed;
            SaveGameManager.SaveChangesAndTouch(db);
        }

        return LoadSquadAndTactics(saveId);
    }

    /// <summary>
    /// A player with a loan origin club is rejected whether the flag is being set or cleared.
    /// </summary>
    public SquadAndTacticsSnapshot SetPlayerListedForSale(string saveId, int playerId, bool isListedForSale)
    {
        using (var db = _saveGameManager.OpenDbContext(saveId))
        {
            var metadata = db.CareerMetadata.Single(m => m.Id == 1);
            var player = db.Players.SingleOrDefault(p => p.Id == playerId && p.ClubId == metadata.PlayerClubId && !p.IsRetired)
                ?? throw new InvalidOperationException($"Jogador Id={playerId} não encontrado no clube.");
            if (player.LoanOriginClubId is not null)
                throw new InvalidOperationException($"{player.Name} está emprestado ao clube e não pode ser listado para venda.");

            player.IsListedForSale = isListedForSale;
            SaveGameManager.SaveChangesAndTouch(db);
        }

        return LoadSquadAndTactics(saveId);
    }

    public LiveMatchLaunchSnapshot PreparePlayerNextMatch(string saveId)
    {
        using var db = _saveGameManager.OpenDbContext(saveId);
        // Only the launch part of the context tuple is needed here; the context is built and
        // discarded.
        var (_, _, _, _, launch) = BuildNextMatchLaunchContext(db, saveId);
        return launch;
    }

    /// <summary>
    /// Returns two lists. The first holds players now stored in slots 1 to 11 who are injured or
    /// suspended, ordered by slot. The second holds starters in the already prepared match setup
    /// who are now unavailable, ordered by id. The two lists differ when the lineup changed after
    /// preMatch was built.
    /// </summary>
    public StarterAvailabilitySnapshot LoadStarterAvailability(string saveId, PreMatchSnapshot preMatch)
    {
        ArgumentNullException.ThrowIfNull(preMatch);

        using var db = _saveGameManager.OpenDbContext(saveId);
        var playerClubId = preMatch.Launch.PlayerClubId;
        var starters = db.Players.AsNoTracking()
            .Where(p => p.ClubId == playerClubId
                && !p.IsRetired
                && p.LineupSlot >= 1 && p.LineupSlot <= 11
                && (p.InjuryRounds > 0 || p.SuspendedRounds > 0))
            .OrderBy(p => p.LineupSlot)
            .Select(p => new UnavailableStarterSnapshot(p.Id, p.Name, p.InjuryRounds, p.SuspendedRounds))
            .ToList();

        var setup = preMatch.Launch.MatchSetup;
        // The user's team is picked by the home club id; any other case falls to the away side.
        var team = setup.Home.ClubId == playerClubId ? setup.Home : setup.Away;
        var preparedIds = team.Starters.Select(s => s.PlayerId).ToList();
        // This query matches by id alone, with no club or retirement filter.
        var preparedUnavailable = db.Players.AsNoTracking()
            .Where(p => preparedIds.Contains(p.Id) && (p.InjuryRounds > 0 || p.SuspendedRounds > 0))
            .OrderBy(p => p.Id)
            .Select(p => new UnavailableStarterSnapshot(p.Id, p.Name, p.InjuryRounds, p.SuspendedRounds))
            .ToList();

        return new StarterAvailabilitySnapshot(starters, preparedUnavailable);
    }

    public PreMatchSnapshot LoadPreMatch(string saveId)
    {
        using var db = _saveGameManager.OpenDbContext(saveId);

        // Only the launch part is reused from the context for ratings and lineups. Metadata,
        // season, round map and fixture are used for labels, standings and form.
        var (metadata, season, roundMap, fixture, launch) = BuildNextMatchLaunchContext(db, saveId);
        var clubs = db.Clubs.AsNoTracking().OrderBy(c => c.Id).ToList();
        var clubsById = clubs.ToDictionary(c => c.Id);
        var homeClub = clubsById[fixture.HomeClubId];
        var awayClub = clubsById[fixture.AwayClubId];
        // Completed fixtures of the current season with both scores set, in round order, feed the
        // standings and recent form of both sides.
        var seasonFixtures = db.Fixtures.AsNoTracking()
            .Where(f => f.SeasonId == season.Id && f.Status == FixtureStatus.Completed && f.HomeGoals.HasValue && f.AwayGoals.HasValue)
            .OrderBy(f => f.RoundNumber)
            .ThenBy(f => f.Id)
            .ToList();
        var leagueCompetitions = db.Competitions.AsNoTracking()
            .Where(c => c.Type == CompetitionType.League)
            .OrderBy(c => c.DivisionLevel)
            .ThenBy(c => c.Id)
            .ToList();
        // The cache is keyed by league competition id, so when both clubs share a division its
        // table is built only once.
        var standingsCache = new Dictionary<int, (string Name, List<StandingsRowSnapshot> Rows)>();

        // The same balance feeds the strength and modifier steps for both sides, keeping the two
        // ratings comparable.
        var preMatchBalance = launch.MatchSetup.EffectiveBalance;

        var homeStrengths = SectorStrengthCalculator.Calculate(launch.MatchSetup.Home, preMatchBalance);
        var awayStrengths = SectorStrengthCalculator.Calculate(launch.MatchSetup.Away, preMatchBalance);

        // Each side is rated with its own tactics against the opponent's. The home flag and the
        // easy-difficulty bonus flag come from that side.
        var homeRatings = TacticalModifierCalculator.Apply(
            homeStrengths, launch.MatchSetup.Home.Tactics, launch.MatchSetup.Away.Tactics,
            isHome: true, isDerby: launch.MatchSetup.IsDerby, neutralVenue: launch.MatchSetup.NeutralVenue,
            balance: preMatchBalance, applyEasyDifficultyBonus: launch.MatchSetup.Home.HasEasyDifficultyBonus);
        var awayRatings = TacticalModifierCalculator.Apply(
            awayStrengths, launch.MatchSetup.Away.Tactics, launch.MatchSetup.Home.Tactics,
            isHome: false, isDerby: launch.MatchSetup.IsDerby, neutralVenue: launch.MatchSetup.NeutralVenue,
            balance: preMatchBalance, applyEasyDifficultyBonus: launch.MatchSetup.Away.HasEasyDifficultyBonus);

        // Ids from both squads, starters and bench, are merged without repeats. ToEntry indexes
        // this dictionary directly, so a setup player missing from the Players table throws
        // KeyNotFoundException.
        var involvedPlayerIds = launch.MatchSetup.Home.Starters
            .Concat(launch.MatchSetup.Home.Bench)
            .Concat(launch.MatchSetup.Away.Starters)
            .Concat(launch.MatchSetup.Away.Bench)
            .Select(p => p.PlayerId)
            .Distinct()
            .ToList();
        var playerEntitiesById = db.Players.AsNoTracking()
            .Where(p => involvedPlayerIds.Contains(p.Id))
            .ToDictionary(p => p.Id);

        // A fixture with no competition falls back to a fixed league name.
        string CompetitionLabel() => fixture.Competition?.Name ?? "Brasileirão Série A";
        // Cup matches read "Copa" or "Copa • stage"; league matches read, for example, "Rodada 5
        // de 38".
        string RoundLabel() => launch.IsCup
            ? string.IsNullOrWhiteSpace(launch.StageLabel) ? "Copa" : $"Copa • {launch.StageLabel}"
            : $"Rodada {launch.RoundNumber} de {launch.TotalRounds}";

        var homeSide = BuildSide(
            homeClub, launch.HomeClub, launch.MatchSetup.Home, homeRatings, isHome: true);
        var awaySide = BuildSide(
            awayClub, launch.AwayClub, launch.MatchSetup.Away, awayRatings, isHome: false);
        return new PreMatchSnapshot(
            Launch: launch,
            CompetitionName: CompetitionLabel(),
            RoundOrStageLabel: RoundLabel(),
            StadiumName: launch.StadiumName,
            IsDerby: launch.MatchSetup.IsDerby,
            IsCup: launch.IsCup,
            HomeTeam: homeSide,
            AwayTeam: awaySide);

        // Coluna de um time no pré-jogo: classificação na liga da divisão, forma recente e escalação do MatchSetup.
        PreMatchTeamSnapshot BuildSide(
            ClubEntity club,
            ClubVisualIdentity visual,
            TeamSetup team,
            EffectiveTeamRatings ratings,
            bool isHome)
        {
            // The league is matched by the club's division level, taking the first by division
            // then id. Without a match, position and points stay null, played is 0 and the label
            // is empty.
            var league = leagueCompetitions.FirstOrDefault(c => c.DivisionLevel == club.DivisionLevel);
            StandingsRowSnapshot? standing = null;
            if (league is not null)
            {
                if (!standingsCache.TryGetValue(league.Id, out var table))
                {
                    // The table is built from all clubs of that division and only the fixtures of
                    // this league competition.
                    table = (league.Name, BuildStandingsRows(
                        clubs.Where(c => c.DivisionLevel == league.DivisionLevel).ToList(),
                        seasonFixtures.Where(f => f.CompetitionId == league.Id).ToList(),
                        metadata.PlayerClubId,
                        league.RelegationSlots));
                    standingsCache[league.Id] = table;
                }

                standing = table.Rows.FirstOrDefault(r => r.Club.ClubId == club.Id);
            }

            // Position and overall come from the stored player; assigned slot position and initial
            // energy come from the setup snapshot.
            PreMatchPlayerEntry ToEntry(PlayerSnapshot player, int lineupSlot, bool isStarter) => new(
                player.PlayerId,
                player.Name,
                playerEntitiesById[player.PlayerId].PrimaryPosition,
                player.AssignedSlotPosition,
                playerEntitiesById[player.PlayerId].Overall,
                player.InitialEnergy,
                lineupSlot,
                isStarter);

            // Numbers follow order in the setup, not the stored LineupSlot: starters run from 1
            // and bench from 12. The third bench player gets 14.
            var starters = team.Starters.Select((p, i) => ToEntry(p, i + 1, isStarter: true)).ToList();
            var bench = team.Bench.Select((p, i) => ToEntry(p, 12 + i, isStarter: false)).ToList();
            // AverageOverall is 0 when there are no starters, which avoids Average throwing on an
            // empty list. Each sector strength passes through ClampRating.
            return new PreMatchTeamSnapshot(
                visual,
                IsPlayerClub: club.Id == metadata.PlayerClubId,
                IsHome: isHome,
                LeaguePosition: standing?.Position,
                LeaguePoints: standing?.Points,
                LeaguePlayed: standing?.Played ?? 0,
                LeagueLabel: league?.Name ?? string.Empty,
                team.Tactics.Formation,
                FormationDefinition.GetDisplayName(team.Tactics.Formation),
                AverageOverall: starters.Count == 0 ? 0 : starters.Average(p => p.Overall),
                DefenseStrength: ClampRating(ratings.Defense),
                MidfieldStrength: ClampRating(ratings.Midfield),
                AttackStrength: ClampRating(ratings.Attack),
                BuildPreMatchRecentForm(club.Id, seasonFixtures, clubsById, roundMap),
                starters,
                bench);
        }
    }
}
