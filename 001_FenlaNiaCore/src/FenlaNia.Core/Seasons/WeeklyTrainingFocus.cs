namespace FenlaNia.Core.Seasons;

/// <summary>Weekly coaching focus driving the small attribute growth bias (see <see cref="ProgressionConstants"/>).</summary>
public enum WeeklyTrainingFocus
{
    /// No forced focus; only the age curve applies.
    Equilibrado,

    /// Physical block: Acceleration, Stamina, Strength.
    Fisico,

    /// Technical block: Technique, FirstTouch, Passing.
    Tecnico,

    /// Offensive block: Finishing, OffTheBall, Composure, Technique.
    Ofensivo,

    /// Defensive block: Tackling, Marking, Positioning, Bravery.
    Defensivo,

    /// Light recovery: tired players recover extra stamina; no attribute growth bias.
    Descanso,
}
