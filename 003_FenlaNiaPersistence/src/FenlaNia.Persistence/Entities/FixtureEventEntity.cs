/*
 * Stores one match event per row: its fixture, minute plus stoppage minute, event type, display
 * text and optional club and player links.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Evento de partida persistido.
/// </summary>
public sealed class FixtureEventEntity
{
    public int Id { get; set; }
    public int FixtureId { get; set; }
    public int Minute { get; set; }
    public int StoppageMinute { get; set; }
    public MatchEventType EventType { get; set; }
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Each of these keys may be null, so an event can be saved with no club or player attached.
    /// </summary>
    public int? ClubId { get; set; }
    public int? PrimaryPlayerId { get; set; }
    public int? SecondaryPlayerId { get; set; }

    /// <summary>Subclassificação estruturada de gol.</summary>
    public GoalOrigin GoalOrigin { get; set; }

    public FixtureEntity Fixture { get; set; } = null!;
    public ClubEntity? Club { get; set; }
    public PlayerEntity? PrimaryPlayer { get; set; }
    public PlayerEntity? SecondaryPlayer { get; set; }
}
