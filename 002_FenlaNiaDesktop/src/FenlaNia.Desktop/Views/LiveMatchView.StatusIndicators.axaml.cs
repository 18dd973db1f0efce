/*
 * Builds in code the per-player status strip for the live match view: a horizontal row with a
 * leading text, a yellow-card badge and a trailing text. Each element binds by property name to
 * the inherited data context, and each hides itself when its matching flag is false. Two shared
 * static templates expose this: one builds a strip per item, the other supplies the vertical panel
 * that stacks them.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    /// <summary>
    /// Both lambda arguments are ignored; the controls get their values through the inherited
    /// DataContext, so one template serves every item.
    /// </summary>
    private static readonly FuncDataTemplate<PlayerStatusIndicatorsViewModel> PlayerStatusIndicatorsTemplate =
        new((_, _) => BuildPlayerStatusIndicators());

    /// <summary>
    /// Each list built from this template gets its own new StackPanel, with 5 pixels between
    /// entries.
    /// </summary>
    private static readonly FuncTemplate<Panel?> PlayerStatusListPanelTemplate =
        new(() => new StackPanel { Spacing = 5 });

    /// <summary>
    /// Layout construction is handed wholly to BuildLayout.
    /// </summary>
    private void InitializeComponent()
    {
        BuildLayout();
    }

    private static Control BuildPlayerStatusIndicators()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center
        };

        var goalsText = new TextBlock
        {
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center
        };
        goalsText.Bind(TextBlock.TextProperty, new Binding("LeadingText"));
        // Visibility follows HasLeadingText, not LeadingText, so the block shows only when that
        // flag is true, whatever text it holds.
        goalsText.Bind(Visual.IsVisibleProperty, new Binding("HasLeadingText"));
        panel.Children.Add(goalsText);

        var yellowCard = new Border
        {
            Width = 9,
            Height = 12,
            CornerRadius = new CornerRadius(2),
            Background = new ImmutableSolidColorBrush(0xFFFACC15),
            BorderBrush = new ImmutableSolidColorBrush(0xFFA16207),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The badge has no content of its own, so the automation name and tooltip set below are
        // its only readable meaning.
        yellowCard.Bind(Visual.IsVisibleProperty, new Binding("HasYellowCard"));
        AutomationProperties.SetName(yellowCard, "Cartão amarelo");
        ToolTip.SetTip(yellowCard, "Cartão amarelo");
        panel.Children.Add(yellowCard);

        var substitutionText = new TextBlock
        {
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center
        };
        substitutionText.Bind(TextBlock.TextProperty, new Binding("TrailingText"));
        // Like the leading text, visibility comes from its own flag rather than from the text
        // value.
        substitutionText.Bind(Visual.IsVisibleProperty, new Binding("HasTrailingText"));
        panel.Children.Add(substitutionText);

        return panel;
    }
}
