/*
 * Holds the display state for the season transition screen, with no logic of its own beyond change
 * notification. Header and section texts start from TransitionCopy defaults, and the podium slots,
 * awards, squad counters and contract commands are all set from outside. The one derived flag kept
 * in sync here is HasYouthIntake: the constructor ties it to the YouthIntake collection.
 * SeasonTransitionOtherClubsViewModel only holds two counters for the other-clubs section.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class SeasonTransitionOtherClubsViewModel : ViewModelBase
{
    /// <summary>
    /// Both counters start at zero until assigned.
    /// </summary>
    [ObservableProperty] public partial int AdministrativeRelegations { get; set; }
    [ObservableProperty] public partial int DroppedOut { get; set; }
}

/// <summary>
/// Informa a mudança de temporada e, quando houver, o sorteio de jovens e a vitrine dos troféus.
/// </summary>
public sealed partial class SeasonTransitionViewModel : ObservableObject
{
    public SeasonTransitionViewModel()
    {
        // YouthIntake is never replaced, so this single subscription stays valid for the object's
        // lifetime. Any add, remove or clear re-raises HasYouthIntake, so bindings re-read the
        // count.
        YouthIntake.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasYouthIntake));
    }

    /// <summary>
    /// These defaults give the screen text before any data is assigned. ManagerChangeText starts
    /// with the season-begins copy.
    /// </summary>
    [ObservableProperty] public partial string HeaderTitle { get; set; } = TransitionCopy.LegacyTitle;
    [ObservableProperty] public partial string HeaderSubtitle { get; set; } = TransitionCopy.LegacySubtitle;
    [ObservableProperty] public partial string LegacyText { get; set; } = TransitionCopy.LegacyText;
    [ObservableProperty] public partial string ManagerChangeText { get; set; } = TransitionCopy.SeasonBeginsText;
    [ObservableProperty] public partial string PromotedHeader { get; set; } = TransitionCopy.PromotedHeader;
    [ObservableProperty] public partial string OtherClubsHeader { get; set; } = TransitionCopy.OtherClubsHeader;
    /// <summary>
    /// Loading, error flag and error text are independent properties, and nothing here keeps them
    /// consistent with each other.
    /// </summary>
    [ObservableProperty] public partial bool IsLoading { get; set; }
    [ObservableProperty] public partial bool HasError { get; set; }
    [ObservableProperty] public partial string ErrorText { get; set; } = string.Empty;

    /// <summary>
    /// Each podium slot stays null until it is assigned.
    /// </summary>
    [ObservableProperty] public partial TransitionPodiumItemViewModel? LaLiga { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? LaLiga2 { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? PrimeraFederacion { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? SegundaFederacion { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? NationalGroup1 { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? NationalGroup2 { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? NationalGroup3 { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? NationalGroup4 { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? NationalGroup5 { get; set; }
    [ObservableProperty] public partial TransitionPodiumItemViewModel? Champions { get; set; }
    [ObservableProperty] public partial bool HasTaca { get; set; }
    [ObservableProperty] public partial bool HasSupercopa { get; set; }

    [ObservableProperty] public partial SeasonTransitionOtherClubsViewModel? OtherClubs { get; set; }

    [ObservableProperty] public partial SeasonTransitionAwardsViewModel? Awards { get; set; }
    [ObservableProperty] public partial string AwardsHeader { get; set; } = TransitionCopy.AwardsHeader;

    /// <summary>
    /// Both flags are computed from the award items below: each is true only when the item is
    /// non-null.
    /// </summary>
    public bool HasTopScorer => TopScorer is not null;
    public bool HasPlayerOfTheSeason => PlayerOfTheSeason is not null;

    [ObservableProperty] public partial TransitionAwardItemViewModel? TopScorer { get; set; }
    [ObservableProperty] public partial TransitionAwardItemViewModel? PlayerOfTheSeason { get; set; }

    [ObservableProperty] public partial int EvolvedCount { get; set; }
    [ObservableProperty] public partial int DeclinedCount { get; set; }
    [ObservableProperty] public partial int RetirementsCount { get; set; }
    [ObservableProperty] public partial int YouthCount { get; set; }
    [ObservableProperty] public partial int ExpiringContractsCount { get; set; }
    [ObservableProperty] public partial bool HasWonderkid { get; set; }
    /// <summary>
    /// The collection is get-only, so callers fill and empty it in place.
    /// </summary>
    public ObservableCollection<TransitionYouthRowViewModel> YouthIntake { get; } = [];
    /// <summary>
    /// With no rows the count is zero and this is false; one row makes it true.
    /// </summary>
    public bool HasYouthIntake => YouthIntake.Count > 0;

    /// <summary>
    /// Both commands are nullable and are set from outside, so the view has no action to run until
    /// they are assigned.
    /// </summary>
    [ObservableProperty] public partial IRelayCommand? RenewAllCommand { get; set; }
    [ObservableProperty] public partial IRelayCommand? ReleaseAllCommand { get; set; }
    [ObservableProperty] public partial bool HasExpiringContracts { get; set; }
    [ObservableProperty] public partial bool HasSquadSafetyWarning { get; set; }
    [ObservableProperty] public partial string SquadSafetyWarning { get; set; } = string.Empty;
}
