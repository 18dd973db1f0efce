namespace FenlaNia.Core;

/// <summary>Category of a club news item — drives UI filtering and styling.</summary>
public enum NewsCategory
{
    /// <summary>
    /// MatchResult is the zero value, so an unset NewsCategory reads as MatchResult.
    /// </summary>
    MatchResult,
    Derby,
    Transfer,
    Finance,
    Injury,
    Milestone,
    Title,
    General,
}
