/*
 * Builds in code the button for one slot of the formation: a header with the position tag and
 * jersey, a wrapped name in the middle, and a footer with a bar and an optional alert tag. Every
 * visual binding has a bare path, so it resolves against the chip's data context, normally the
 * slot. Only the click command reaches past the slot to the enclosing view's data context, and the
 * slot itself goes back as the command parameter. Each call returns a new, independent tree.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.Controls;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// Renderiza a tela "Equipe do seu clube": a formação do time do jogador,
/// com uma chapinha clicável para cada vaga.
/// </summary>
public partial class ClubInspectionView : UserControl
{
    /// <summary>
    /// Monta a chapinha de uma vaga da formação. O botão inteiro é o alvo
    /// clicável, com tooltip e cores vindas da vaga. No topo ficam o adesivo
    /// de posição e a camisa (<see cref="JerseyBadgeControl"/>). No meio fica
    /// o nome. Embaixo ficam a barra de avaliação e o adesivo de
    /// fora de posição.
    /// </summary>
    internal static Button BuildPitchSlotChip(INameScope nameScope)
    {
        // The fixed 108 by 86 size leaves a content area of 97 by 77 after the 1.5 border and the
        // padding on each side. Stretching the content lets the inner grid fill that whole area.
        var chip = new Button
        {
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(4, 3, 4, 3),
            Width = 108,
            Height = 86,
            Cursor = new Cursor(StandardCursorType.Hand),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        chip.Bind(Button.BackgroundProperty, new Binding("CardBackgroundBrush"));
        chip.Bind(Button.BorderBrushProperty, new Binding("CardBorderBrush"));
        chip.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));
        // A disabled button does not run its command, so slots without a player are still drawn
        // but cannot open the detail view.
        chip.Bind(Button.IsEnabledProperty, new Binding("HasPlayer"));
        // The chip's own data context is the slot, so this binding climbs to the nearest
        // ClubInspectionView and reads the command from that view's data context.
        chip.Bind(Button.CommandProperty, new Binding("DataContext.OpenPitchPlayerDetailCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ClubInspectionView) },
        });
        // A binding with no path yields the data context itself, so the command receives the
        // clicked slot.
        chip.Bind(Button.CommandParameterProperty, new Binding());

        // The header and footer keep their natural heights, and the name row gets whatever height
        // remains between them.
        var layout = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 1,
        };
        chip.Content = layout;

        // Topo: adesivo de posição à esquerda, camisa ao centro.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
        };
        // The two equal star columns keep the jersey centred whatever the width of the position
        // tag. With a 30-wide badge in the 97-wide content, each side column gets 33.5.
        Grid.SetRow(header, 0);
        layout.Children.Add(header);

        var positionTag = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(3, 1, 3, 1),
        };
        Grid.SetColumn(positionTag, 0);
        positionTag.Bind(Border.BackgroundProperty, new Binding("SlotTagBrush"));
        header.Children.Add(positionTag);

        var positionText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold,
        };
        positionText.Bind(TextBlock.TextProperty, new Binding("SlotPositionLabel"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("SlotTagTextBrush"));
        positionTag.Child = positionText;

        var jersey = new JerseyBadgeControl
        {
            BadgeSize = 30,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetColumn(jersey, 1);
        jersey.Bind(JerseyBadgeControl.PrimaryColorProperty, new Binding("ClubPrimaryColor"));
        jersey.Bind(JerseyBadgeControl.SecondaryColorProperty, new Binding("ClubSecondaryColor"));
        jersey.Bind(JerseyBadgeControl.CenterTextProperty, new Binding("OverallText"));
        jersey.Bind(JerseyBadgeControl.IsGoalkeeperProperty, new Binding("IsGoalkeeperSlot"));
        header.Children.Add(jersey);

        // Meio: nome do jogador, até duas linhas.
        var nameText = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 11.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetRow(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        // Unlike the other bindings, the name colour comes from a resource looked up from the text
        // block's place in the tree, not from the slot, and it follows later changes to that
        // resource.
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("TextPrimaryBrush"));
        layout.Children.Add(nameText);

        // Base: barra de avaliação e adesivo de fora de posição.
        var footer = new StackPanel
        {
            Spacing = 2,
        };
        Grid.SetRow(footer, 2);
        layout.Children.Add(footer);

        // The track has a fixed width and a constant brush that do not depend on the slot.
        var ratingTrack = new Border
        {
            Height = 4,
            Width = 74,
            CornerRadius = new CornerRadius(2),
            Background = new ImmutableSolidColorBrush(0xFF0A0F1A),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        footer.Children.Add(ratingTrack);

        var ratingFill = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Height = 4,
            CornerRadius = new CornerRadius(2),
        };
        // The fill is left-aligned, so the bound width grows from the track's left edge. For
        // example, a width of 37 covers half of the 74-wide track.
        ratingFill.Bind(Border.WidthProperty, new Binding("EnergyBarWidth"));
        ratingFill.Bind(Border.BackgroundProperty, new Binding("EnergyBrush"));
        ratingTrack.Child = ratingFill;

        var outOfPositionTag = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(4, 0, 4, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        outOfPositionTag.Bind(Border.BackgroundProperty, new Binding("AlertBadgeBrush"));
        // The alert tag stays hidden unless the slot reports an alert.
        outOfPositionTag.Bind(Border.IsVisibleProperty, new Binding("HasAlert"));
        footer.Children.Add(outOfPositionTag);

        var outOfPositionText = new TextBlock
        {
            FontSize = 8,
            FontWeight = FontWeight.Bold,
        };
        outOfPositionText.Bind(TextBlock.TextProperty, new Binding("AlertBadgeText"));
        outOfPositionText.Bind(TextBlock.ForegroundProperty, new Binding("AlertBadgeTextBrush"));
        outOfPositionTag.Child = outOfPositionText;

        // Nothing here attaches the chip to a parent or sets its data context, so the caller must
        // place it and supply the slot.
        return chip;
    }
}
