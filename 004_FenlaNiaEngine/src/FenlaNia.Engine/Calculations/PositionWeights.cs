using System.Collections.ObjectModel;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Perfil de pesos de atributos para cada posição do jogo.
/// </summary>
public sealed record PositionWeightProfile(
    double Velocidade,
    double Finalizacao,
    double Passe,
    double Tecnica,
    double Defesa,
    double Forca,
    double Resistencia,
    double Goleiro,
    double AlturaNorm)
{
    /// <summary>
    /// Total de todos os pesos do perfil (ideal: ~1.0 para normalizar a avaliação).
    /// </summary>
    public double TotalWeight =>
        Velocidade + Finalizacao + Passe + Tecnica + Defesa + Forca + Resistencia + Goleiro + AlturaNorm;
}

/// <summary>
/// Definições canônicas de pesos ponderados de atributos para cada posição do jogo.
/// Fornecer nomenclatura clara e valida de atributos por contexto tático (posição/zona).
/// </summary>
public static class PositionWeights
{
    private static readonly ReadOnlyDictionary<PlayerPosition, PositionWeightProfile> Profiles =
        new(new Dictionary<PlayerPosition, PositionWeightProfile>
        {
            // GK: Goleiro (Guardião) — foco em atributos de goleiro, passe e altura
            [PlayerPosition.GOL] = new(
                Velocidade: 0.05, Finalizacao: 0.0, Passe: 0.10, Tecnica: 0.05,
                Defesa: 0.0, Forca: 0.05, Resistencia: 0.0, Goleiro: 0.65, AlturaNorm: 0.10),

            // ZAG: Zagueiro (Central) — foco em defesa, força e velocidade
            [PlayerPosition.ZAG] = new(
                Velocidade: 0.12, Finalizacao: 0.0, Passe: 0.08, Tecnica: 0.05,
                Defesa: 0.42, Forca: 0.25, Resistencia: 0.08, Goleiro: 0.0, AlturaNorm: 0.0),

            // LD: Lateral Direito — balanceado, mais velocidade
            [PlayerPosition.LD] = new(
                Velocidade: 0.22, Finalizacao: 0.05, Passe: 0.18, Tecnica: 0.12,
                Defesa: 0.23, Forca: 0.08, Resistencia: 0.12, Goleiro: 0.0, AlturaNorm: 0.0),

            // LE: Lateral Esquerdo — mesmo perfil do LD (simétrico)
            [PlayerPosition.LE] = new(
                Velocidade: 0.22, Finalizacao: 0.05, Passe: 0.18, Tecnica: 0.12,
                Defesa: 0.23, Forca: 0.08, Resistencia: 0.12, Goleiro: 0.0, AlturaNorm: 0.0),

            // VOL: Volante (Volante de Proteção) — defesa e passe, forte marcação
            [PlayerPosition.VOL] = new(
                Velocidade: 0.10, Finalizacao: 0.05, Passe: 0.18, Tecnica: 0.10,
                Defesa: 0.30, Forca: 0.15, Resistencia: 0.12, Goleiro: 0.0, AlturaNorm: 0.0),

            // MEI: Meia Central — altamente criativo, passe e técnica
            [PlayerPosition.MEI] = new(
                Velocidade: 0.12, Finalizacao: 0.15, Passe: 0.28, Tecnica: 0.27,
                Defesa: 0.05, Forca: 0.05, Resistencia: 0.08, Goleiro: 0.0, AlturaNorm: 0.0),

            // PON: Ponta (Extremo) — velocidade máxima, atacante
            [PlayerPosition.PON] = new(
                Velocidade: 0.28, Finalizacao: 0.17, Passe: 0.18, Tecnica: 0.22,
                Defesa: 0.0, Forca: 0.05, Resistencia: 0.10, Goleiro: 0.0, AlturaNorm: 0.0),

            // CA: Centroavante — finalização máxima e força
            [PlayerPosition.CA] = new(
                Velocidade: 0.15, Finalizacao: 0.35, Passe: 0.08, Tecnica: 0.15,
                Defesa: 0.0, Forca: 0.20, Resistencia: 0.07, Goleiro: 0.0, AlturaNorm: 0.0),
        });

    /// <summary>
    /// Retorna o perfil completo de pesos para uma dada posição.
    /// </summary>
    /// <param name="position">Posição do jogador.</param>
    /// <returns>Perfil de pesos com todos os 9 atributos ponderados.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Se a posição não existir (futuro).</exception>
    public static PositionWeightProfile GetProfile(PlayerPosition position)
    {
        if (!Profiles.TryGetValue(position, out var profile))
        {
            throw new ArgumentOutOfRangeException(nameof(position), position, "Posição inválida.");
        }

        return profile;
    }

    /// <summary>
    /// Retorna todos os perfis de posição disponíveis (apenas leitura).
    /// </summary>
    public static IReadOnlyDictionary<PlayerPosition, PositionWeightProfile> All => Profiles;
}
