namespace FenlaNia.Core.Competitions;

/// <summary>
/// Partida da tabela por rodada. Mando: HomeClubId joga em casa.
/// </summary>
public sealed record ScheduledFixture(int RoundNumber, int HomeClubId, int AwayClubId);
