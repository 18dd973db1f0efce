namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Abas da Central ao Vivo: Feed e Estatísticas.
/// </summary>
public enum LiveCenterTab
{
    /// <summary>Feed ao vivo.</summary>
    Feed,

    /// <summary>Estatísticas da partida em andamento.</summary>
    Statistics
}

/// <summary>
/// Velocidades da simulação ao vivo.
/// </summary>
public enum LiveMatchSpeed
{
    /// <summary>Pausado.</summary>
    Paused,

    /// <summary>Velocidade normal (×1).</summary>
    Speed1x,

    /// <summary>Acelerado (×2).</summary>
    Speed2x,

    /// <summary>Veloz (×4).</summary>
    Speed4x
}
