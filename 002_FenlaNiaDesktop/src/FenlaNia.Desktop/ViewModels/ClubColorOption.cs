/*
 * Immutable pairing of a display name with a hex color string.
 */
namespace FenlaNia.Desktop.ViewModels;

public sealed record ClubColorOption(string Name, string Hex);
