/*
 * Static tables for building one squad: a height band per position, a 0–99 roll mapped to a
 * preferred foot by position, and a player count per position. Callers are expected to supply the
 * roll themselves, so the same roll always gives the same foot for a position.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core;

public static class SquadComposition
{
    public const int SquadSize = 23;

    /// <summary>
    /// Returns an inclusive-looking (Minimum, Maximum) pair in the same unit for every position;
    /// any position not listed throws instead of falling back.
    /// </summary>
    public static (int Minimum, int Maximum) HeightRange(Position position) => position switch
    {
        Position.GOL => (181, 200),
        Position.ZAG => (181, 197),
        Position.LE or Position.LD => (168, 184),
        Position.VOL => (172, 190),
        Position.MEI => (168, 186),
        Position.PON => (166, 183),
        Position.CA => (176, 196),
        _ => throw new ArgumentOutOfRangeException(nameof(position))
    };

    public static PreferredFoot RollPreferredFoot(Position position, int rollZeroToNinetyNine)
    {
        // Out-of-range rolls are clamped, so -5 acts as 0 and 150 as 99, and every roll lands in a
        // band.
        var roll = Math.Clamp(rollZeroToNinetyNine, 0, 99);
        // Arms are tried top to bottom. For LE, roll 80 gives Ambidestro, 90 gives Destro and 0–73
        // gives Canhoto. MEI, PON, CA and any other position use the last three arms: 0–67 Destro,
        // 68–87 Canhoto, 88–99 Ambidestro.
        return position switch
        {
            Position.LE when roll >= 74 && roll < 90 => PreferredFoot.Ambidestro,
            Position.LE when roll >= 90 => PreferredFoot.Destro,
            Position.LE => PreferredFoot.Canhoto,

            Position.LD when roll >= 80 && roll < 95 => PreferredFoot.Ambidestro,
            Position.LD when roll >= 95 => PreferredFoot.Canhoto,
            Position.LD => PreferredFoot.Destro,

            Position.GOL when roll >= 80 && roll < 94 => PreferredFoot.Canhoto,
            Position.GOL when roll >= 94 => PreferredFoot.Ambidestro,
            Position.GOL => PreferredFoot.Destro,

            Position.ZAG or Position.VOL when roll >= 74 && roll < 92 => PreferredFoot.Canhoto,
            Position.ZAG or Position.VOL when roll >= 92 => PreferredFoot.Ambidestro,
            Position.ZAG or Position.VOL => PreferredFoot.Destro,

            _ when roll >= 68 && roll < 88 => PreferredFoot.Canhoto,
            _ when roll >= 88 => PreferredFoot.Ambidestro,
            _ => PreferredFoot.Destro
        };
    }

    /// <summary>
    /// The counts add up to 23, the same as SquadSize.
    /// </summary>
    public static readonly IReadOnlyDictionary<Position, int> Quota = new Dictionary<Position, int>
    {
        [Position.GOL] = 3,
        [Position.ZAG] = 4,
        [Position.LD] = 2,
        [Position.LE] = 2,
        [Position.VOL] = 3,
        [Position.MEI] = 3,
        [Position.PON] = 4,
        [Position.CA] = 2
    };
}
