using System.Collections.Generic;
using FenlaNia.Core;

namespace FenlaNia.Desktop.Services;

/// <summary>Uma linha da lista de jogadores com alerta (suspenso, no DM ou cansado).</summary>
public sealed record LineupAlertEntry(
    int PlayerId,
    string PlayerName,
    Position Position,
    int RoundsRemaining,
    double Energy,
    bool IsInStartingEleven);

/// <summary>
/// Resumo do "Próximo desafio": confronto, identidades dos clubes, formações, força por setor de cada lado e
/// as listas de jogadores suspensos, lesionados e cansados. `HasUnavailableStarter` indica se algum jogador
/// dessas listas está no onze inicial.
/// </summary>
public sealed record NextChallengeSnapshot(
    int FixtureId,
    int RoundNumber,
    int TotalRounds,
    string StadiumName,
    bool IsPlayerHome,
    bool IsDerby,
    ClubVisualIdentity PlayerClub,
    ClubVisualIdentity OpponentClub,
    string PlayerFormation,
    string OpponentFormation,
    int PlayerDefense,
    int PlayerMidfield,
    int PlayerAttack,
    int OpponentDefense,
    int OpponentMidfield,
    int OpponentAttack,
    IReadOnlyList<LineupAlertEntry> SuspendedPlayers,
    IReadOnlyList<LineupAlertEntry> InjuredPlayers,
    IReadOnlyList<LineupAlertEntry> TiredPlayers,
    bool HasUnavailableStarter,
    // Rótulo da competição e, separado, o estágio isolado (`StageLabel`) para a UI.
    string? CompetitionLabel = null,
    bool IsCup = false,
    string? StageLabel = null);
