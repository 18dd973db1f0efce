/*
 * Builds two Avalonia templates for the squad view: a text block showing each training focus
 * option's Label, and a fixed-size canvas used as an items panel.
 */
using System.Security.Cryptography;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Threading;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class SquadAndTacticsView : UserControl
{
    /// <summary>
    /// The Label binding is matched by name at runtime, so renaming that property breaks it without
    /// a compile error.
    /// </summary>
    private static IDataTemplate CreateTrainingFocusOptionTemplate() =>
        new FuncDataTemplate<TrainingFocusOptionViewModel>((_, _) =>
            new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Label")
            });

    /// <summary>
    /// A Canvas places each child at explicit coordinates, giving the pitch a fixed 520 by 560
    /// area.
    /// </summary>
    private static ITemplate<Panel> CreatePitchItemsPanel() =>
        new FuncTemplate<Panel>(() => new Canvas
        {
            Width = 520,
            Height = 560
        });
}
