namespace FenlaNia.Core;

/// <summary>User-selected difficulty scaling bot quality and econ rewards.</summary>
public enum DifficultyLevel
{
    Easy,
    Normal,
    Hard,
}
