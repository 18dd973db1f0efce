namespace FenlaNia.Desktop.Services;

/// <summary>Zones of the league table.</summary>
public enum StandingsZoneKind
{
    /// <summary>First place.</summary>
    Leader,

    /// <summary>Top four places.</summary>
    TopFour,

    /// <summary>Middle of the table.</summary>
    Neutral,

    /// <summary>Relegation places.</summary>
    Relegation
}
