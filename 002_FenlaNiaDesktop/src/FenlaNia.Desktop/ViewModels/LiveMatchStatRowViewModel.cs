/*
 * Holds one row of a home-versus-away statistics comparison: a label, both formatted values, and
 * the home side's bar share as a percentage.
 */
using System;

namespace FenlaNia.Desktop.ViewModels;

public sealed class LiveMatchStatRowViewModel
{
    public LiveMatchStatRowViewModel(string label, string homeValue, string awayValue, double homeShare)
    {
        Label = label;
        HomeValue = homeValue;
        AwayValue = awayValue;
        // The share arrives as a 0–1 fraction, is scaled to percent and kept within 5–95 so
        // neither bar vanishes. For example, 0.02 becomes 5 and 0.5 stays 50.
        HomeSharePercent = Math.Clamp(homeShare * 100d, 5d, 95d);
    }

    public string Label { get; }

    public string HomeValue { get; }

    public string AwayValue { get; }

    public double HomeSharePercent { get; }
}
