/*
 * Match intensity levels. Normal leaves ratings unchanged in the tactical calculator.
 */
namespace FenlaNia.Engine.Contracts;

public enum TacticalIntensity
{
    Conservadora,
    Normal,
    Intensa
}
