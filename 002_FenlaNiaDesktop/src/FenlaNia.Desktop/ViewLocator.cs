/*
 * Avalonia data template that builds a view for a view model by a naming convention.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace FenlaNia.Desktop;

// FenlaNia.Desktop.ViewModels.XxxViewModel -> FenlaNia.Desktop.Views.XxxView (same assembly).
public class ViewLocator : IDataTemplate
{
    private const string ViewModelsNamespace = "FenlaNia.Desktop.ViewModels.";

    public Control? Build(object? param)
    {
        if (param is null)
        {
            return null;
        }

        var viewModelName = param.GetType().FullName!;
        // For example, FenlaNia.Desktop.ViewModels.ChampionshipViewModel loses the namespace
        // prefix and the trailing "Model", giving FenlaNia.Desktop.Views.ChampionshipView. The
        // slice relies on the prefix and suffix that Match checks.
        var viewName = "FenlaNia.Desktop.Views." + viewModelName[ViewModelsNamespace.Length..^"Model".Length];
        var viewType = typeof(ViewLocator).Assembly.GetType(viewName);

        // An unknown view type yields a text block that names the type. The view type needs a
        // public parameterless constructor for Activator.
        return viewType is not null
            ? (Control)Activator.CreateInstance(viewType)!
            : new TextBlock { Text = "Not found: " + viewName };
    }

    /// <summary>
    /// Accepts only types in the view-model namespace, or below it, whose names end in ViewModel.
    /// </summary>
    public bool Match(object? data)
    {
        var name = data?.GetType().FullName;
        return name is not null
            && name.StartsWith(ViewModelsNamespace, StringComparison.Ordinal)
            && name.EndsWith("ViewModel", StringComparison.Ordinal);
    }
}
