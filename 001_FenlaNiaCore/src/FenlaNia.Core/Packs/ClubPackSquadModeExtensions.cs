/*
 * Adapts a club pack to a squad mode. Real mode returns the pack unchanged. Any other mode returns
 * a copy whose clubs take their fictional squad level when one is set, and whose player list is
 * empty.
 */
using FenlaNia.Core.Squads;

namespace FenlaNia.Core.Packs;

/// <summary>
/// Define como um ClubPack acomoda um modo de elenco.
/// </summary>
public static class ClubPackSquadModeExtensions
{
    public static ClubPack ForSquadMode(this ClubPack pack, SquadMode mode)
    {
        ArgumentNullException.ThrowIfNull(pack);

        if (mode == SquadMode.Real)
        {
            return pack;
        }

        // The with-copies leave the original pack and clubs untouched. A club whose
        // FictionalSquadLevel is null keeps its TargetSquadLevel.
        return pack with
        {
            Clubs = pack.Clubs
                .Select(
                    c => c with
                    {
                        TargetSquadLevel = c.FictionalSquadLevel ?? c.TargetSquadLevel,
                    })
                .ToArray(),
            Players = Array.Empty<PlayerDefinition>(),
        };
    }
}
