/*
 * Holds one news item for a season and round, with headline, body, category, a read flag, creation
 * time and optional club and player links.
 */
using System;
using FenlaNia.Core;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Item de notícia ligado a eventos da simulação.
/// </summary>
public sealed class NewsItemEntity
{
    public int Id { get; set; }
    public int SeasonId { get; set; }
    public int RoundNumber { get; set; }

    public string Headline { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public NewsCategory Category { get; set; }

    /// <summary>
    /// Null when the item concerns no club or player; the matching navigations below are nullable
    /// as well.
    /// </summary>
    public int? RelatedClubId { get; set; }
    public int? RelatedPlayerId { get; set; }

    public bool IsRead { get; set; }
    public DateTime CreatedAtUtc { get; set; }

    public SeasonEntity Season { get; set; } = null!;
    public ClubEntity? RelatedClub { get; set; }
    public PlayerEntity? RelatedPlayer { get; set; }
}
