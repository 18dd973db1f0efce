/*
 * Identifies which of the two teams, home or away, something refers to.
 */
namespace FenlaNia.Engine.Contracts;

public enum TeamSide
{
    Home,
    Away
}
