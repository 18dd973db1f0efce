/*
 * Records that System.Text.Json fills from a pack's manifest.json. The property-targeted
 * JsonPropertyName attributes map the file's Portuguese keys onto the English record properties.
 * When their keys are missing from the file, Divisions, Cup and Source keep their parameter
 * defaults of null.
 */
using System.Text.Json.Serialization;

namespace FenlaNia.Core.Packs;

/// <summary>Pack manifest: league format, divisions, cup and credits.</summary>
public sealed record PackInfo(
    [property: JsonPropertyName("Nome")] string Name,
    [property: JsonPropertyName("TemporadaInicial")] int StartingSeason,
    [property: JsonPropertyName("Liga")] LeagueDefinition League,
    [property: JsonPropertyName("Divisoes")] IReadOnlyList<DivisionDefinition>? Divisions = null,
    [property: JsonPropertyName("Copa")] CupDefinition? Cup = null,
    [property: JsonPropertyName("Fonte")] PackSource? Source = null);

/// <summary>
/// League size and number of rounds, read from the Liga object of the manifest.
/// </summary>
public sealed record LeagueDefinition(
    [property: JsonPropertyName("QuantidadeClubes")] int ClubCount,
    [property: JsonPropertyName("Rodadas")] int Rounds);

/// <summary>
/// One entry of Divisoes: its name, its level, its club count and how many promotion and relegation
/// slots it has.
/// </summary>
public sealed record DivisionDefinition(
    [property: JsonPropertyName("Nome")] string Name,
    [property: JsonPropertyName("Nivel")] int Level,
    [property: JsonPropertyName("QuantidadeClubes")] int ClubCount,
    [property: JsonPropertyName("VagasAcesso")] int PromotionSlots,
    [property: JsonPropertyName("VagasRebaixamento")] int RelegationSlots);

/// <summary>
/// The cup's name and how many clubs take part, from the Copa object.
/// </summary>
public sealed record CupDefinition(
    [property: JsonPropertyName("Nome")] string Name,
    [property: JsonPropertyName("QuantidadeClubes")] int ClubCount);
