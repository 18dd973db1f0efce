/*
 * Lets the user swap lineup slots and players by dragging one onto another, and tidies renewal
 * salary text when its box loses focus. The constructor gives a pointer drag-drop controller a
 * tag-based key lookup, a no-drag check and a swap handed to the view model.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class SquadAndTacticsView : UserControl
{
    private static readonly DataFormat<string> DragPayloadFormat = DataFormat.CreateStringApplicationFormat("FenlaNia.LineupEndpoint");
    private readonly PointerDragDropController _dragDropController;

    public SquadAndTacticsView()
    {
        InitializeComponent();
        // If DataContext is not a SquadAndTacticsViewModel, the null-conditional call makes a drop
        // do nothing.
        _dragDropController = new PointerDragDropController(
            this,
            DragPayloadFormat,
            FindDragPayloadKey,
            (sourceKey, targetKey) => ViewModel?.SwapByDragKey(sourceKey, targetKey),
            IsInsideNoDragControl);
    }

    public SquadAndTacticsViewModel? ViewModel => DataContext as SquadAndTacticsViewModel;

    private void OnRenewalSalaryInputLostFocus(object? sender, RoutedEventArgs e)
    {
        // Only text boxes bound to a player card are normalized; any other sender is ignored.
        if ((sender as TextBox)?.DataContext is not PlayerCardViewModel player)
        {
            return;
        }

        player.NormalizeRenewalSalaryInput();
    }

    private static bool IsInsideNoDragControl(Visual visual)
    {
        // Walks up from the hit visual, so a "no-drag" tag on any ancestor blocks dragging across
        // its whole subtree.
        for (Visual? current = visual; current is not null; current = current.GetVisualParent())
        {
            if (current is Control { Tag: string tag } && string.Equals(tag, "no-drag", StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only tags starting with "slot:" or "player:", compared ordinally, count as drag keys.
    /// </summary>
    private static string? FindDragPayloadKey(Visual visual) =>
        PointerDragDropController.FindTaggedPayloadKey(
            visual,
            tag => tag.StartsWith("slot:", StringComparison.Ordinal) || tag.StartsWith("player:", StringComparison.Ordinal));
}
