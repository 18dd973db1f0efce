/*
 * Builds random Brazilian-style player names. RollPattern picks a naming pattern using weights
 * that depend on height. GenerateCandidate draws first names, two surnames, a locality and an
 * optional connector and second prename, then BuildFullName assembles the formal name while the
 * pattern decides the shorter display name. Generate is a one-shot seeded entry point. For club
 * intakes, SeedExistingClubNames fills three caller-owned sets from the current roster, then each
 * ResolveUniqueYouthName call checks candidates against those sets and records what it accepts, so
 * the same sets must be passed to every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.Squads;

public static partial class BrazilianNameGenerator
{
    public static GeneratedBrazilianName Generate(int heightCm, ulong seed)
    {
        // A zero seed is swapped for a fixed nonzero constant. Any other seed is used as given, so
        // the same seed and height always give the same name.
        var rng = new Xoshiro256StarStar(seed == 0 ? 0x9E3779B97F4A7C15UL : seed);
        var candidate = GenerateCandidate(heightCm, rng);
        return new GeneratedBrazilianName(
            candidate.DisplayName,
            candidate.FullName,
            candidate.FirstWord,
            candidate.Pattern);
    }

    internal static BrazilianNameCandidate GenerateCandidate(int heightCm, Xoshiro256StarStar rng)
    {
        // The pattern is rolled first, so it uses the first random draw. Every path below then
        // draws surnames, locality and the connector roll in the same order.
        var pattern = RollPattern(heightCm, rng);

        var last1 = LastNames[rng.NextInt(0, LastNames.Length)];
        // The upper bound excludes the last entry. If this draw equals last1, it is swapped for
        // that last entry, so the two surnames differ unless the list holds duplicates.
        var last2Index = rng.NextInt(0, LastNames.Length - 1);
        var last2 = LastNames[last2Index];
        if (string.Equals(last2, last1, StringComparison.Ordinal))
        {
            last2 = LastNames[^1];
        }

        var locality = Localities[rng.NextInt(0, Localities.Length)];

        string? connector = null;
        // There is a 35% chance of a connector, and only when last2 has an entry in
        // LastNameConnectors. Otherwise the full name joins the surnames directly.
        if (rng.NextInt(0, 100) < 35 && LastNameConnectors.TryGetValue(last2, out var cand))
        {
            connector = cand;
        }

        // This branch returns early. The display is the compound pair, FirstWord is its first
        // part, and no second prename or display switch is applied.
        if (pattern == BrazilianNamePattern.TwoFirstNames)
        {
            var pair = CompoundFirstNames[rng.NextInt(0, CompoundFirstNames.Length)];
            var first = pair.First;
            var second = pair.Second;
            var fullName = BuildFullName(first, second, last1, connector, last2);
            var displayName = first + " " + second;

            return new BrazilianNameCandidate(displayName, fullName, first, last1, last2, locality, pattern);
        }

        FirstNameEntry entry;
        switch (pattern)
        {
            case BrazilianNamePattern.AbbreviatedFirstPlusLast:
                entry = AbbreviatedFirstNames[rng.NextInt(0, AbbreviatedFirstNames.Length)];
                break;
            case BrazilianNamePattern.DerivedNickname:
                entry = DerivedNicknameFirstNames[rng.NextInt(0, DerivedNicknameFirstNames.Length)];
                break;
            default:
                entry = FirstNames[rng.NextInt(0, FirstNames.Length)];
                break;
        }

        var primary = entry.Name;
        string? secondFirst = null;
        // There is a 20% chance of a second prename. A draw equal to the primary name is dropped
        // rather than redrawn.
        if (rng.NextInt(0, 100) < 20)
        {
            var sp = SecondPrenames[rng.NextInt(0, SecondPrenames.Length)];
            if (!string.Equals(sp, primary, StringComparison.Ordinal))
            {
                secondFirst = sp;
            }
        }

        var fullNameOut = BuildFullName(primary, secondFirst, last1, connector, last2);

        string display;
        switch (pattern)
        {
            case BrazilianNamePattern.FirstPlusLast:
                display = primary + " " + last1;
                break;
            case BrazilianNamePattern.OnlyFirstName:
                display = primary;
                break;
            case BrazilianNamePattern.OnlyLastName:
                display = last1;
                break;
            case BrazilianNamePattern.Diminutive:
                display = entry.Diminutive!;
                break;
            case BrazilianNamePattern.AbbreviatedFirstPlusLast:
                display = entry.Abbreviation + " " + last1;
                break;
            case BrazilianNamePattern.DerivedNickname:
                display = entry.DerivedNickname!;
                break;
            case BrazilianNamePattern.OtherNickname:
                // For this pattern, and for GeographicNickname and NicknamePlusLast, the display
                // does not start with primary, yet FirstWord is still primary. Collision checks
                // therefore use the given name, not the nickname.
                display = OtherNicknames[rng.NextInt(0, OtherNicknames.Length)];
                break;
            case BrazilianNamePattern.Augmentative:
                display = entry.Augmentative!;
                break;
            case BrazilianNamePattern.GeographicNickname:
                display = GeographicNicknames[rng.NextInt(0, GeographicNicknames.Length)];
                break;
            case BrazilianNamePattern.FirstPlusLocality:
                display = primary + " " + locality;
                break;
            case BrazilianNamePattern.NicknamePlusLast:
                var nick = CompoundNicknames[rng.NextInt(0, CompoundNicknames.Length)];
                display = nick + " " + last1;
                break;
            default:
                display = primary + " " + last1;
                break;
        }

        return new BrazilianNameCandidate(display, fullNameOut, primary, last1, last2, locality, pattern);
    }

    internal static (string DisplayName, string FullName) ResolveUniqueYouthName(
        int heightCm,
        ISet<string> usedDisplayNames,
        ISet<string> clubFirstWords,
        ISet<string> isolatedFirstNames,
        Xoshiro256StarStar rng)
    {
        // Up to 24 candidates are tried. Each try consumes fresh draws from the shared rng, so
        // results depend on how many tries came before.
        const int maxAttempts = 24;
        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            var candidate = GenerateCandidate(heightCm, rng);
            if (!HasCollision(candidate, usedDisplayNames, clubFirstWords, isolatedFirstNames))
            {
                RegisterAccepted(
                    candidate.DisplayName,
                    candidate.FirstWord,
                    candidate.Pattern == BrazilianNamePattern.OnlyFirstName,
                    usedDisplayNames,
                    clubFirstWords,
                    isolatedFirstNames);
                return (candidate.DisplayName, candidate.FullName);
            }

            // Compound fallbacks are tried only when the candidate's first name is not already
            // held alone by another player. Fallbacks need only an unused display name, not the
            // full HasCollision test.
            if (!isolatedFirstNames.Contains(candidate.FirstWord))
            {
                foreach (var fallback in candidate.GetCompoundFallbacks())
                {
                    if (!usedDisplayNames.Contains(fallback))
                    {
                        RegisterAccepted(fallback, candidate.FirstWord, false, usedDisplayNames, clubFirstWords,
                            isolatedFirstNames);
                        return (fallback, candidate.FullName);
                    }
                }
            }
        }

        // When all tries fail, a final candidate is forced unique by numbering it. For example,
        // "Ana Lima 2" becomes "Ana Lima 3" if the first is taken. First-word rules are not
        // checked here.
        var last = GenerateCandidate(heightCm, rng);
        var sequence = 2;
        var forced = $"{last.FirstWord} {last.LastName1} {sequence}";
        while (usedDisplayNames.Contains(forced))
        {
            sequence++;
            forced = $"{last.FirstWord} {last.LastName1} {sequence}";
        }

        RegisterAccepted(forced, last.FirstWord, false, usedDisplayNames, clubFirstWords, isolatedFirstNames);
        return (forced, last.FullName);
    }

    /// <summary>
    /// Call this before ResolveUniqueYouthName so existing roster names count as taken. Null or
    /// blank names are skipped, and names are trimmed and split on spaces only.
    /// </summary>
    internal static void SeedExistingClubNames(
        IEnumerable<string> existingDisplayNames,
        ISet<string> usedDisplayNames,
        ISet<string> clubFirstWords,
        ISet<string> isolatedFirstNames)
    {
        foreach (var name in existingDisplayNames)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            var trimmed = name.Trim();
            usedDisplayNames.Add(trimmed);
            var words = trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }

            clubFirstWords.Add(words[0]);
            // A one-word name such as "Ana" marks that word as isolated, which later rejects any
            // candidate whose first name is "Ana".
            if (words.Length == 1)
            {
                isolatedFirstNames.Add(words[0]);
            }
        }
    }

    /// <summary>
    /// A candidate is rejected in three cases: its display name is taken; it would show only a
    /// first name already used as any player's first word; or its first name already stands alone
    /// for another player.
    /// </summary>
    private static bool HasCollision(
        BrazilianNameCandidate candidate,
        ISet<string> usedDisplayNames,
        ISet<string> clubFirstWords,
        ISet<string> isolatedFirstNames)
    {
        if (usedDisplayNames.Contains(candidate.DisplayName))
        {
            return true;
        }

        if (candidate.Pattern == BrazilianNamePattern.OnlyFirstName &&
            clubFirstWords.Contains(candidate.FirstWord))
        {
            return true;
        }

        if (isolatedFirstNames.Contains(candidate.FirstWord))
        {
            return true;
        }

        return false;
    }

    private static void RegisterAccepted(
        string displayName,
        string firstWord,
        bool isIsolatedFirstName,
        ISet<string> usedDisplayNames,
        ISet<string> clubFirstWords,
        ISet<string> isolatedFirstNames)
    {
        usedDisplayNames.Add(displayName);
        // Both the generated first name and the display's first word are recorded. For "Ana Lima"
        // they coincide, but for a nickname display the nickname's first word is added too.
        clubFirstWords.Add(firstWord);
        var extra = ExtractFirstWord(displayName);
        if (!string.IsNullOrEmpty(extra))
        {
            clubFirstWords.Add(extra);
        }

        // Only OnlyFirstName acceptances pass true here, so fallback and forced names never mark a
        // name as isolated.
        if (isIsolatedFirstName)
        {
            isolatedFirstNames.Add(firstWord);
        }
    }

    /// <summary>
    /// The input is trimmed, then everything before the first space is returned. For example, "
    /// Ana Lima " gives "Ana". Null, empty or whitespace input returns an empty string.
    /// </summary>
    internal static string ExtractFirstWord(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return string.Empty;
        }

        var trimmed = name.Trim();
        var space = trimmed.IndexOf(' ');
        return space >= 0 ? trimmed[..space] : trimmed;
    }

    private static BrazilianNamePattern RollPattern(int heightCm, Xoshiro256StarStar rng)
    {
        // Shorter players get more diminutive weight and taller ones more augmentative weight. The
        // fixed weights below are added to these.
        var diminutive = heightCm switch
        {
            <= 173 => 1820,
            <= 177 => 1120,
            <= 182 => 385,
            _ => 105,
        };

        var augmentative = heightCm switch
        {
            >= 189 => 560,
            >= 185 => 320,
            >= 180 => 100,
            _ => 30,
        };

        const int firstPlusLast = 3500;
        const int onlyFirst = 1800;
        const int onlyLast = 1200;
        const int twoFirst = 700;
        const int abbreviated = 600;
        const int derived = 600;
        const int otherNick = 600;
        const int geographic = 200;
        const int firstPlusLocality = 200;
        const int nicknamePlusLast = 100;

        var total = firstPlusLast + onlyFirst + onlyLast + twoFirst + diminutive +
                    abbreviated + derived + otherNick + augmentative + geographic + firstPlusLocality +
                    nicknamePlusLast;

        // This is a cumulative weight walk. At 175 cm the diminutive weight is 1120 and the
        // augmentative weight is 30, for a total of 10650. A roll of 7500 passes 3500, 5300, 6500
        // and 7200, then falls below 8320, giving Diminutive.
        var roll = rng.NextInt(0, total);
        int cursor;

        cursor = firstPlusLast;
        if (roll < cursor) return BrazilianNamePattern.FirstPlusLast;

        cursor += onlyFirst;
        if (roll < cursor) return BrazilianNamePattern.OnlyFirstName;

        cursor += onlyLast;
        if (roll < cursor) return BrazilianNamePattern.OnlyLastName;

        cursor += twoFirst;
        if (roll < cursor) return BrazilianNamePattern.TwoFirstNames;

        cursor += diminutive;
        if (roll < cursor) return BrazilianNamePattern.Diminutive;

        cursor += abbreviated;
        if (roll < cursor) return BrazilianNamePattern.AbbreviatedFirstPlusLast;

        cursor += derived;
        if (roll < cursor) return BrazilianNamePattern.DerivedNickname;

        cursor += otherNick;
        if (roll < cursor) return BrazilianNamePattern.OtherNickname;

        cursor += augmentative;
        if (roll < cursor) return BrazilianNamePattern.Augmentative;

        cursor += geographic;
        if (roll < cursor) return BrazilianNamePattern.GeographicNickname;

        cursor += firstPlusLocality;
        if (roll < cursor) return BrazilianNamePattern.FirstPlusLocality;

        // Rolls at or above every earlier cursor fall through to the last bucket, whose width is
        // nicknamePlusLast.
        return BrazilianNamePattern.NicknamePlusLast;
    }

    private static string BuildFullName(
        string first,
        string? secondFirst,
        string last1,
        string? connector,
        string last2)
    {
        // For example, "Ana" with no second prename, "Lima", no connector and "Souza" gives "Ana
        // Lima Souza". With a connector, it sits between the two surnames.
        var givenFirst = string.IsNullOrEmpty(secondFirst) ? first : first + " " + secondFirst;
        if (!string.IsNullOrEmpty(connector))
        {
            return $"{givenFirst} {last1} {connector} {last2}";
        }

        return $"{givenFirst} {last1} {last2}";
    }
}
