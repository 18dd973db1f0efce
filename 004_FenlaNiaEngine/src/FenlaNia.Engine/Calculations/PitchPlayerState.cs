using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Estado de um jogador no campo durante uma partida simulada.
/// Imutável: combina o snapshot de perfil com a posição tática e o estado corrente (energia/moral).
/// </summary>
public sealed record PitchPlayerState(
    PlayerSnapshot Player,
    PlayerPosition SlotPosition,
    double CurrentEnergy,
    double Morale,
    bool IsSentOff = false)
{
    /// <summary>
    /// Cria um estado de campo a partir de um snapshot de jogador, usando a posição designada pelo snapshot.
    /// </summary>
    /// <param name="snapshot">Snapshot do jogador.</param>
    /// <returns>Estado do jogador em campo (não ejetado).</returns>
    /// <exception cref="ArgumentNullException">Se <paramref name="snapshot"/> for nulo.</exception>
    public static PitchPlayerState FromSnapshot(PlayerSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        return new(snapshot, snapshot.AssignedSlotPosition, snapshot.InitialEnergy, snapshot.Morale);
    }
}
