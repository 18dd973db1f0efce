/*
 * Sound playback through winmm's PlaySoundW. WindowsSound resolves file names under Assets/Sounds
 * and calls PlaySound asynchronously. The menu theme service and the match effects service both go
 * through it, so they share the single sound winmm plays at a time, and any Stop call silences
 * whatever is playing. On other systems every call returns without sound.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Toca os sons pelo áudio do próprio Windows (winmm PlaySound). Fora do Windows nada toca.
/// Os arquivos ficam em Assets/Sounds, ao lado do programa.
/// </summary>
internal static class WindowsSound
{
    /// <summary>
    /// PlaySound flags: SND_ASYNC returns at once, and SND_NODEFAULT skips the system default sound
    /// when the file can't be played. SND_LOOP repeats the sound until it is stopped, and
    /// SND_FILENAME treats the first argument as a path.
    /// </summary>
    private const uint SndAsync = 0x0001;
    private const uint SndNoDefault = 0x0002;
    private const uint SndLoop = 0x0008;
    private const uint SndFileName = 0x00020000;

    public static string ResolveFile(string fileName) =>
        Path.Combine(AppContext.BaseDirectory, "Assets", "Sounds", fileName);

    public static void Play(string fileName, bool loop)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        string path = ResolveFile(fileName);
        // A missing file is skipped silently instead of being passed to winmm.
        if (File.Exists(path))
        {
            PlaySound(path, IntPtr.Zero, SndFileName | SndAsync | SndNoDefault | (loop ? SndLoop : 0));
        }
    }

    public static void Stop()
    {
        if (OperatingSystem.IsWindows())
        {
            // A null sound with no flags stops the sound currently playing.
            PlaySound(null, IntPtr.Zero, 0);
        }
    }

    [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "PlaySoundW")]
    private static extern bool PlaySound(string? sound, IntPtr module, uint flags);
}

/// <summary>Tema do menu principal em loop.</summary>
public sealed class WindowsMenuMusicService : IMenuMusicService
{
    public const string ThemeFile = "menu_theme.wav";

    /// <summary>
    /// _isPlaying records that a loop was requested, separately from muting. Unmuting resumes the
    /// theme only if StartLoop ran and StopPlayback has not run since.
    /// </summary>
    private bool _isMuted;
    private bool _isPlaying;

    public bool IsMuted
    {
        get => _isMuted;
        set
        {
            _isMuted = value;
            if (value)
            {
                WindowsSound.Stop();
            }
            else if (_isPlaying)
            {
                WindowsSound.Play(ThemeFile, loop: true);
            }
        }
    }

    public void StartLoop()
    {
        _isPlaying = true;
        if (!_isMuted)
        {
            WindowsSound.Play(ThemeFile, loop: true);
        }
    }

    public void StopPlayback()
    {
        _isPlaying = false;
        WindowsSound.Stop();
    }

    public void Dispose() => StopPlayback();
}

/// <summary>Efeitos da partida ao vivo (apito, gol, trave, torcida).</summary>
public sealed class WindowsMatchSoundService : IMatchSoundService
{
    /// <summary>
    /// Process-wide instance; IsEnabled starts as true.
    /// </summary>
    public static WindowsMatchSoundService Shared { get; } = new();

    public bool IsEnabled { get; set; } = true;

    public void Play(MatchSoundEffect effect)
    {
        if (!IsEnabled)
        {
            return;
        }

        // Any effect not matched, crowd included, plays crowd.wav; effects never loop.
        WindowsSound.Play(effect switch
        {
            MatchSoundEffect.Whistle => "whistle.wav",
            MatchSoundEffect.Goal => "goal.wav",
            MatchSoundEffect.Woodwork => "woodwork.wav",
            _ => "crowd.wav",
        }, loop: false);
    }
}
