/*
 * Per-team match state: builds runtime player states from a TeamSetup, accumulates team counters
 * and answers lineup queries for the simulation. The constructor gives each starter a flank
 * through ResolveStarterFlanks and keeps starters in OnPitch and bench players in Bench, with both
 * also in AllPlayers, starters first. Queries filter OnPitch by IsActiveOnPitch, so sent-off
 * players stay in the list but drop out of selection. BuildStats turns the counters into
 * TeamMatchStats, using the combined possession weight of both teams to get a percentage.
 */
using System.Collections.Immutable;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Simulation;

namespace FenlaNia.Engine.Simulation;

internal sealed class RuntimeTeamState
{
    public RuntimeTeamState(TeamSetup setup, TeamSide side)
    {
        Setup = setup;
        Side = side;
        Tactics = setup.Tactics;
        // These are initial capacities only; the lists grow if a setup holds more players.
        OnPitch = new List<RuntimePlayerState>(11);
        Bench = new List<RuntimePlayerState>(7);
        AllPlayers = new List<RuntimePlayerState>(18);

        // The returned array is index-aligned with setup.Starters, which the loop below relies on.
        var slotFlanks = ResolveStarterFlanks(setup.Starters, setup.Tactics.Formation);

        for (var i = 0; i < setup.Starters.Length; i++)
        {
            var state = new RuntimePlayerState(setup.Starters[i], side, isStarter: true, slotFlanks[i]);
            OnPitch.Add(state);
            AllPlayers.Add(state);
        }

        // Enumerating a default ImmutableArray throws, so an unset bench leaves Bench empty
        // instead.
        if (!setup.Bench.IsDefault)
        {
            foreach (var player in setup.Bench)
            {
                var state = new RuntimePlayerState(player, side, isStarter: false);
                Bench.Add(state);
                AllPlayers.Add(state);
            }
        }
    }

    private static FieldFlank[] ResolveStarterFlanks(ImmutableArray<PlayerSnapshot> starters, Formation formation)
    {
        var slots = FormationDefinition.GetSlotDefinitions(formation);
        var result = new FieldFlank[starters.Length];

        // Fast path: when the starters match the formation's slots one-to-one and in order, each
        // starter takes its slot's flank directly.
        if (starters.Length == slots.Length)
        {
            bool allMatch = true;
            for (int i = 0; i < slots.Length; i++)
            {
                if (starters[i].AssignedSlotPosition != slots[i].Position)
                {
                    allMatch = false;
                    break;
                }
            }

            if (allMatch)
            {
                for (int i = 0; i < slots.Length; i++)
                    result[i] = slots[i].Flank;
                return result;
            }
        }

        // Otherwise each starter takes the first unused slot with the same position, and that slot
        // is removed, so two starters sharing a position receive the flanks of two different slots
        // in slot order.
        var remaining = new List<FormationSlot>(slots.Length);
        foreach (var slot in slots)
            remaining.Add(slot);

        for (int i = 0; i < starters.Length; i++)
        {
            var slotPos = starters[i].AssignedSlotPosition;
            int matchIdx = remaining.FindIndex(s => s.Position == slotPos);
            if (matchIdx >= 0)
            {
                result[i] = remaining[matchIdx].Flank;
                remaining.RemoveAt(matchIdx);
            }
            else
            {
                // No free slot matches, so the flank comes from the position alone: LD goes to
                // Direita, LE to Esquerda and every other position to Centro.
                result[i] = slotPos switch
                {
                    PlayerPosition.LD => FieldFlank.Direita,
                    PlayerPosition.LE => FieldFlank.Esquerda,
                    _ => FieldFlank.Centro
                };
            }
        }

        return result;
    }

    public TeamSetup Setup { get; }

    public TeamSide Side { get; }

    /// <summary>
    /// Settable, so it can differ from Setup.Tactics once the match is under way.
    /// </summary>
    public TacticsSnapshot Tactics { get; set; }

    public List<RuntimePlayerState> OnPitch { get; }

    public List<RuntimePlayerState> Bench { get; }

    public List<RuntimePlayerState> AllPlayers { get; }

    public int SubstitutionsUsed { get; set; }

    public int Goals { get; set; }

    public double PossessionWeightSum { get; set; }

    public int Shots { get; set; }

    public int ShotsOnTarget { get; set; }

    public int Corners { get; set; }

    public int Fouls { get; set; }

    public int YellowCards { get; set; }

    public int RedCards { get; set; }

    public int PenaltiesAwarded { get; set; }

    public int PenaltiesScored { get; set; }

    public int Saves { get; set; }

    public int BigChances { get; set; }

    public PitchPlayerState[] BuildPitchLineup()
    {
        var lineup = new PitchPlayerState[OnPitch.Count];
        for (var i = 0; i < OnPitch.Count; i++)
        {
            lineup[i] = OnPitch[i].ToPitchState();
        }

        return lineup;
    }

    public List<RuntimePlayerState> GetActivePlayers()
    {
        var players = new List<RuntimePlayerState>(OnPitch.Count);
        foreach (var player in OnPitch)
        {
            if (player.IsActiveOnPitch)
            {
                players.Add(player);
            }
        }

        return players;
    }

    public List<RuntimePlayerState> GetActiveOutfieldPlayers()
    {
        var players = new List<RuntimePlayerState>(OnPitch.Count);
        foreach (var player in OnPitch)
        {
            // Filters on the current slot, not on the player's primary position.
            if (player.IsActiveOnPitch && player.SlotPosition != PlayerPosition.GOL)
            {
                players.Add(player);
            }
        }

        return players;
    }

    public RuntimePlayerState GetActiveGoalkeeper()
    {
        foreach (var player in OnPitch)
        {
            if (player.IsActiveOnPitch && player.SlotPosition == PlayerPosition.GOL)
            {
                return player;
            }
        }

        // With no active player in the GOL slot, the active player with the highest Goleiro
        // attribute stands in; on a tie the earlier player in OnPitch is kept.
        RuntimePlayerState? bestGk = null;
        foreach (var player in OnPitch)
        {
            if (player.IsActiveOnPitch)
            {
                if (bestGk == null || player.Snapshot.Attributes.Goleiro > bestGk.Snapshot.Attributes.Goleiro)
                {
                    bestGk = player;
                }
            }
        }

        // If nobody is active, the first OnPitch player is returned even when sent off, so OnPitch
        // must not be empty here.
        return bestGk ?? OnPitch[0];
    }

    public RuntimePlayerState? FindActivePlayerById(int? playerId)
    {
        // A null id yields null, as does an id that belongs to a benched or sent-off player.
        if (playerId is null)
        {
            return null;
        }

        foreach (var player in OnPitch)
        {
            if (player.IsActiveOnPitch && player.Snapshot.PlayerId == playerId.Value)
            {
                return player;
            }
        }

        return null;
    }

    public TeamMatchStats BuildStats(double totalPossessionSum)
    {
        // Share of both teams' combined weight, rounded to one decimal: 30 out of 70 gives 42.857,
        // reported as 42.9; a zero total gives an even 50.0.
        var possessionPercent = totalPossessionSum > 0
            ? Math.Round((PossessionWeightSum / totalPossessionSum) * 100.0, 1, MidpointRounding.AwayFromZero)
            : 50.0;

        return new TeamMatchStats(
            Goals,
            possessionPercent,
            Shots,
            ShotsOnTarget,
            Corners,
            Fouls,
            YellowCards,
            RedCards,
            PenaltiesAwarded,
            PenaltiesScored,
            Saves,
            BigChances);
    }
}
