/*
 * Enumerates a player's preferred foot: right, left or both.
 */
namespace FenlaNia.Engine.Contracts;

public enum PreferredFoot
{
    Destro,
    Canhoto,
    Ambidestro
}
