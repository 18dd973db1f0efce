/*
 * Provides do-nothing implementations of the menu music and match sound interfaces, each exposed
 * through one shared Instance, so callers can skip audio playback.
 */
namespace FenlaNia.Desktop.Services;

public sealed class NullMenuMusicService : IMenuMusicService
{
    public static NullMenuMusicService Instance { get; } = new();

    /// <summary>
    /// Keeps whatever value is set, but no method here reads it.
    /// </summary>
    public bool IsMuted { get; set; }

    public void StartLoop()
    {
    }

    public void StopPlayback()
    {
    }

    public void Dispose()
    {
    }
}

public sealed class NullMatchSoundService : IMatchSoundService
{
    public static NullMatchSoundService Instance { get; } = new();

    public bool IsEnabled { get; set; }

    /// <summary>
    /// Ignores every effect, whatever IsEnabled holds.
    /// </summary>
    public void Play(MatchSoundEffect effect)
    {
    }
}
