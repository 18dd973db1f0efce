/*
 * Immutable records for a pack's data (its source, clubs and players), which System.Text.Json maps
 * to and from the JSON keys named in each attribute rather than the C# property names.
 */
using System.Text.Json.Serialization;

namespace FenlaNia.Core.Packs;

/// <summary>
/// Reference date and versions are plain strings, so nothing here parses or checks their format.
/// </summary>
public sealed record PackSource(
    [property: JsonPropertyName("Nome")] string Name,
    [property: JsonPropertyName("Url")] string Url,
    [property: JsonPropertyName("VersaoBanco")] string DatabaseVersion,
    [property: JsonPropertyName("RotuloBanco")] string DatabaseLabel,
    [property: JsonPropertyName("DataReferencia")] string ReferenceDate,
    [property: JsonPropertyName("Credito")] string Credit);

/// <summary>
/// If the division key is omitted, deserialization uses the default 1. An omitted fictional squad
/// level stays null, which keeps "not given" apart from any number.
/// </summary>
public sealed record ClubDefinition(
    [property: JsonPropertyName("Id")] int Id,
    [property: JsonPropertyName("Nome")] string Name,
    [property: JsonPropertyName("NomeCurto")] string ShortName,
    [property: JsonPropertyName("Sigla")] string Abbreviation,
    [property: JsonPropertyName("Estado")] string State,
    [property: JsonPropertyName("CorPrimaria")] string PrimaryColor,
    [property: JsonPropertyName("CorSecundaria")] string SecondaryColor,
    [property: JsonPropertyName("ArquivoEscudo")] string CrestFile,
    [property: JsonPropertyName("NomeEstadio")] string StadiumName,
    [property: JsonPropertyName("CapacidadeEstadio")] int StadiumCapacity,
    [property: JsonPropertyName("ReputacaoInicial")] int InitialReputation,
    [property: JsonPropertyName("CaixaInicial")] long InitialCash,
    [property: JsonPropertyName("NivelElencoAlvo")] int TargetSquadLevel,
    [property: JsonPropertyName("RivaisIds")] IReadOnlyList<int> RivalIds,
    [property: JsonPropertyName("Divisao")] int DivisionLevel = 1,
    [property: JsonPropertyName("NivelElencoFicticio")] int? FictionalSquadLevel = null);

/// <summary>
/// A null or missing age, height or overall gives null rather than zero, and preferred foot and
/// full name also default to null when absent.
/// </summary>
public sealed record PlayerDefinition(
    [property: JsonPropertyName("ClubeId")] int ClubId,
    [property: JsonPropertyName("Nome")] string Name,
    [property: JsonPropertyName("Posicao")] Position Position,
    [property: JsonPropertyName("Idade")] int? Age,
    [property: JsonPropertyName("AlturaCm")] int? HeightCm,
    [property: JsonPropertyName("Overall")] int? Overall,
    [property: JsonPropertyName("PePreferido")] FenlaNia.Engine.Contracts.PreferredFoot? PreferredFoot = null,
    [property: JsonPropertyName("NomeCompleto")] string? FullName = null);
