/*
 * Builds display rows for the season transition screen from persistence summaries. One type
 * formats a podium club's placement label, campaign line and brushes; the other formats an
 * individual award either as a top scorer or as a rating-based award. Both compute their strings
 * and brushes once in the constructor, and the podium row also exposes the summary's club fields
 * directly.
 */
using System.Globalization;
using Avalonia.Media;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Desktop.ViewModels;

public sealed class TransitionPodiumItemViewModel
{
    public TransitionPodiumItemViewModel(SeasonPodiumClubSummary summary, string packDirectory)
    {
        Summary = summary;
        PackDirectory = packDirectory;
        // Positions 1 to 3 get fixed labels; any other value shows only the number with º, so 4
        // gives "4º".
        PositionLabel = summary.Position switch
        {
            1 => "1º • CAMPEÃO",
            2 => "2º • VICE",
            3 => "3º • PÓDIO",
            _ => $"{summary.Position}º"
        };
        // The goal difference format puts an explicit sign on non-zero values: 5 gives "+5", −3
        // gives "-3" and 0 gives "0".
        CampaignText =
            $"{summary.Points} pts • {summary.Wins}V {summary.Draws}E {summary.Losses}D • SG {summary.GoalDifference:+#;-#;0}";
        // Positions 1 and 2 have their own accent colors; position 3 and any other value share the
        // third.
        AccentBorderBrush = summary.Position switch
        {
            1 => new SolidColorBrush(Color.Parse("#F59E0B")),
            2 => new SolidColorBrush(Color.Parse("#94A3B8")),
            _ => new SolidColorBrush(Color.Parse("#D97706"))
        };
        RowBackgroundBrush = summary.IsPlayerClub
            ? new SolidColorBrush(Color.Parse("#14322B"))
            : new SolidColorBrush(Color.Parse("#11192B"));
    }

    public SeasonPodiumClubSummary Summary { get; }

    public string PackDirectory { get; }

    public string PositionLabel { get; }

    public string CampaignText { get; }

    public IBrush AccentBorderBrush { get; }

    public IBrush RowBackgroundBrush { get; }

    public string ClubName => Summary.ClubName;

    public string ClubShortName => Summary.ClubShortName;

    public string ClubAbbreviation => Summary.ClubAbbreviation;

    public string PrimaryColor => Summary.PrimaryColor;

    public string SecondaryColor => Summary.SecondaryColor;

    public string? CrestFile => Summary.CrestFile;

    public bool IsPlayerClub => Summary.IsPlayerClub;
}

public sealed class TransitionAwardItemViewModel
{
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    public TransitionAwardItemViewModel(
        string title,
        string badgeIcon,
        SeasonIndividualAwardSummary award,
        bool isTopScorer)
    {
        Title = title;
        BadgeIcon = badgeIcon;
        PlayerName = award.PlayerName;
        ClubAndPosition = $"{award.Position} • {award.ClubShortName} ({award.ClubAbbreviation})";
        // Top scorers lead with the goal count, singular only for exactly 1, so 0 gives "0 gols".
        // Other awards lead with the average rating in pt-BR form, so 7.5 gives "Nota 7,50".
        MainMetric = isTopScorer
            ? award.Goals == 1 ? "1 gol" : $"{award.Goals} gols"
            : $"Nota {award.AverageRating.ToString("0.00", PtBr)}";
        // The secondary line swaps the stats: top scorers show assists and rating, and other
        // awards show goals and match awards.
        SecondaryMetric = isTopScorer
            ? $"{award.MatchesPlayed} jogos • {award.Assists} assist. • média {award.AverageRating.ToString("0.00", PtBr)}"
            : $"{award.MatchesPlayed} jogos • {award.Goals} gols • {award.ManOfTheMatchAwards}× Craque";
        IsPlayerClub = award.IsPlayerClub;
    }

    public string Title { get; }

    public string BadgeIcon { get; }

    public string PlayerName { get; }

    public string ClubAndPosition { get; }

    public string MainMetric { get; }

    public string SecondaryMetric { get; }

    public bool IsPlayerClub { get; }
}
