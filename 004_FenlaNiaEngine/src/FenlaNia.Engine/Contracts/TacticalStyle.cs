/*
 * Tactical styles. Equilibrado adds no modifiers in the tactical calculator.
 */
namespace FenlaNia.Engine.Contracts;

public enum TacticalStyle
{
    Equilibrado,
    PosseDeBola,
    ContraAtaque,
    PressaoAlta
}
