/*
 * Builds shared Avalonia templates for the career wizard: text labels bound to a club colour
 * option's Name, and a horizontal wrap panel for laying out items.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class NewCareerWizardView : UserControl
{
    private static readonly IDataTemplate ClubColorItemTemplate = CreateClubColorLabelTemplate();

    /// <summary>
    /// Built by a second factory call, so it is a separate instance from the item template.
    /// </summary>
    private static readonly IDataTemplate ClubColorSelectionTemplate = CreateClubColorLabelTemplate();

    private static readonly ITemplate<Panel?> HorizontalWrapPanelTemplate =
        new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal });

    private static IDataTemplate CreateClubColorLabelTemplate()
    {
        return new FuncDataTemplate<ClubColorOption>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(nameof(ClubColorOption.Name))
        });
    }
}
