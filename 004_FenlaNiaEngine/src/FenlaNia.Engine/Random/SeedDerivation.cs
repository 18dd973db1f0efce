namespace FenlaNia.Engine.Random;

/// <summary>
/// Deriva seeds filhas a partir de uma seed mãe <see cref="ulong"/> de forma pura,
/// determinística e portável entre .NET, Python, Go e WebAssembly.
///
/// <para>
/// Estrutura de derivação hierárquica:
/// <code>
/// CareerSeed → SeasonSeed → RoundSeed → MatchSeed → SubsystemSeed
/// </code>
/// </para>
/// </summary>
public static class SeedDerivation
{
    /// <summary>
    /// FNV-1a 64-bit offset basis (constante padrão).
    /// </summary>
    private const ulong FnvOffsetBasis64 = 14695981039346656037;

    /// <summary>
    /// FNV-1a 64-bit prime (constante padrão).
    /// </summary>
    private const ulong FnvPrime64 = 1099511628211UL;

    /// <summary>
    /// Deriva a seed de uma partida a partir da hierarquia completa de derivação.
    /// </summary>
    /// <param name="careerSeed">A seed raiz da carreira.</param>
    /// <param name="seasonNumber">Número da temporada (1-based).</param>
    /// <param name="roundNumber">Número da rodada (1-based).</param>
    /// <param name="matchIndex">Índice da partida na rodada (1-based).</param>
    /// <returns>A seed imutável da partida.</returns>
    public static ulong DeriveMatchSeed(
        ulong careerSeed,
        int seasonNumber,
        int roundNumber,
        int matchIndex)
    {
        // Stage 1: SeasonSeed = Derive(CareerSeed, seasonNumber)
        var seasonSeed = SplitMix64.Mix(careerSeed ^ 0x4D41544348534545UL); // Salt "MATCHSEE"
        seasonSeed = SplitMix64.Mix(seasonSeed ^ (ulong)seasonNumber);

        // Stage 2: RoundSeed = Derive(SeasonSeed, roundNumber)
        var roundSeed = SplitMix64.Mix(seasonSeed ^ (ulong)roundNumber);

        // Stage 3: MatchSeed = Derive(RoundSeed, matchIndex)
        var matchSeed = SplitMix64.Mix(roundSeed ^ (ulong)matchIndex);

        return matchSeed;
    }

    /// <summary>
    /// Deriva a seed de um sub-sistema dentro da simulação de partida.
    /// Cada sub-sistema obtém uma sequência independente sem consumir do RNG principal.
    /// </summary>
    /// <param name="matchSeed">A seed base da partida.</param>
    /// <param name="subsystem">O sub-sistema que requisita uma seed.</param>
    /// <param name="salt">Salt opcional para gerar sub-sequências independentes.</param>
    /// <returns>A seed derivada deste sub-sistema.</returns>
    public static ulong DeriveSubsystemSeed(
        ulong matchSeed,
        MatchRngSubsystem subsystem,
        ulong salt = 0)
    {
        return DeriveSubSeed(matchSeed, (ulong)subsystem, salt);
    }

    /// <summary>
    /// Deriva uma seed genérica a partir de uma seed base, domínio (tag) e salt.
    /// Utilizado para isolar sub-seeds de cada visão (sequência, evento, gol) dentro do mesmo estágio,
    /// evitando colisões de seed que fundiriam sub-streams independentes.
    /// </summary>
    public static ulong DeriveSubSeed(ulong baseSeed, ulong domainTag, ulong salt = 0)
    {
        var stage = baseSeed ^ (domainTag * 0x9E3779B97F4A7C15UL); // Multiplicação de Knuth
        var subSeed = SplitMix64.Mix(stage);
        if (salt != 0)
        {
            subSeed = SplitMix64.Mix(subSeed ^ salt);
        }
        return subSeed;
    }

    /// <summary>
    /// Deriva uma seed a partir de uma string (serialização textual estável).
    /// </summary>
    public static ulong DeriveFromText(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        var bytes = System.Text.Encoding.UTF8.GetBytes(text);

        var hash = FnvOffsetBasis64;
        foreach (var b in bytes)
        {
            hash ^= b;
            hash *= FnvPrime64;
        }

        return SplitMix64.Mix(hash);
    }
}
