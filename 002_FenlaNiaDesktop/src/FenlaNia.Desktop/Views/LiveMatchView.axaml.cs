/*
 * Code-behind for a control that shows a live match. Its static templates render each posture or
 * intensity choice as a bold text bound to the item's Label, inside a stack panel spaced by 4.
 * When the control loads or gets a new data context that is a LiveMatchViewModel, it subscribes to
 * that view model's property changes.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Layout;
using FenlaNia.Core;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    internal static readonly FuncDataTemplate<PostureChoiceViewModel> PostureChoiceTemplate =
        new((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label"),
            FontWeight = FontWeight.Bold
        });

    internal static readonly FuncDataTemplate<IntensityChoiceViewModel> IntensityChoiceTemplate =
        new((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label"),
            FontWeight = FontWeight.Bold
        });

    /// <summary>
    /// Gives each choices list a vertical stack panel in place of the default items panel.
    /// </summary>
    internal static readonly FuncTemplate<Panel?> ChoicesPanelTemplate =
        new(() => new StackPanel { Spacing = 4 });

    public LiveMatchView()
    {
        InitializeComponent();

        Loaded += (_, _) =>
        {
            if (DataContext is LiveMatchViewModel vm)
            {
                HookCompletion(vm);
            }
        };

        // Both this handler and Loaded can fire for the same view model, so HookCompletion must
        // tolerate repeat calls.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is LiveMatchViewModel vm)
            {
                HookCompletion(vm);
            }
        };
    }

    private void HookCompletion(LiveMatchViewModel vm)
    {
        // Removing before adding keeps exactly one subscription per view model, however many times
        // this runs.
        vm.PropertyChanged -= OnVmPropertyChanged;
        vm.PropertyChanged += OnVmPropertyChanged;
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
    }
}
