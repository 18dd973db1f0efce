namespace FenlaNia.Engine.Random;

/// <summary>
/// Gerador SplitMix64 de 64 bits determinístico e puro.
///
/// Este gerador é usado principalmente como <b>strong seed mixer</b> para derivar
/// sub-seeds a partir de uma seed mãe <see cref="ulong"/>, onde cada
/// bit de saída depende de todos os bits de entrada via shifts, multiplicações e XORs.
///
/// Referência canônica: Steele Jr., G. L., Lea, D., & Flood, C. H. (2014).
/// Fast Splittable Pseudorandom Number Generators. Proceedings of the 2014 ACM
/// SIGPLAN International Conference on Object-Oriented Programming, Systems,
/// Languages, and Applications (OOPSLA ’14), 453–472.
///
/// CRITÉRIO: determinístico, reproduzível em Python, Go e WebAssembly.
/// </summary>
public struct SplitMix64
{
    /// <summary>
    /// Valor interno atual do gerador.
    /// </summary>
    private ulong _state;

    /// <summary>
    /// Inicializa o gerador com a seed fornecida.
    /// </summary>
    public SplitMix64(ulong seed) => _state = seed;

    /// <summary>
    /// Retorna o próximo valor de 64 bits da sequência.
    /// </summary>
    public ulong NextUInt64()
    {
        unchecked
        {
            _state += 0x9E3779B97F4A7C15UL;
            var z = (_state ^ (_state >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
    }

    /// <summary>
    /// Combina e mistura um valor 64 bits adicional (útil para derivation strategies).
    /// </summary>
    public static ulong Mix(ulong value)
    {
        unchecked
        {
            var z = (value + 0x9E3779B97F4A7C15UL ^ ((value + 0x9E3779B97F4A7C15UL) >> 30))
                        * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
    }
}
