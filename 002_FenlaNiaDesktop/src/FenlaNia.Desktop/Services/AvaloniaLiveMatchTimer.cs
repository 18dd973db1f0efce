/*
 * Adapts Avalonia's DispatcherTimer to ILiveMatchTimer. The wrapped timer's Tick is raised again
 * with this adapter as the sender, and Interval, IsEnabled, start and stop pass straight through
 * to the wrapped timer.
 */
using System;
using Avalonia.Threading;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Relógio da partida ao vivo sobre o <see cref="DispatcherTimer"/> do Avalonia (ticks na thread da UI).
/// </summary>
public sealed class AvaloniaLiveMatchTimer : ILiveMatchTimer
{
    private readonly DispatcherTimer _timer;

    /// <summary>
    /// The constructor is private, so instances come from CreateDefault. It subscribes once, and
    /// Dispose is the only place that unsubscribes.
    /// </summary>
    private AvaloniaLiveMatchTimer(DispatcherTimer timer)
    {
        _timer = timer;
        _timer.Tick += OnTick;
    }

    public static AvaloniaLiveMatchTimer CreateDefault() => new(new DispatcherTimer());

    public event EventHandler? Tick;

    public TimeSpan Interval
    {
        get => _timer.Interval;
        set => _timer.Interval = value;
    }

    public bool IsEnabled => _timer.IsEnabled;

    public void StartTimer() => _timer.Start();

    public void StopTimer() => _timer.Stop();

    public void Dispose()
    {
        // The timer is stopped before unsubscribing, so no further tick reaches this adapter's
        // listeners.
        _timer.Stop();
        _timer.Tick -= OnTick;
    }

    private void OnTick(object? sender, EventArgs e) => Tick?.Invoke(this, e);
}
