/*
 * Name records: the public result of name generation, and an internal candidate holding its word
 * parts.
 */
namespace FenlaNia.Core.Squads;

public sealed record GeneratedBrazilianName(
    string DisplayName,
    string FullName,
    string FirstName,
    BrazilianNamePattern Pattern);

internal sealed record BrazilianNameCandidate(
    string DisplayName,
    string FullName,
    string FirstWord,
    string LastName1,
    string LastName2,
    string Locality,
    BrazilianNamePattern Pattern)
{
    /// <summary>
    /// Lazily yields four alternative names in this fixed order, each starting with FirstWord.
    /// </summary>
    public IEnumerable<string> GetCompoundFallbacks()
    {
        yield return FirstWord + " " + LastName1;
        yield return FirstWord + " " + LastName2;
        yield return FirstWord + " " + Locality;
        yield return $"{FirstWord} {LastName1} {LastName2}";
    }
}
