namespace FenlaNia.Core.Competitions;

/// <summary>Result of a single match from one club's point of view.</summary>
public enum MatchOutcome
{
    Win,
    Draw,
    Loss,
}
