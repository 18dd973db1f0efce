/*
 * Enumerates a season's three states: not started, active, completed.
 */
namespace FenlaNia.Core;

public enum SeasonStatus
{
    NotStarted,
    Active,
    Completed,
}
