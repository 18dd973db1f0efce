namespace FenlaNia.Core.Squads;

// Splitmix64. Deterministic, pure C#, no BCL RNG dependency — the
// same seed reproduces the same pack on every platform and .NET
// version.
internal sealed class DeterministicRng
{
    private ulong _state;
    public DeterministicRng(ulong seed) => _state = seed;

    // Mix two ids into a stream seed. The constants are a well-known
    // odd multiplier + a splitmix-style finaliser.
    public static ulong Mix(ulong a, ulong b)
    {
        var z = a ^ b * 0x9E3779B97F4A7C15UL;
        var rng = new DeterministicRng(z);
        rng.NextULong(); // discard the state's first output
        return rng.NextULong();
    }

    public ulong NextULong()
    {
        _state += 0x9E3779B97F4A7C15UL;
        var z = _state;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }

    public int Next(int min, int max) =>
        (int)(min + (long)(NextULong() % (ulong)(max - min + 1)));
}
