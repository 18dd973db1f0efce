/*
 * Declares a disposable timer with a settable Interval, a Tick event, and start and stop calls.
 */
using System;

namespace FenlaNia.Desktop.Services;

public interface ILiveMatchTimer : IDisposable
{
    event EventHandler? Tick;
    TimeSpan Interval { get; set; }
    bool IsEnabled { get; }
    void StartTimer();
    void StopTimer();
}
