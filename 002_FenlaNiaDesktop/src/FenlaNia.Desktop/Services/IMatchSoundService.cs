/*
 * Declares four match sound effects and a service that plays them, with an IsEnabled switch.
 */
namespace FenlaNia.Desktop.Services;

public enum MatchSoundEffect { Whistle, Goal, Woodwork, Crowd }

public interface IMatchSoundService
{
    bool IsEnabled { get; set; }
    void Play(MatchSoundEffect effect);
}
