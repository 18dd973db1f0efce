namespace FenlaNia.Core.Seasons;

/// <summary>Season goal from the board — engine-teaching wording, no real club branding.</summary>
public enum BoardObjectiveType
{
    /// Win the championship.
    Title,

    /// Finish among the promotion places (top slots of the table).
    Promotion,

    /// Finish in the top four.
    TopFour,

    /// Finish in the top half of the table.
    TopHalf,

    /// Stay well clear of relegation.
    AvoidRelegation,
}
