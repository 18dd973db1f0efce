/*
 * Turns a left-button press and drag over keyed visuals inside a host control into an Avalonia
 * drag-and-drop whose payload is a string key, and passes the dragged and target keys to a
 * callback when the drop lands on another keyed visual. A press records a pending key and a start
 * point. A move beyond a distance threshold starts the drag, and a release clears the pending
 * state. Drag-over and drop apply the same acceptance test: the payload is present, both keys are
 * non-empty and differ, and the optional canDrop check passes. Optional callbacks can suspend all
 * handling or block drags that start from particular visuals.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System;

namespace FenlaNia.Desktop.Views;
internal sealed class PointerDragDropController
{
    /// <summary>
    /// Minimum straight-line distance, in host coordinates, that the pointer must travel from the
    /// press point before a drag begins, so plain clicks stay clicks.
    /// </summary>
    private const double DragThresholdPixels = 8d;

    private readonly Control _host;
    private readonly DataFormat<string> _payloadFormat;
    private readonly Func<Visual?, string?> _findPayloadKey;
    private readonly Func<Visual?, bool>? _isDragBlocked;
    private readonly Func<bool>? _canHandleDrag;
    private readonly Action<string, string> _onDropSwap;
    private readonly Func<string, string, bool>? _canDrop;

    private string? _pendingDragKey;
    /// <summary>
    /// The press arguments are kept because DoDragDropAsync is started from them rather than from
    /// the move event.
    /// </summary>
    private PointerPressedEventArgs? _pendingPointerPressedArgs;
    private Point _dragStartPoint;
    /// <summary>
    /// This flag is true while DoDragDropAsync is awaited, so further moves cannot start a second
    /// drag.
    /// </summary>
    private bool _isDragging;

    public PointerDragDropController(Control host, DataFormat<string> payloadFormat, Func<Visual?, string?> findPayloadKey, Action<string, string> onDropSwap, Func<Visual?, bool>? isDragBlocked = null, Func<bool>? canHandleDrag = null, Func<string, string, bool>? canDrop = null)
    {
        _canDrop = canDrop;
        _host = host;
        _payloadFormat = payloadFormat;
        _findPayloadKey = findPayloadKey;
        _onDropSwap = onDropSwap;
        _isDragBlocked = isDragBlocked;
        _canHandleDrag = canHandleDrag;

        // Tunnel routing lets the host see pointer events before its child controls handle them.
        _host.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        _host.AddHandler(InputElement.PointerMovedEvent, OnPointerMoved, RoutingStrategies.Tunnel);
        _host.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel);

        _host.AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        _host.AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Each press clears earlier state first, so every early return below leaves no pending
        // drag.
        _pendingDragKey = null;
        _pendingPointerPressedArgs = null;
        _isDragging = false;

        if (_canHandleDrag is not null && !_canHandleDrag()) return;

        var point = e.GetCurrentPoint(_host);
        if (!point.Properties.IsLeftButtonPressed) return;

        var source = e.Source as Visual;
        if (_isDragBlocked is not null && _isDragBlocked(source)) return;

        var payloadKey = _findPayloadKey(source);
        if (string.IsNullOrEmpty(payloadKey)) return;

        _pendingDragKey = payloadKey;
        _pendingPointerPressedArgs = e;
        _dragStartPoint = e.GetPosition(_host);
    }

    /// <summary>
    /// The handler is async void because event handlers cannot return a task; the drag runs until
    /// DoDragDropAsync completes.
    /// </summary>
    private async void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_pendingDragKey is null || _pendingPointerPressedArgs is null || _isDragging) return;

        // If handling is disabled or the button is no longer held, the pending press is discarded
        // so a later move cannot start a stale drag.
        if (_canHandleDrag is not null && !_canHandleDrag())
        {
            _pendingDragKey = null;
            _pendingPointerPressedArgs = null;
            return;
        }

        var point = e.GetCurrentPoint(_host);
        if (!point.Properties.IsLeftButtonPressed)
        {
            _pendingDragKey = null;
            _pendingPointerPressedArgs = null;
            return;
        }

        var currentPoint = e.GetPosition(_host);
        var dragDelta = currentPoint - _dragStartPoint;
        // For example, a move from (0,0) to (5,6) gives sqrt(61), about 7.8, which is below 8, so
        // nothing starts; a move to (6,6) gives about 8.49 and starts the drag.
        var dragDistance = Math.Sqrt((dragDelta.X * dragDelta.X) + (dragDelta.Y * dragDelta.Y));
        if (dragDistance < DragThresholdPixels) return;

        var dragKey = _pendingDragKey;
        var pressedArgs = _pendingPointerPressedArgs;
        // Pending state is cleared and the flag is set before awaiting, so moves during the drag
        // return at the first check.
        _pendingDragKey = null;
        _pendingPointerPressedArgs = null;
        _isDragging = true;

        try
        {
            var transfer = new DataTransfer();
            transfer.Add(DataTransferItem.Create(_payloadFormat, dragKey));
            await DragDrop.DoDragDropAsync(pressedArgs, transfer, DragDropEffects.Move);
        }
        finally
        {
            // The finally block resets the flag even if the drag operation throws, so later
            // presses can drag again.
            _isDragging = false;
        }
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _pendingDragKey = null;
        _pendingPointerPressedArgs = null;
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        if (_canHandleDrag is not null && !_canHandleDrag() || !e.DataTransfer.Contains(_payloadFormat))
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        var draggedKey = e.DataTransfer.TryGetValue(_payloadFormat);
        var targetKey = _findPayloadKey(e.Source as Visual);

        // A key dropped onto itself is rejected, and the ordinal comparison treats keys that
        // differ only in case as distinct.
        if (string.IsNullOrEmpty(draggedKey) || string.IsNullOrEmpty(targetKey) || string.Equals(draggedKey, targetKey, StringComparison.Ordinal) || (_canDrop is not null && !_canDrop(draggedKey, targetKey)))
        {
            e.DragEffects = DragDropEffects.None;
        }
        else
        {
            e.DragEffects = DragDropEffects.Move;
        }

        e.Handled = true;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // The drag-over checks are repeated so the swap callback runs only for a pair that passes
        // them; the event stays unhandled when they fail.
        if (_canHandleDrag is not null && !_canHandleDrag() || !e.DataTransfer.Contains(_payloadFormat)) return;

        var draggedKey = e.DataTransfer.TryGetValue(_payloadFormat);
        var targetKey = _findPayloadKey(e.Source as Visual);

        if (string.IsNullOrEmpty(draggedKey) || string.IsNullOrEmpty(targetKey) || string.Equals(draggedKey, targetKey, StringComparison.Ordinal) || (_canDrop is not null && !_canDrop(draggedKey, targetKey))) return;

        _onDropSwap(draggedKey, targetKey);
        e.Handled = true;
    }

    /// <summary>
    /// Walks from the given visual up through its visual parents and returns the first Control
    /// whose Tag is a string accepted by the predicate. It returns null when no ancestor matches or
    /// when the visual is null.
    /// </summary>
    public static string? FindTaggedPayloadKey(Visual? visual, Func<string, bool> predicate)
    {
        var current = visual;
        while (current is not null)
        {
            if (current is Control control && control.Tag is string payloadKey && predicate(payloadKey))
            {
                return payloadKey;
            }

            current = current.GetVisualParent();
        }

        return null;
    }
}
