/*
 * Builds the formation, posture, style and intensity choice lists in code. Each item template
 * calls CreateChoiceButton, which makes a pill button, toggles its "selected" class from the
 * item's IsSelected, and sends clicks to a named command on the enclosing view's DataContext with
 * the item's Value as parameter. CreateChoiceLabel supplies text bound to Label, and the panel
 * templates lay the choices out as fixed-column grids.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class SquadAndTacticsView : UserControl
{
    /// <summary>
    /// The template ignores its arguments, because the generated button gets the item as its
    /// DataContext and the relative bindings read from that.
    /// </summary>
    private static readonly FuncDataTemplate<FormationChoiceViewModel> FormationChoiceTemplate =
        new((_, _) =>
        {
            var button = CreateChoiceButton("SelectFormationCommand", new Thickness(0, 0, 6, 6));
            button.Content = CreateChoiceLabel(FontWeight.Bold);
            return button;
        });

    /// <summary>
    /// With three columns, six postures fill two rows.
    /// </summary>
    private static readonly FuncTemplate<Panel?> PostureItemsPanel =
        new(() => new UniformGrid { Columns = 3 });

    private static readonly FuncDataTemplate<PostureChoiceViewModel> PostureChoiceTemplate =
        new((_, _) =>
        {
            var button = CreateChoiceButton("SelectPostureCommand", new Thickness(0, 0, 6, 6));
            var label = CreateChoiceLabel(FontWeight.SemiBold);
            // Wrapping and centring let longer posture labels fit the narrow three-column cells.
            label.TextWrapping = TextWrapping.Wrap;
            label.TextAlignment = TextAlignment.Center;
            button.Content = label;
            return button;
        });

    private static readonly FuncTemplate<Panel?> StyleItemsPanel =
        new(() => new UniformGrid { Columns = 2 });

    private static readonly FuncDataTemplate<StyleChoiceViewModel> StyleChoiceTemplate =
        new((_, _) =>
        {
            var button = CreateChoiceButton("SelectStyleCommand", new Thickness(0, 0, 6, 6));
            button.Content = CreateChoiceLabel(FontWeight.SemiBold);
            return button;
        });

    private static readonly FuncTemplate<Panel?> IntensityItemsPanel =
        new(() => new UniformGrid { Columns = 3 });

    private static readonly FuncDataTemplate<IntensityChoiceViewModel> IntensityChoiceTemplate =
        new((_, _) =>
        {
            var button = CreateChoiceButton("SelectIntensityCommand", new Thickness(0, 0, 6, 0));
            button.Content = CreateChoiceLabel(FontWeight.SemiBold);
            return button;
        });

    private static Button CreateChoiceButton(string commandName, Thickness margin)
    {
        var button = new Button { Margin = margin };
        button.Classes.Add("tactical-pill");
        button.BindClass("selected", new Binding("IsSelected"), null);
        // The command lives on the view's view-model rather than on the item, so the binding
        // climbs to the SquadAndTacticsView ancestor. The name is a string path, so a renamed
        // command breaks only at runtime.
        button.Bind(Button.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(SquadAndTacticsView)
            }
        });
        // The command receives Value, which tells it which choice was clicked.
        button.Bind(Button.CommandParameterProperty, new Binding("Value"));
        return button;
    }

    private static TextBlock CreateChoiceLabel(FontWeight fontWeight)
    {
        var label = new TextBlock
        {
            FontSize = 12,
            FontWeight = fontWeight,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        return label;
    }
}
