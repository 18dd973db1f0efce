namespace FenlaNia.Core.Seasons;

/// <summary>
/// Um objetivo da diretoria para a temporada — imutável.
/// </summary>
/// <param name="ObjectiveType">Tipo do objetivo.</param>
/// <param name="TargetMaxPosition">Posição final alvo (1 = título).</param>
/// <param name="TolerancePosition">Quantas posições abaixo da meta ainda contam como cumprido.</param>
/// <param name="Title">Rótulo curto para a UI.</param>
/// <param name="Description">Texto explicativo para a UI.</param>
public sealed record BoardObjective(
    BoardObjectiveType ObjectiveType,
    int TargetMaxPosition,
    int TolerancePosition,
    string Title,
    string Description);
