/*
 * Builds the live-match quick-tactics controls in code: horizontal choice panels for style,
 * posture and intensity, plus pill buttons that all three choice factories make through one shared
 * helper. Each pill reads its selection, label and parameter from its own data context, but its
 * command and enabled state from the view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView
{
    private static StackPanel CreateStyleChoicesPanel()
    {
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
    }

    private Button CreateStyleChoiceButton()
    {
        return CreateTacticalPill("IsSelected", "ViewModel.ChangeStyleCommand", "Value", "Label");
    }

    private static StackPanel CreatePostureChoicesPanel()
    {
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
    }

    private Button CreatePostureChoiceButton()
    {
        return CreateTacticalPill("IsSelected", "ViewModel.ChangePostureCommand", "Value", "Label");
    }

    private static StackPanel CreateIntensityChoicesPanel()
    {
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
    }

    private Button CreateIntensityChoiceButton()
    {
        return CreateTacticalPill("IsSelected", "ViewModel.ChangeIntensityCommand", "Value", "Label");
    }

    private static TextBlock CreateStyleChoiceText()
    {
        var text = new TextBlock { FontWeight = FontWeight.Bold };
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        return text;
    }

    private Button CreateTacticalPill(string selectedPath, string commandPath, string parameterPath, string labelPath)
    {
        var button = new Button();
        button.Classes.Add("tactical-pill");
        // The selected class is present while the item's IsSelected is true, so tactical-pill
        // styles can mark the current choice.
        button.BindClass("selected", new Binding(selectedPath), null);
        button.Padding = new Thickness(9, 6, 9, 6);
        button.MinHeight = 34;
        // With Source = this, the path resolves against the view instead of the choice item, so
        // every pill is disabled together while CanChangeLiveTactics is false.
        button.Bind(InputElement.IsEnabledProperty, new Binding("ViewModel.CanChangeLiveTactics") { Source = this });
        button.Bind(Button.CommandProperty, new Binding(commandPath) { Source = this });
        // With no Source, the parameter comes from the item: a posture item's Value is passed to
        // ChangePostureCommand.
        button.Bind(Button.CommandParameterProperty, new Binding(parameterPath));

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding(labelPath));
        label.FontSize = 12;
        label.FontWeight = FontWeight.SemiBold;
        button.Content = label;

        return button;
    }
}
