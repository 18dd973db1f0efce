/*
 * Keeps a market view model current while the view is on screen. Attaching to the visual tree
 * starts a loop that refreshes the view model every five seconds, and detaching cancels it through
 * the shared token source. The buttons refresh on demand or approve or reject the selected entry.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using FenlaNia.Desktop.Messages;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Engine.Actions;

namespace FenlaNia.Desktop.Views;

public partial class MarketView : UserControl
{
    /// <summary>
    /// Created on attach and cleared on detach; cancelling it is the only way the polling loop
    /// ends.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MarketView()
    {
        InitializeComponent();
        DataContext = new MarketViewModel();
        AttachedToVisualTree += (_, _) => StartPolling();
        DetachedFromVisualTree += (_, _) => StopPolling();
    }

    private void StartPolling()
    {
        _cts = new CancellationTokenSource();
        // The loop's task is discarded, so nothing awaits it.
        _ = LoopAsync(_cts.Token);
    }

    private void StopPolling()
    {
        _cts?.Cancel();
        _cts = null;
    }

    private async Task LoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            // A failed refresh is swallowed and retried after the same five-second wait.
            try
            {
                if (DataContext is MarketViewModel vm) await vm.RefreshAsync();
                // Cancellation during this wait throws OperationCanceledException, which breaks
                // out of the loop.
                await Task.Delay(TimeSpan.FromSeconds(5), ct);
            }
            catch (OperationCanceledException) { break; }
            catch { await Task.Delay(TimeSpan.FromSeconds(5), ct); }
        }
    }

    private void Refresh_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is MarketViewModel vm) _ = vm.RefreshAsync();
    }

    private void Approve_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not MarketViewModel vm || vm.Selected is null) return;
        // Approves the selection with a fixed "marketMove" pick and an empty list.
        vm.Approve(vm.Selected, new HumanPickResult("marketMove", System.Array.Empty<string>(), false));
    }

    private void Reject_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is MarketViewModel vm && vm.Selected is not null) vm.Reject(vm.Selected);
    }
}
