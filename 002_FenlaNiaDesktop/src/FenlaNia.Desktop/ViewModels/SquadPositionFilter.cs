/*
 * Defines the position choices offered when filtering the squad list.
 */
namespace FenlaNia.Desktop.ViewModels;

public enum SquadPositionFilter
{
    Todos,
    GOL,
    ZAG,
    LD,
    LE,
    VOL,
    MEI,
    PON,
    CA
}
