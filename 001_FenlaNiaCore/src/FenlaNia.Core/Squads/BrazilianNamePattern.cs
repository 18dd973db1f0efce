namespace FenlaNia.Core.Squads;

/// <summary>Structural pattern for Brazilian football name generation.</summary>
public enum BrazilianNamePattern
{
    /// Standard: First name + Last name (e.g., "Gabriel Silva")
    FirstPlusLast = 0,

    /// Mononym: Only first name (e.g., "Neymar")
    OnlyFirstName = 1,

    /// Mononym: Only last name (e.g., "Cafu")
    OnlyLastName = 2,

    /// Compound first name: Two first names (e.g., "Nathaniel João")
    TwoFirstNames = 3,

    /// Diminutive-heavy: First name is diminutive + last name (e.g., "Gabizinho Silva")
    Diminutive = 4,

    /// Abbreviated first: First name abbreviated + last name (e.g., "Cristopher S.")
    AbbreviatedFirstPlusLast = 5,

    /// Legacy first name fallback — derived fixture nickname (e.g., "Leozinho Silva").
    DerivedNickname = 6,

    /// Stored nickname not matching the `-inho` pattern (e.g., long-form informal rename).
    OtherNickname = 7,

    /// Augmentative end to the first name (e.g., "Joãozão D'Angelo").
    Augmentative = 8,

    /// Geographic / landmark nickname (e.g., "Cariocão Costa").
    GeographicNickname = 9,

    /// Geographic / landmark nickname combined with the real first name (e.g., "William Reverendão").
    FirstPlusLocality = 10,

    /// Stored nickname alone when surname tables run dry (e.g., "Troquinha Silva").
    NicknamePlusLast = 11,
}
