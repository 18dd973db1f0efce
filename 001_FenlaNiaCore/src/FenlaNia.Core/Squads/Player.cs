using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Squads;

public sealed record Player(
    int Id,
    int ClubId,
    string Name,
    Position Position,
    int Age,
    int HeightCm,
    int Overall,
    bool IsFromPack,
    // A player's preferred foot; defaults to the enum's first value.
    PreferredFoot PreferredFoot = default,
    // The player's full name — the parsed FIFA long_name where
    // known, otherwise empty (callers fall back to Name). API-Football
    // returns no full name on the squad endpoint, so this is FIFA-sourced.
    string FullName = "");
