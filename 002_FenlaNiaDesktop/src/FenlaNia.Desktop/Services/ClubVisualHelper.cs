using Avalonia.Media;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Helper class to handle club visual customization and styling.
/// </summary>
public static class ClubVisualHelper
{
    private static readonly Color DefaultPrimaryColor = Color.Parse("#10B981");
    private static readonly Color DefaultSecondaryColor = Colors.White;

    public static Color ParseHexColor(string? hex, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(hex))
        {
            return fallback;
        }

        string normalizedHex = hex.Trim();
        if (!normalizedHex.StartsWith('#'))
        {
            normalizedHex = "#" + normalizedHex;
        }

        if (!Color.TryParse(normalizedHex, out var parsedColor))
        {
            return fallback;
        }

        return parsedColor;
    }

    public static Color GetReadableTextColor(Color background)
    {
            double luminance = ComputeRelativeLuminance(background);
        return luminance > 0.42 ? Color.Parse("#0F172A") : Color.Parse("#FFFFFF");
    }

    public static string GetReadableTextHex(string? backgroundHex)
    {
        var bg = ParseHexColor(backgroundHex, Color.Parse("#172238"));
        var c = GetReadableTextColor(bg);
        return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
    }

    /// <summary>
    /// Faixa de destaque no HUD: prefere a primária do clube; se estiver quase indistinguível do fundo,
    /// usa a secundária (ex.: camisa clara no Atlético-MG); se ainda assim for neutro, ciano acima do tema
    /// escuro.
    /// </summary>
    public static string GetHeaderStripeHex(string? primaryHex, string? secondaryHex)
    {
        var primary = ParseHexColor(primaryHex, DefaultPrimaryColor);
        var secondary = ParseHexColor(secondaryHex, DefaultSecondaryColor);
        if (ComputeRelativeLuminance(primary) >= 0.06)
        {
            return $"#{primary.R:X2}{primary.G:X2}{primary.B:X2}";
        }

        if (ComputeRelativeLuminance(secondary) >= 0.06)
        {
            return $"#{secondary.R:X2}{secondary.G:X2}{secondary.B:X2}";
        }

        return "#38BDF8";
    }

    /// <summary>
    /// Cor de momentum do clube visitante no painel ao vivo.
    /// Se a primária do visitante for quase indistinguível da primária do mandante (Δ²RGB ≤ 64²),
    /// devolve a secundária do visitante; caso contrário devolve a faixa de destaque do visitante,
    /// pela mesma regra de GetHeaderStripeHex.
    /// </summary>
    public static Color GetAwayMomentumColor(string? homePrimaryHex, string? awayPrimaryHex, string? awaySecondaryHex)
    {
        var home = ParseHexColor(homePrimaryHex, DefaultPrimaryColor);
        var away = ParseHexColor(awayPrimaryHex, DefaultPrimaryColor);
        int dr = home.R - away.R;
        int dg = home.G - away.G;
        int db = home.B - away.B;
        int distanceSquared = (dr * dr) + (dg * dg) + (db * db);
        if (distanceSquared > 64 * 64)
        {
            return Color.Parse(GetHeaderStripeHex(awayPrimaryHex, awaySecondaryHex));
        }
        return ParseHexColor(awaySecondaryHex, DefaultSecondaryColor);
    }

    /// <summary>
    /// Calculate star rating (1-5) based on team overall stats and reputation.
    /// </summary>
    public static int CalculateStarRating(int targetSquadLevel, int reputation)
    {
        var compositeScore = (targetSquadLevel * 0.65) + (reputation * 0.35);
        
        return compositeScore switch
        {
            >= 80 => 5,
            >= 74 => 4,
            >= 69 => 3,
            >= 64.5 => 2,
            _ => 1
        };
    }

    /// <summary>
    /// Generate star display string for UI (e.g., "★★★★★").
    /// </summary>
    public static string FormatStars(int starCount)
    {
        var clamped = Math.Clamp(starCount, 1, 5);
        return new string('★', clamped) + new string('☆', 5 - clamped);
    }

    /// <summary>
    /// Display UTC persisted times in the local timezone for the career UI.
    /// </summary>
    public static string FormatLocalTimestamp(DateTime utcDateTime)
    {
        var utc = utcDateTime.Kind == DateTimeKind.Utc
            ? utcDateTime
            : DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc);

        var local = utc.ToLocalTime();
        return local.ToString("dd/MM/yyyy 'às' HH:mm", System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
    }

    private static double ComputeRelativeLuminance(Color c)
    {
            static double Linearize(byte channel)
        {
            double normalized = channel / 255.0;
            return normalized <= 0.03928
                ? normalized / 12.92
                : Math.Pow((normalized + 0.055) / 1.055, 2.4);
        }

        return 0.2126 * Linearize(c.R) + 0.7152 * Linearize(c.G) + 0.0722 * Linearize(c.B);
    }
}
