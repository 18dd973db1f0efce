namespace FenlaNia.Engine.Contracts;

/// <summary>
/// Manager or coach instruction available during a match.
/// </summary>
/// <param name="Minute">Official minute in which the command is executed.</param>
/// <param name="Side">Team issuing the command.</param>
/// <param name="CommandType">Operation that changes deterministic match logic.</param>
/// <param name="Payload">Auxiliary value required by the command.</param>
public sealed record MatchCommand(
    int Minute,
    TeamSide Side,
    MatchCommandType CommandType,
    string Payload);
