/*
 * Grades injury severity, with None as the default zero value.
 */
namespace FenlaNia.Engine.Contracts;

public enum InjurySeverity
{
    None,
    Light,
    Medium,
    Severe
}
