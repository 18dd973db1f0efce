/*
 * Enumerates a fixture's three states: scheduled, in progress, completed.
 */
namespace FenlaNia.Core;

public enum FixtureStatus
{
    Scheduled,
    InProgress,
    Completed,
}
