/*
 * Wraps one CareerSaveSummary as a save-list card. The last-saved time and difficulty labels are
 * computed once in the constructor, and every other property reads straight from the summary, so
 * those values come from the summary object the card was given.
 */
using FenlaNia.Desktop.Services;
using FenlaNia.Persistence;

namespace FenlaNia.Desktop.ViewModels;

public sealed class SaveCardViewModel
{
    public SaveCardViewModel(
        CareerSaveSummary summary,
        string packDirectory)
    {
        Summary = summary ?? throw new ArgumentNullException(nameof(summary));
        PackDirectory = packDirectory;
        LastSavedDisplay = ClubVisualHelper.FormatLocalTimestamp(summary.LastSavedAtUtc);
        // Difficulty values other than the three listed fall back to the Normal label instead of
        // throwing.
        DifficultyLabel = summary.Difficulty switch
        {
            FenlaNia.Core.DifficultyLevel.Easy => "Fácil",
            FenlaNia.Core.DifficultyLevel.Normal => "Normal",
            FenlaNia.Core.DifficultyLevel.Hard => "Difícil",
            _ => "Normal"
        };
    }

    public CareerSaveSummary Summary { get; }

    public string PackDirectory { get; }

    public string SaveId => Summary.SaveId;

    public string CareerName => Summary.CareerName;

    public string ManagerName => Summary.ManagerName;

    public string ClubName => Summary.PlayerClubName;

    public string ClubAbbreviation => Summary.PlayerClubAbbreviation;

    public string PrimaryColor => Summary.PlayerClubPrimaryColor;

    public string SecondaryColor => Summary.PlayerClubSecondaryColor;

    public string? CrestFile => Summary.PlayerClubCrestFile;

    /// <summary>
    /// The round total is fixed at 38 for every save, so round 12 gives "Rodada 12/38".
    /// </summary>
    public string SeasonAndRoundLabel =>
        $"Temp. {Summary.CurrentSeasonYearLabel} • Rodada {Summary.CurrentRound}/38";

    public string DifficultyLabel { get; }

    public string SackingBadge =>
        Summary.AllowSacking ? "Demissão ativa" : "Protegido contra demissão";

    public string LastSavedDisplay { get; }
}
