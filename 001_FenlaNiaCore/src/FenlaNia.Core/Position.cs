namespace FenlaNia.Core;

/// <summary>Brazilian teaching code for player on-pitch roles.</summary>
public enum Position
{
    GOL,
    ZAG,
    LD,
    LE,
    VOL,
    MEI,
    PON,
    CA,
}
