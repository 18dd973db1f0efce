/*
 * Holds a fixed table of weekly training focuses and derives each focus's energy recovery change,
 * training points per round and target attribute from it. Lookups go through GetInfo, which
 * returns the first entry on an unknown focus. GetTargetAttributeKey rotates target attributes by
 * a cycle index, with a goalkeeper override.
 */
using System.Collections.Generic;
using System.Linq;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Seasons;

public static class TrainingEngine
{
    public const int PointsPerAttributeGain = 16;

    /// <summary>
    /// Equilibrado must stay the first entry, because GetInfo falls back to index 0 when no entry
    /// matches.
    /// </summary>
    private static readonly IReadOnlyList<TrainingFocusInfo> AllFocusInfos =
    [
        new(
            WeeklyTrainingFocus.Equilibrado,
            "Equilibrado",
            "Energia padrão • Evolução geral",
            0.0,
            1,
            "Desenvolvimento balanceado sem desgaste extra."),
        new(
            WeeklyTrainingFocus.Fisico,
            "Físico & Resistência",
            "+2% energia/rodada • +Resistência/Força",
            2.0,
            2,
            "Acelera recuperação física e evolui Resistência e Força."),
        new(
            WeeklyTrainingFocus.Tecnico,
            "Técnico & Passe",
            "-1,5% energia/rodada • +Passe/Técnica",
            -1.5,
            2,
            "Aprimora Passe, Técnica e reflexos de Goleiro."),
        new(
            WeeklyTrainingFocus.Ofensivo,
            "Ofensivo & Finalização",
            "-2% energia/rodada • +Finalização/Velocidade",
            -2.0,
            2,
            "Foca em Finalização e Velocidade para o ataque."),
        new(
            WeeklyTrainingFocus.Defensivo,
            "Defensivo & Marcação",
            "-2% energia/rodada • +Defesa/Força",
            -2.0,
            2,
            "Reforça Defesa, Força e saída de Goleiro."),
        new(
            WeeklyTrainingFocus.Descanso,
            "Regenerativo (Descanso)",
            "+4% energia/rodada • Sem treino técnico",
            4.0,
            0,
            "Maximiza a recuperação física antes de jogos decisivos.")
    ];

    public static IReadOnlyList<TrainingFocusInfo> GetAllFocuses()
    {
        return AllFocusInfos;
    }

    public static TrainingFocusInfo GetInfo(WeeklyTrainingFocus focus)
    {
        // Searches the six entries in order, so the first match wins if a focus is listed twice.
        return AllFocusInfos.FirstOrDefault(f => f.Focus == focus) ?? AllFocusInfos[0];
    }

    public static double GetEnergyRecoveryDelta(WeeklyTrainingFocus focus)
    {
        return GetInfo(focus).EnergyRecoveryDelta;
    }

    public static int GetTrainingPointsPerRound(WeeklyTrainingFocus focus)
    {
        return GetInfo(focus).TrainingPointsPerRound;
    }

    /// <summary>
    /// The attribute is picked by cycleIndex modulo the rotation length: two for most focuses, four
    /// for the default arm. A negative index gives a negative remainder, which falls to the second
    /// or last choice.
    /// </summary>
    public static string GetTargetAttributeKey(WeeklyTrainingFocus focus, Position primaryPosition, int cycleIndex)
    {
        // For goalkeepers this override takes priority. With cycleIndex 0, 3 or 6 it gives
        // Stamina, and any other index gives Goalkeeping, so Goalkeeping comes up twice in every
        // three cycles.
        if (primaryPosition == Position.GOL && focus is WeeklyTrainingFocus.Equilibrado or WeeklyTrainingFocus.Tecnico or WeeklyTrainingFocus.Defensivo)
        {
            return cycleIndex % 3 == 0 ? "Stamina" : "Goalkeeping";
        }

        return focus switch
        {
            WeeklyTrainingFocus.Fisico => cycleIndex % 2 == 0 ? "Stamina" : "Strength",
            WeeklyTrainingFocus.Tecnico => cycleIndex % 2 == 0 ? "Passing" : "Technique",
            WeeklyTrainingFocus.Ofensivo => cycleIndex % 2 == 0 ? "Finishing" : "Velocity",
            WeeklyTrainingFocus.Defensivo => cycleIndex % 2 == 0 ? "Defense" : "Strength",
            _ => (cycleIndex % 4) switch
            {
                0 => "Passing",
                1 => "Stamina",
                2 => "Technique",
                _ => primaryPosition == Position.GOL
                    ? "Goalkeeping"
                    : primaryPosition is Position.ZAG or Position.LD or Position.LE or Position.VOL
                        ? "Defense"
                        : "Finishing"
            }
        };
    }
}
