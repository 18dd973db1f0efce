namespace FenlaNia.Desktop.Services;

/// <summary>
/// Resolução de escudos por caminho dentro da pasta do pack, bloqueando traversal por ../.
/// </summary>
public static class CrestResolver
{
    private static readonly string[] SupportedRasterExtensions =
    [
        ".png", ".jpg", ".jpeg", ".bmp", ".webp"
    ];

    /// <param name="packDirectory">Pasta do pack (raiz contendo clubs.csv, players.csv e crests/*).</param>
    /// <param name="crestFile">Nome/caminho do csv; pode ser "Equipa.png" ou "crests/Equipa.png".</param>
    /// <returns>Caminho absoluto normalizado ou null se inválido ou arquivo ausente.</returns>
    public static string? ResolveRasterCrestPath(string? packDirectory, string? crestFile)
    {
        if (string.IsNullOrWhiteSpace(packDirectory) || string.IsNullOrWhiteSpace(crestFile))
        {
            return null;
        }

        var trimmed = crestFile.Trim();
        if (Path.IsPathRooted(trimmed) || trimmed.Contains("..", StringComparison.Ordinal) || trimmed.Contains(':'))
        {
            return null;
        }

        var packFull = Path.GetFullPath(packDirectory);
        var packWithSep = packFull.EndsWith(Path.DirectorySeparatorChar)
            ? packFull
            : packFull + Path.DirectorySeparatorChar;

        var candidates = new[]
        {
            Path.GetFullPath(Path.Combine(packDirectory, trimmed)),
            Path.GetFullPath(Path.Combine(packDirectory, "crests", trimmed))
        };

        foreach (var full in candidates)
        {
            if (!full.StartsWith(packWithSep, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (!File.Exists(full))
            {
                continue;
            }

            var ext = Path.GetExtension(full);
            if (!SupportedRasterExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }

            return full;
        }

        return null;
    }
}
