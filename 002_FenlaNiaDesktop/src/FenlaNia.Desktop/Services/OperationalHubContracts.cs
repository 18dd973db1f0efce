/*
 * Immutable news item snapshot for the desktop layer.
 */
using FenlaNia.Core;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// RoundBadgeLabel defaults to null, so callers may omit it.
/// </summary>
public sealed record NewsHeadlineSnapshot(
    int Id,
    int RoundNumber,
    NewsCategory Category,
    string CategoryLabel,
    string Headline,
    string Body,
    bool IsRead,
    bool IsPlayerRelated,
    string? RoundBadgeLabel = null);
