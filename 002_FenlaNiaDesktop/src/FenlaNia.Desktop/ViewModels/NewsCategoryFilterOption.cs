/*
 * Filter choice for the news list; a null Category means no category filtering.
 */
using FenlaNia.Core;

namespace FenlaNia.Desktop.ViewModels;

public sealed record NewsCategoryFilterOption(NewsCategory? Category, string Label)
{
    /// <summary>
    /// Lets a plain item template display the label.
    /// </summary>
    public override string ToString() => Label;
}
