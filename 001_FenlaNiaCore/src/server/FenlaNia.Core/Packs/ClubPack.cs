using System.Collections.Generic;
using FenlaNia.Core.Domain.Clubs;
using FenlaNia.Core.Domain.Players;

namespace FenlaNia.Core.Packs;

/// <summary>In-memory pack aggregate (manifest + clubs + players).</summary>
public sealed record ClubPack(
    PackInfo Info,
    IReadOnlyList<ClubDefinition> Clubs,
    IReadOnlyList<PlayerDefinition> Players)
{
}
