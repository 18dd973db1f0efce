/*
 * Wraps a TrainingFocusInfo and exposes its focus, label, effect and summary read-only. ToString
 * returns the label so list controls display it.
 */
using FenlaNia.Core.Seasons;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed class TrainingFocusOptionViewModel
{
    private readonly TrainingFocusInfo _info;
    public TrainingFocusOptionViewModel(TrainingFocusInfo info)
    {
        _info = info;
    }
    public WeeklyTrainingFocus Focus => _info.Focus;
    public string Label => _info.Label;
    public string ShortEffect => _info.ShortEffect;
    public string AttributeSummary => _info.AttributeSummary;
    public override string ToString() => Label;
}
