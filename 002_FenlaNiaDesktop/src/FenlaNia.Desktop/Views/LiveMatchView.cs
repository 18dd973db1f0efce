/*
 * Builds three pieces of the live match view in code: a StackPanel with 5-unit spacing, a
 * fixed-size Canvas, and a bench-player card button. The card's text, brushes, enabled state and
 * selection class all come from bindings against the row item it displays. Its command is looked
 * up on the enclosing LiveMatchView rather than on the row. None of the builders reads its
 * provider argument.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    static object Build_25(IServiceProvider pid)
    {
        var obj = new StackPanel();
        // Template priority sits below local values, so a Spacing set directly on the panel later
        // still takes effect.
        obj.SetValue(StackPanel.SpacingProperty, 5d, BindingPriority.Template);
        return obj;
    }

    static object Build_26(IServiceProvider pid)
    {
        var obj = new Button();
        obj.Classes.Add("choice-card");
        // Adds the "selected" class while IsSelected is true and removes it when false, so styles
        // targeting that class follow the row's state.
        obj.BindClass("selected", new Binding("IsSelected"), null);
        obj.Bind(InputElement.IsEnabledProperty, new Binding("CanSelect"));
        obj.Bind(Visual.OpacityProperty, new Binding("RowOpacity"));
        obj.Padding = new Thickness(8d, 6d, 8d, 6d);
        obj.Bind(Control.TagProperty, new Binding("DragPayloadKey"));
        // The button's DataContext is the row item, so FindAncestor walks up to the owning
        // LiveMatchView to reach the command on its ViewModel.
        obj.Bind(Button.CommandProperty, new Binding("ViewModel.ClickDraftBenchPlayerCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(LiveMatchView)
            }
        });
        // An empty Binding yields the DataContext itself, so the clicked row item becomes the
        // command parameter.
        obj.Bind(Button.CommandParameterProperty, new Binding());

        // Columns run badge (Auto), details (star, taking the leftover width) and energy text
        // (Auto).
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 8d,
            VerticalAlignment = VerticalAlignment.Center
        };
        obj.Content = grid;

        var badge = new Border
        {
            BorderThickness = new Thickness(1d, 1d, 1d, 1d),
            CornerRadius = new CornerRadius(5d, 5d, 5d, 5d),
            Width = 36d,
            Padding = new Thickness(0d, 2d, 0d, 2d)
        };
        Grid.SetColumn(badge, 0);
        badge.Bind(Border.BackgroundProperty, new Binding("PositionBadgeBrush"));
        badge.Bind(Border.BorderBrushProperty, new Binding("PositionBorderBrush"));

        var badgeText = new TextBlock
        {
            FontSize = 10d,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("PositionCode"));
        badgeText.Bind(TextBlock.ForegroundProperty, new Binding("PositionTextBrush"));
        badge.Child = badgeText;
        grid.Children.Add(badge);

        var details = new StackPanel
        {
            Spacing = 1d
        };
        Grid.SetColumn(details, 1);
        grid.Children.Add(details);

        // Wraps to at most two 14-unit lines and ends with an ellipsis when longer.
        var title = new TextBlock
        {
            FontSize = 12d,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 14d,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        // A resource observable re-applies the brush whenever the TextPrimaryBrush resource
        // changes.
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));
        details.Children.Add(title);

        var caption = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        caption.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        caption.Classes.Add("caption");
        details.Children.Add(caption);

        var limit = new TextBlock
        {
            FontSize = 11d,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(limit, 2);
        limit.Bind(TextBlock.TextProperty, new Binding("EnergyText"));
        limit.Bind(TextBlock.ForegroundProperty, new Binding("EnergyBrush"));
        grid.Children.Add(limit);

        return obj;
    }

    static object Build_27(IServiceProvider pid)
    {
        var obj = new Canvas();
        // Sets the Canvas to a fixed 520 by 560 at template priority.
        obj.SetValue(Layoutable.WidthProperty, 520d, BindingPriority.Template);
        obj.SetValue(Layoutable.HeightProperty, 560d, BindingPriority.Template);
        return obj;
    }
}
