using System.Numerics;

namespace FenlaNia.Engine.Random;

/// <summary>
/// Gerador Xoshiro256** determinístico e puro de 64 bits.
///
/// Algoritmo: Blackman, D., & Vigna, S. Scrambled Linear Pseudorandom Number Generators.
///
/// Categoria: rápido, uma instância por partida, excelente qualidade estatística.
/// Período: 2^256 − 1.
/// O estado inicial é expandido a partir da seed via SplitMix64.
///
/// CRITÉRIO PRIMÁRIO: determinístico em qualquer linguagem.
/// </summary>
public sealed class Xoshiro256StarStar
{
    private ulong _s0, _s1, _s2, _s3;

    /// <summary>
    /// Inicializa o gerador com a seed fornecida. A seed é expandida via SplitMix64
    /// para garantir a distribuição correta dos quatro estados iniciais.
    /// </summary>
    public Xoshiro256StarStar(ulong seed)
    {
        var splitMix = new SplitMix64(seed);

        _s0 = splitMix.NextUInt64();
        _s1 = splitMix.NextUInt64();
        _s2 = splitMix.NextUInt64();
        _s3 = splitMix.NextUInt64();

        // garante que o estado não seja zero
        if ((_s0 | _s1 | _s2 | _s3) == 0)
        {
            _s0 = 0x9E3779B97F4A7C15;
        }
    }

    /// <summary>
    /// Retorna o próximo valor de 64 bits da sequência (algoritmo Xoshiro256** puro).
    /// </summary>
    public ulong NextUInt64()
    {
        var result = BitOperations.RotateLeft(_s1 * 5, 7) * 9;
        var t = _s1 << 17;

        _s2 ^= _s0;
        _s3 ^= _s1;
        _s1 ^= _s2;
        _s0 ^= _s3;

        _s2 ^= t;
        _s3 = BitOperations.RotateLeft(_s3, 45);

        return result;
    }

    /// <summary>
    /// Retorna um valor double uniforme em [0.0, 1.0) usando 53 bits de precisão.
    /// </summary>
    public double NextDouble()
    {
        return (NextUInt64() >> 11) * (1.0 / (1UL << 53));
    }

    /// <summary>
    /// Retorna um valor inteiro uniformemente distribuído em [minInclusive, maxExclusive).
    /// </summary>
    public int NextInt(int minInclusive, int maxExclusive)
    {
        if (maxExclusive <= minInclusive)
        {
            throw new ArgumentOutOfRangeException(nameof(maxExclusive),
                $"maxExclusive ({maxExclusive}) deve ser maior que minInclusive ({minInclusive}).");
        }

        var range = (ulong)maxExclusive - (ulong)minInclusive;

        // rejection sampling para evitar bias
        var threshold = (0UL - range) % range;
        ulong x;

        do
        {
            x = NextUInt64();
        }
        while (x < threshold);

        return minInclusive + (int)(x % range);
    }

    /// <summary>
    /// Retorna um valor inteiro uniformemente distribuído em [minInclusive, maxInclusive].
    /// </summary>
    public int NextIntInclusive(int minInclusive, int maxInclusive)
    {
        if (maxInclusive < minInclusive)
        {
            throw new ArgumentOutOfRangeException(nameof(maxInclusive),
                $"maxInclusive ({maxInclusive}) deve ser maior ou igual a minInclusive ({minInclusive}).");
        }

        // Caso especial: intervalo completo (maxInclusive - minInclusive + 1) excederia MaxValue
        if (minInclusive == int.MinValue && maxInclusive == int.MaxValue)
        {
            return (int)NextUInt64();
        }

        var range = (ulong)maxInclusive - (ulong)minInclusive + 1;
        var threshold = (0UL - range) % range;
        ulong x;

        do
        {
            x = NextUInt64();
        }
        while (x < threshold);

        return minInclusive + (int)(x % range);
    }

    /// <summary>
    /// Retorna true com a probabilidade especificada (0.0 ≤ probability ≤ 1.0).
    /// </summary>
    public bool NextBool(double probability)
    {
        if (probability <= 0.0) return false;
        if (probability >= 1.0) return true;
        return NextDouble() < probability;
    }

    /// <summary>
    /// Deriva um novo gerador independente a partir deste (sem consumir mais do que 64 bits
    /// do gerador pai). Útil para evitar inicialização repetida por jogador em larga escala.
    /// </summary>
    public Xoshiro256StarStar Fork(ulong streamId)
    {
        var mix = SeedDerivation.DeriveSubSeed(NextUInt64(), streamId);
        return new Xoshiro256StarStar(mix);
    }
}
