/*
 * Describes one club's match lineup and checks it: Validate requires a non-blank name, exactly 11
 * starters, at most 7 bench players and tactics, validates each player, and rejects any player id
 * repeated across starters and bench.
 */
using System.Collections.Immutable;

namespace FenlaNia.Engine.Contracts;

public sealed record TeamSetup(
    int ClubId,
    string ClubName,
    ImmutableArray<PlayerSnapshot> Starters,   // exatamente 11
    ImmutableArray<PlayerSnapshot> Bench,      // até 7
    TacticsSnapshot Tactics,
    bool IsPlayerControlled = false,
    bool HasEasyDifficultyBonus = false)
{
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(ClubName))
            throw new ArgumentException("Nome do clube é obrigatório.", nameof(ClubName));

        // IsDefault is tested first because reading Length on a default ImmutableArray throws.
        if (Starters.IsDefault || Starters.Length != 11)
            throw new ArgumentException($"A equipe '{ClubName}' deve ter exatamente 11 titulares.", nameof(Starters));

        // A default Bench is accepted as an empty bench.
        if (!Bench.IsDefault && Bench.Length > 7)
            throw new ArgumentException($"A equipe '{ClubName}' pode ter no máximo 7 reservas.", nameof(Bench));

        ArgumentNullException.ThrowIfNull(Tactics);

        // One set serves both loops, so a starter also listed on the bench counts as a duplicate.
        var playerIds = new HashSet<int>();

        foreach (var starter in Starters)
        {
            ArgumentNullException.ThrowIfNull(starter);
            starter.Validate();
            if (!playerIds.Add(starter.PlayerId))
                throw new ArgumentException($"Jogador duplicado (Id={starter.PlayerId}) na equipe '{ClubName}'.");
        }

        if (!Bench.IsDefault)
        {
            foreach (var sub in Bench)
            {
                ArgumentNullException.ThrowIfNull(sub);
                sub.Validate();
                if (!playerIds.Add(sub.PlayerId))
                    throw new ArgumentException($"Jogador duplicado (Id={sub.PlayerId}) na equipe '{ClubName}'.");
            }
        }
    }
}
