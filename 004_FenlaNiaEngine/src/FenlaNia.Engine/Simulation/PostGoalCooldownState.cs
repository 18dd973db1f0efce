using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Simulation;

/// <summary>
/// Running state of the engine's post-goal emotional shock.
///
/// After a goal is scored, the engine enters a <c>BalanceConfig.PostGoalCooldownMinutes</c>
/// tick window. During that window the attack trigger chance and the goal-conversion
/// probability are scaled by the configured minute-1 and minute-2 multipliers.
/// </summary>
internal sealed class PostGoalCooldownState
{
    // Tick counter since the last goal. 0 = goal registered on this tick or no active window;
    // 1 = the tick right after the goal; 2 = the second tick after the goal.
    private int _ticksSinceLastGoal;

    // Whether a goal window has been opened and not yet closed.
    private bool _hasActiveCooldown;

    /// <summary>
    /// Whether a goal window is currently open.
    /// </summary>
    public bool IsActive => _hasActiveCooldown;

    /// <summary>
    /// Number of engine ticks elapsed since the last goal event (0 when no window is open).
    /// </summary>
    public int TicksSinceLastGoal => IsActive ? _ticksSinceLastGoal : 0;

    /// <summary>
    /// Marks a goal event: resets the counter and opens the post-goal window.
    /// </summary>
    public void RegisterGoal()
    {
        _ticksSinceLastGoal = 0;
        _hasActiveCooldown = true;
    }

    /// <summary>
    /// Advances the goal-sentiment state by one engine tick. No-op when no window is open.
    /// Once the configured window elapses, fully resets to the idle state.
    /// </summary>
    public void AdvanceTick(BalanceConfig balance)
    {
        if (!_hasActiveCooldown)
        {
            return;
        }

        _ticksSinceLastGoal++;

        // The window stays open while the counter is within the configured length;
        // a non-positive length closes it immediately.
        if (balance.PostGoalCooldownMinutes > 0 && _ticksSinceLastGoal <= balance.PostGoalCooldownMinutes)
        {
            return;
        }

        Reset();
    }

    public void Reset()
    {
        _ticksSinceLastGoal = 0;
        _hasActiveCooldown = false;
    }

    /// <summary>
    /// Multiplier applied to the per-minute attack trigger chance. The first tick after the goal
    /// uses the minute-1 multiplier, the second uses the minute-2 multiplier when the window is at
    /// least two ticks long; every other tick reads 1.0.
    /// </summary>
    public double GetTriggerMultiplier(BalanceConfig balance)
    {
        if (!IsActive || balance.PostGoalCooldownMinutes <= 0)
        {
            return 1.0;
        }

        return _ticksSinceLastGoal switch
        {
            1 => Math.Clamp(balance.PostGoalMinute1TriggerMultiplier, 0.0, 1.0),
            2 when balance.PostGoalCooldownMinutes >= 2 => Math.Clamp(balance.PostGoalMinute2TriggerMultiplier, 0.0, 1.0),

            _ => 1.0
        };
    }

    /// <summary>
    /// Multiplier applied to the probability of converting a tempo into a goal. Same window
    /// shape as <see cref="GetTriggerMultiplier"/>.
    /// </summary>
    public double GetGoalConversionMultiplier(BalanceConfig balance)
    {
        if (!IsActive || balance.PostGoalCooldownMinutes <= 0)
        {
            return 1.0;
        }

        return _ticksSinceLastGoal switch
        {
            1 => Math.Clamp(balance.PostGoalMinute1GoalConversionMultiplier, 0.0, 1.0),
            2 when balance.PostGoalCooldownMinutes >= 2 => Math.Clamp(balance.PostGoalMinute2GoalConversionMultiplier, 0.0, 1.0),
            _ => 1.0
        };
    }
}
