namespace FenlaNia.Core;

/// <summary>Format family of a competition — league season or knockout cup.</summary>
public enum CompetitionType
{
    /// <summary>
    /// League is the zero value, so a default CompetitionType reads as League.
    /// </summary>
    League,
    Cup,
}
