namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Classificação da adequação de um jogador ao slot tático que ele ocupa.
/// </summary>
public enum SlotImprovisationKind
{
    /// <summary>Posição natural do jogador.</summary>
    Natural,

    /// <summary>Posição secundária do jogador.</summary>
    Secondary,

    /// <summary>Posição vizinha à do jogador.</summary>
    Neighbor,

    /// <summary>Improvisação posicional.</summary>
    Improvised,

    /// <summary>Escalação inviável.</summary>
    Unavailable
}
