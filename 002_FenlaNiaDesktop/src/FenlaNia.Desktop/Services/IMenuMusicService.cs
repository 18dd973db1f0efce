/*
 * Declares disposable menu music playback with a looping start, a stop call and a mute flag.
 */
using System;

namespace FenlaNia.Desktop.Services;

public interface IMenuMusicService : IDisposable
{
    bool IsMuted { get; set; }
    void StartLoop();
    void StopPlayback();
}
