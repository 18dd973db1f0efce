/*
 * Lists six squad sort orders; the Desc and Asc suffixes name descending or ascending direction.
 */
namespace FenlaNia.Desktop.ViewModels;

public enum SquadSortOption
{
    Escalacao,
    OverallDesc,
    Posicao,
    EnergiaDesc,
    IdadeAsc,
    NomeAsc
}
