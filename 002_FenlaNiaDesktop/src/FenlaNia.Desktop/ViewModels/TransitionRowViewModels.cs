/*
 * Four row view models turn season-transition data into display text and brushes for binding:
 * player development outcomes, retirements, youth intake players and expiring contract candidates.
 * The first three work everything out once in their constructors and never change afterward. Each
 * row picks its position badge brushes by asking SquadFormationLayout for sector hex colours based
 * on the player's position. Only the renewal row is observable. Its renew-or-release choice starts
 * from the candidate's recommendation and is flipped by a generated command. Each flip raises
 * change notifications for the status text and brushes that depend on it, and then calls back to
 * its owner.
 */
using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core.Seasons;
using FenlaNia.Desktop.Services;
using FenlaNia.Persistence.Orchestration;
using FenlaNia.Core.Finance;

namespace FenlaNia.Desktop.ViewModels;

public sealed class TransitionDevelopmentRowViewModel
{
    public TransitionDevelopmentRowViewModel(PlayerDevelopmentOutcome outcome)
    {
        PlayerId = outcome.PlayerId;
        Name = outcome.Name;
        PositionCode = outcome.PrimaryPosition.ToString();
        AgeText = $"{outcome.NewAge} anos";
        OldOverall = outcome.OldOverall;
        NewOverall = outcome.NewOverall;
        OverallDelta = outcome.OverallDelta;
        OverallTransitionText = $"{outcome.OldOverall} → {outcome.NewOverall}";
        // The sign shown comes from the number itself, so +3 gives "▲ +3" and -2 gives "▼ -2"; a
        // zero delta is not above zero and gives "▼ 0".
        DeltaBadgeText = outcome.OverallDelta > 0 ? $"▲ +{outcome.OverallDelta}" : $"▼ {outcome.OverallDelta}";
        // Zero counts as not positive, so a row with no change in overall uses the second palette
        // in the brush choices below.
        IsPositive = outcome.OverallDelta > 0;

        // Cores estilo badge/delta clássico
        DeltaBackgroundBrush = new SolidColorBrush(Color.Parse(IsPositive ? "#11382D" : "#3B1822"));
        DeltaBorderBrush = new SolidColorBrush(Color.Parse(IsPositive ? "#10B981" : "#EF4444"));
        DeltaTextBrush = new SolidColorBrush(Color.Parse(IsPositive ? "#6EE7B7" : "#FCA5A5"));

        // Badges de posição dinâmicas via SquadFormationLayout
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(outcome.PrimaryPosition)));
        PositionBorderBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorColorHex(outcome.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(outcome.PrimaryPosition)));
    }

    public int PlayerId { get; }
    public string Name { get; }
    public string PositionCode { get; }
    public string AgeText { get; }
    public int OldOverall { get; }
    public int NewOverall { get; }
    public int OverallDelta { get; }
    public string OverallTransitionText { get; }
    public string DeltaBadgeText { get; }
    public bool IsPositive { get; }

    public IBrush DeltaBackgroundBrush { get; }
    public IBrush DeltaBorderBrush { get; }
    public IBrush DeltaTextBrush { get; }

    public IBrush PositionBadgeBrush { get; }
    public IBrush PositionBorderBrush { get; }
    public IBrush PositionTextBrush { get; }
}

public sealed class TransitionRetirementRowViewModel
{
    public TransitionRetirementRowViewModel(PlayerDevelopmentOutcome outcome)
    {
        PlayerId = outcome.PlayerId;
        Name = outcome.Name;
        PositionCode = outcome.PrimaryPosition.ToString();
        // The summary shows OldOverall, not NewOverall, next to the age taken from NewAge.
        SummaryText = $"{outcome.NewAge} anos • OVR {outcome.OldOverall} • Encerrou a carreira";

        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(outcome.PrimaryPosition)));
        PositionBorderBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorColorHex(outcome.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(outcome.PrimaryPosition)));
    }

    public int PlayerId { get; }
    public string Name { get; }
    public string PositionCode { get; }
    public string SummaryText { get; }

    public IBrush PositionBadgeBrush { get; }
    public IBrush PositionBorderBrush { get; }
    public IBrush PositionTextBrush { get; }
}

public sealed class TransitionYouthRowViewModel
{
    public TransitionYouthRowViewModel(YouthIntakePlayer youth)
    {
        // Keeps the source YouthIntakePlayer object as well as the text derived from it, so code
        // bound to the row can reach the full record.
        Youth = youth;
        Name = youth.Name;
        PositionCode = youth.PrimaryPosition.ToString();
        AgeAndHeightText = $"{youth.Age} anos • {youth.HeightCm} cm";
        OverallText = $"OVR {youth.Overall}";
        PotentialText = $"Pot. {youth.Potential}";
        // Filled stars equal PotentialStars and hollow stars fill the rest up to five, so 3 gives
        // "★★★☆☆". Math.Max keeps the hollow count from going negative when stars exceed five, so
        // 6 gives six filled stars and no hollow ones.
        StarsDisplay = new string('★', youth.PotentialStars) + new string('☆', Math.Max(0, 5 - youth.PotentialStars));

        IsWonderkid = youth.IsWonderkid;
        SalaryText = FinancialEngine.FormatCurrency(youth.MonthlySalary) + "/mês";
        MarketValueText = FinancialEngine.FormatCurrency(youth.MarketValue);

        // Both card brushes read IsWonderkid, which is assigned just above.
        CardBackgroundBrush = new SolidColorBrush(Color.Parse(IsWonderkid ? "#2B210B" : "#11192B"));
        CardBorderBrush = new SolidColorBrush(Color.Parse(IsWonderkid ? "#F59E0B" : "#263552"));

        // Badges de posição dinâmicas
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(youth.PrimaryPosition)));
        PositionBorderBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorColorHex(youth.PrimaryPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(youth.PrimaryPosition)));
    }

    public YouthIntakePlayer Youth { get; }
    public string Name { get; }
    public string PositionCode { get; }
    public string AgeAndHeightText { get; }
    public string OverallText { get; }
    public string PotentialText { get; }
    public string StarsDisplay { get; }
    public bool IsWonderkid { get; }
    public string SalaryText { get; }
    public string MarketValueText { get; }

    public IBrush CardBackgroundBrush { get; }
    public IBrush CardBorderBrush { get; }

    public IBrush PositionBadgeBrush { get; }
    public IBrush PositionBorderBrush { get; }
    public IBrush PositionTextBrush { get; }
}

public sealed partial class TransitionRenewalRowViewModel : ObservableObject
{
    /// <summary>
    /// Called on every change to IsRenewSelected with no null check, so a null action would throw
    /// on the first toggle.
    /// </summary>
    private readonly Action _onSelectionChanged;

    public TransitionRenewalRowViewModel(ExpiringContractCandidate candidate, Action onSelectionChanged)
    {
        Candidate = candidate;
        _onSelectionChanged = onSelectionChanged;
        // Writing the backing field directly skips the generated setter and its change hook, so
        // the owner's callback does not fire while the row is being built.
        _isRenewSelected = candidate.RecommendedRenew;

        PositionCode = candidate.Position.ToString();
        DetailText = $"{candidate.NewAge} anos • OVR {candidate.NewOverall} (Pot. {candidate.Potential})";
        RenewalTermsText = $"{Core.Finance.FinancialEngine.FormatCurrency(candidate.RenewalMonthlySalary)}/mês • +{candidate.RenewalSeasons} temp.";

        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(candidate.Position)));
        PositionBorderBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorColorHex(candidate.Position)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(candidate.Position)));
    }

    public ExpiringContractCandidate Candidate { get; }
    /// <summary>
    /// These pass-throughs read Candidate on every access instead of copying values in the
    /// constructor.
    /// </summary>
    public int PlayerId => Candidate.PlayerId;
    public string PlayerName => Candidate.PlayerName;
    public FenlaNia.Core.Position Position => Candidate.Position;
    public string PositionCode { get; }

    public string DetailText { get; }
    public string RenewalTermsText { get; }

    public IBrush PositionBadgeBrush { get; }
    public IBrush PositionBorderBrush { get; }
    public IBrush PositionTextBrush { get; }

    /// <summary>
    /// The toolkit generates the public IsRenewSelected property from this field. Each
    /// NotifyPropertyChangedFor attribute also raises a change event for a computed getter below,
    /// so bound button text and badge colours refresh when the choice flips.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActionButtonText))]
    [NotifyPropertyChangedFor(nameof(StatusBadgeText))]
    [NotifyPropertyChangedFor(nameof(StatusBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(StatusBorderBrush))]
    [NotifyPropertyChangedFor(nameof(StatusTextBrush))]
    private bool _isRenewSelected;

    /// <summary>
    /// The generated setter calls this only after the stored value actually changes, so assigning
    /// the same value does not notify the owner.
    /// </summary>
    partial void OnIsRenewSelectedChanged(bool value)
    {
        _onSelectionChanged();
    }

    public string ActionButtonText => IsRenewSelected ? "✓ Renovar" : "Liberar livre";
    public string StatusBadgeText => IsRenewSelected ? "Renovar" : "Vai para Livres";
    /// <summary>
    /// Each read builds a new brush instance, and the change notifications above prompt bindings to
    /// read again.
    /// </summary>
    public IBrush StatusBadgeBrush => new SolidColorBrush(Color.Parse(IsRenewSelected ? "#11382D" : "#3B1822"));
    public IBrush StatusBorderBrush => new SolidColorBrush(Color.Parse(IsRenewSelected ? "#10B981" : "#EF4444"));
    public IBrush StatusTextBrush => new SolidColorBrush(Color.Parse(IsRenewSelected ? "#6EE7B7" : "#FCA5A5"));

    /// <summary>
    /// The toolkit exposes this method as ToggleRenewalCommand. Because it flips the value through
    /// the property rather than the field, both the change notifications and the owner callback
    /// fire.
    /// </summary>
    [RelayCommand]
    private void ToggleRenewal()
    {
        IsRenewSelected = !IsRenewSelected;
    }
}
