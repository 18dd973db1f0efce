/*
 * Enumerates the eight player position codes used by the engine contract.
 */
namespace FenlaNia.Engine.Contracts;

public enum PlayerPosition
{
    GOL,
    ZAG,
    LD,
    LE,
    VOL,
    MEI,
    PON,
    CA
}
