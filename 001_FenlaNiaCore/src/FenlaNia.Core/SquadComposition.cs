using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core;

public static class SquadComposition
{
    public const int SquadSize = 23;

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
        var roll = Math.Clamp(rollZeroToNinetyNine, 0, 99);
        return position switch
        {
            Position.LE when roll >= 74 && roll < 90 => PreferredFoot.Both,
            Position.LE when roll >= 90 => PreferredFoot.Right,
            Position.LE => PreferredFoot.Left,

            Position.LD when roll >= 80 && roll < 95 => PreferredFoot.Both,
            Position.LD when roll >= 95 => PreferredFoot.Left,
            Position.LD => PreferredFoot.Right,

            Position.GOL when roll >= 80 && roll < 94 => PreferredFoot.Left,
            Position.GOL when roll >= 94 => PreferredFoot.Both,
            Position.GOL => PreferredFoot.Right,

            Position.ZAG or Position.VOL when roll >= 74 && roll < 92 => PreferredFoot.Left,
            Position.ZAG or Position.VOL when roll >= 92 => PreferredFoot.Both,
            Position.ZAG or Position.VOL => PreferredFoot.Right,

            _ when roll >= 68 && roll < 88 => PreferredFoot.Left,
            _ when roll >= 88 => PreferredFoot.Both,
            _ => PreferredFoot.Right
        };
    }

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
