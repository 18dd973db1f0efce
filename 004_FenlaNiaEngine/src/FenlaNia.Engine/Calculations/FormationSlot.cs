using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Slot efetivo de um jogador no sistema 3-5-2 durante a partida.
/// </summary>
public readonly record struct FormationSlot(
    PlayerPosition Position,
    FieldFlank Flank);
