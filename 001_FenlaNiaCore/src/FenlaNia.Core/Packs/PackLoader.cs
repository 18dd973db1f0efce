/*
 * Loads a club pack by deserializing three JSON files with fixed names from one folder into a
 * ClubPack. Load checks the folder, then reads the manifest, the clubs and the players in that
 * order through Read. The first missing or broken file stops the load with its exception. Read
 * turns each failure into a file-specific exception with a Portuguese message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenlaNia.Core.Packs;

/// <summary>Reads a pack folder: manifest.json, clubs.json and players.json.</summary>
public static class PackLoader
{
    public const string ManifestFileName = "manifest.json";
    public const string ClubsFileName = "clubs.json";
    public const string PlayersFileName = "players.json";

    /// <summary>
    /// Shared options: pack files may contain comments and trailing commas, and enum values may be
    /// written by name.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static ClubPack Load(string packDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(packDirectory);
        if (!Directory.Exists(packDirectory))
        {
            throw new DirectoryNotFoundException($"Pacote de clubes não encontrado: {packDirectory}");
        }

        var info = Read<PackInfo>(packDirectory, ManifestFileName);
        var clubs = Read<List<ClubDefinition>>(packDirectory, ClubsFileName);
        var players = Read<List<PlayerDefinition>>(packDirectory, PlayersFileName);
        return new ClubPack(info, clubs, players);
    }

    /// <summary>
    /// A file that holds only the JSON literal null deserializes to null and is reported as empty.
    /// An empty or malformed file raises JsonException, which is rewrapped as InvalidDataException
    /// with the original kept as the inner exception.
    /// </summary>
    private static T Read<T>(string packDirectory, string fileName)
    {
        var path = Path.Combine(packDirectory, fileName);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"Pacote incompleto: falta {fileName} em {packDirectory}.", path);
        }

        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions)
                ?? throw new InvalidDataException($"{fileName} está vazio.");
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException($"{fileName} inválido: {ex.Message}", ex);
        }
    }
}
