using System.Collections.Generic;

namespace FenlaNia.Core.Packs;

/// <summary>In-memory pack aggregate (manifest + clubs + players).</summary>
public sealed record ClubPack(
    PackInfo Info,
    IReadOnlyList<ClubDefinition> Clubs,
    IReadOnlyList<PlayerDefinition> Players)
{
}
