namespace FenlaNia.Engine.Contracts;

/// <summary>
/// Persisted event emitted by the deterministic match engine.
/// </summary>
/// <param name="Minute">Official match minute.</param>
/// <param name="StoppageMinute">Additional stoppage time inside the current half.</param>
/// <param name="Phase">Match phase during which the event occurred.</param>
/// <param name="Side">Team responsible for the event, when applicable.</param>
/// <param name="EventType">Normalized meaning of the event.</param>
/// <param name="GoalOrigin">Strategic origin of a goal, when applicable.</param>
/// <param name="PrimaryPlayerId">Main player involved in the event.</param>
/// <param name="SecondaryPlayerId">Secondary player involved in the event.</param>
/// <param name="Narrative">Short text ready for live and simulated feeds.</param>
public sealed record MatchEvent(
    int Minute,
    int StoppageMinute,
    MatchPhase Phase,
    TeamSide? Side,
    MatchEventType EventType,
    GoalOrigin GoalOrigin = GoalOrigin.None,
    int? PrimaryPlayerId = null,
    int? SecondaryPlayerId = null,
    string Narrative = "");
