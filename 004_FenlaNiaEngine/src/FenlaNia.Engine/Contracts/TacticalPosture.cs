/*
 * Tactical postures. Equilibrada leaves ratings unchanged, and every other value shifts attack and
 * defense.
 */
namespace FenlaNia.Engine.Contracts;

public enum TacticalPosture
{
    Defensiva,
    Equilibrada,
    Ofensiva,
    RetrancaMaxima,
    TudoOuNada
}
