/*
 * Turns typed match commands into text payloads and reads them back. The factory methods build
 * each MatchCommand's payload as semicolon-separated key=value pairs or an enum name, and the
 * matching TryParse methods decode that text, returning false instead of throwing on malformed
 * input. Integers are parsed with the invariant culture. Substitutions also accept an arrow
 * shorthand, and formations and postures accept friendly aliases. MatchCommandResult reports
 * whether applying a command succeeded, with an optional reason or generated event.
 */
using System.Globalization;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Simulation;

/// <summary>
/// Outcome of applying a command: Ok leaves FailureReason null, and Fail leaves GeneratedEvent
/// null.
/// </summary>
public sealed record MatchCommandResult(
    bool Succeeded,
    string? FailureReason = null,
    MatchEvent? GeneratedEvent = null)
{
    public static MatchCommandResult Ok(MatchEvent? generatedEvent = null)
        => new(Succeeded: true, GeneratedEvent: generatedEvent);

    public static MatchCommandResult Fail(string reason)
        => new(Succeeded: false, FailureReason: reason);
}

public static class MatchCommandFactory
{
    /// <summary>
    /// Builds "out=7;in=12", or "out=7;in=12;slot=&lt;name&gt;" when a slot is given, with the slot
    /// written as its enum name. TryParseSubstitution reads this back through its key=value branch.
    /// </summary>
    public static MatchCommand Substitute(
        int minute,
        TeamSide side,
        int outPlayerId,
        int inPlayerId,
        PlayerPosition? targetSlotPosition = null)
        => new(
            minute,
            side,
            MatchCommandType.Substitute,
            targetSlotPosition.HasValue
                ? $"out={outPlayerId};in={inPlayerId};slot={targetSlotPosition.Value}"
                : $"out={outPlayerId};in={inPlayerId}");

    /// <summary>
    /// The payload is the enum name, which TryParseFormation accepts through its Enum.TryParse
    /// fallback rather than the dashed shorthand.
    /// </summary>
    public static MatchCommand ChangeFormation(int minute, TeamSide side, Formation formation)
        => new(minute, side, MatchCommandType.ChangeFormation, formation.ToString());

    public static MatchCommand ChangePosture(int minute, TeamSide side, TacticalPosture posture)
        => new(minute, side, MatchCommandType.ChangePosture, posture.ToString());

    public static MatchCommand ChangeStyle(int minute, TeamSide side, TacticalStyle style)
        => new(minute, side, MatchCommandType.ChangeStyle, style.ToString());

    public static MatchCommand ChangeIntensity(int minute, TeamSide side, TacticalIntensity intensity)
        => new(minute, side, MatchCommandType.ChangeIntensity, intensity.ToString());

    public static MatchCommand SwapPositions(int minute, TeamSide side, int firstPlayerId, int secondPlayerId)
        => new(minute, side, MatchCommandType.SwapPositions, $"a={firstPlayerId};b={secondPlayerId}");

    /// <summary>
    /// Only takers that are set get written, so penalty 9 and corner 11 give "penalty=9;corner=11".
    /// With all three unset the payload is an empty string, which TryParseSetPieceTakers turns back
    /// into a SetPieceTakers with every field null.
    /// </summary>
    public static MatchCommand ChangeSetPieceTakers(int minute, TeamSide side, SetPieceTakers takers)
    {
        ArgumentNullException.ThrowIfNull(takers);

        var parts = new List<string>(3);
        if (takers.PenaltyTakerId.HasValue)
        {
            parts.Add($"penalty={takers.PenaltyTakerId.Value}");
        }

        if (takers.FreeKickTakerId.HasValue)
        {
            parts.Add($"freekick={takers.FreeKickTakerId.Value}");
        }

        if (takers.CornerTakerId.HasValue)
        {
            parts.Add($"corner={takers.CornerTakerId.Value}");
        }

        return new MatchCommand(
            minute,
            side,
            MatchCommandType.ChangeSetPieceTakers,
            string.Join(';', parts));
    }

    /// <summary>
    /// Accepts either "&lt;out&gt; -&gt; &lt;in&gt;[:&lt;slot&gt;]" or key=value pairs. On every
    /// false return, result stays null.
    /// </summary>
    public static bool TryParseSubstitution(string? payload, out SubstitutionPayload? result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(payload))
        {
            return false;
        }

        var value = payload.Trim();

        // Arrow shorthand: "<out> -> <in>" with an optional ":<slot>" after the incoming player.
        var arrowIndex = value.IndexOf("->", StringComparison.Ordinal);
        // The arrow must have text before it; "->12" falls through to the key=value branch, where
        // the segment has no '=' and fails.
        if (arrowIndex > 0)
        {
            var outPart = value[..arrowIndex].Trim();
            var inPart = value[(arrowIndex + 2)..].Trim();
            var inPlayerText = inPart;
            PlayerPosition? inTargetSlot = null;
            var parenIndex = inPart.IndexOf(':');
            // A colon at index 0 leaves the colon inside inPlayerText, so the integer parse below
            // fails. "7 -> 12" gives out 7, in 12 and no slot.
            if (parenIndex > 0)
            {
                inPlayerText = inPart[..parenIndex].Trim();
                var slotText = inPart[(parenIndex + 1)..].Trim();
                // A slot that is present but unrecognised rejects the whole payload rather than
                // being dropped.
                if (!Enum.TryParse<PlayerPosition>(slotText, ignoreCase: true, out var parsedSlot))
                {
                    return false;
                }

                inTargetSlot = parsedSlot;
            }

            // Both ids must be plain integers, so "7 -> 12 ->" or "a -> 12" returns false.
            if (int.TryParse(outPart, NumberStyles.Integer, CultureInfo.InvariantCulture, out var outIdA)
                && int.TryParse(inPlayerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var inIdA))
            {
                result = new SubstitutionPayload(outIdA, inIdA, inTargetSlot);
                return true;
            }

            return false;
        }

        int? outId = null;
        int? inId = null;
        PlayerPosition? slot = null;
        // Empty segments are skipped, so "out=7;;in=12;" parses. Keys are case-insensitive, a
        // repeated key keeps its last value, and any unknown key fails the parse.
        foreach (var part in value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Splitting into at most two pieces keeps any later '=' in the value, which then fails
            // the integer parse. A segment with no '=' gives one piece and is rejected.
            var kv = part.Split('=', 2, StringSplitOptions.TrimEntries);
            if (kv.Length != 2)
            {
                return false;
            }

            var key = kv[0].ToLowerInvariant();
            var val = kv[1];
            switch (key)
            {
                case "out":
                    if (!int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedOut))
                    {
                        return false;
                    }

                    outId = parsedOut;
                    break;
                case "in":
                    if (!int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedIn))
                    {
                        return false;
                    }

                    inId = parsedIn;
                    break;
                case "slot":
                    if (!Enum.TryParse<PlayerPosition>(val, ignoreCase: true, out var parsedSlot))
                    {
                        return false;
                    }

                    slot = parsedSlot;
                    break;
                default:
                    return false;
            }
        }

        // Out and in are both required; slot is optional.
        if (!outId.HasValue || !inId.HasValue)
        {
            return false;
        }

        result = new SubstitutionPayload(outId.Value, inId.Value, slot);
        return true;
    }

    /// <summary>
    /// On failure, formation is still set to F442, so callers must check the return value.
    /// </summary>
    public static bool TryParseFormation(string? payload, out Formation formation)
    {
        formation = Formation.F442;
        if (string.IsNullOrWhiteSpace(payload))
        {
            return false;
        }

        var raw = payload.Trim();

        // Accept the dashed shorthand as well as the enum names.
        switch (raw)
        {
            case "4-4-2":
                formation = Formation.F442;
                return true;
            case "4-3-3":
                formation = Formation.F433;
                return true;
            case "4-2-3-1":
                formation = Formation.F4231;
                return true;
            case "3-5-2":
                formation = Formation.F352;
                return true;
            case "4-5-1":
                formation = Formation.F451;
                return true;
            case "4-2-4":
                formation = Formation.F424;
                return true;
        }

        // Enum.TryParse also accepts numeric strings such as "99", so Enum.IsDefined drops values
        // with no named member.
        if (Enum.TryParse(raw, ignoreCase: true, out formation) && Enum.IsDefined(formation))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// On failure, posture is left as Defensiva.
    /// </summary>
    public static bool TryParsePosture(string? payload, out TacticalPosture posture)
    {
        posture = TacticalPosture.Defensiva;
        if (string.IsNullOrWhiteSpace(payload))
        {
            return false;
        }

        var raw = payload.Trim();

        // Support friendly aliases for tactical postures.
        switch (raw.ToLowerInvariant())
        {
            case "retranca máxima":
            case "retranca maxima":
            case "retranca-maxima":
                posture = TacticalPosture.RetrancaMaxima;
                return true;
            case "tudo ou nada":
            case "tudo-ou-nada":
                posture = TacticalPosture.TudoOuNada;
                return true;
        }

        // Any other text must name a defined TacticalPosture, ignoring case. Numeric strings
        // outside the enum are rejected.
        if (Enum.TryParse(raw, ignoreCase: true, out posture) && Enum.IsDefined(posture))
        {
            return true;
        }

        return false;
    }

    public static bool TryParseStyle(string? payload, out TacticalStyle style)
    {
        // A null or whitespace-only payload gives no enum name, so Enum.TryParse returns false.
        // Defined numeric values still pass.
        return Enum.TryParse(payload?.Trim(), ignoreCase: true, out style) && Enum.IsDefined(style);
    }

    public static bool TryParseIntensity(string? payload, out TacticalIntensity intensity)
    {
        return Enum.TryParse(payload?.Trim(), ignoreCase: true, out intensity) && Enum.IsDefined(intensity);
    }

    /// <summary>
    /// A null payload fails, but an empty or whitespace-only one succeeds with all takers null,
    /// matching the factory's output when no taker is set.
    /// </summary>
    public static bool TryParseSetPieceTakers(string? payload, out SetPieceTakers? takers)
    {
        takers = null;
        if (payload is null)
        {
            return false;
        }

        var raw = payload.Trim();
        if (raw.Length == 0)
        {
            takers = new SetPieceTakers(null, null, null);
            return true;
        }

        int? penalty = null;
        int? freeKick = null;
        int? corner = null;
        foreach (var part in raw.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var kv = part.Split('=', 2, StringSplitOptions.TrimEntries);
            if (kv.Length != 2)
            {
                return false;
            }

            var key = kv[0].ToLowerInvariant();
            var val = kv[1];
            int? parsed = null;
            // An empty value or the word "null" (any case) clears that taker, so
            // "penalty=;corner=11" leaves penalty null. The value is parsed before the key is
            // checked, so a bad number fails even under an unknown key.
            if (!string.IsNullOrEmpty(val) && !val.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                {
                    return false;
                }

                parsed = id;
            }

            // A repeated key keeps its last value, and keys that are not given stay null.
            switch (key)
            {
                case "penalty":
                    penalty = parsed;
                    break;
                case "freekick":
                    freeKick = parsed;
                    break;
                case "corner":
                    corner = parsed;
                    break;
                default:
                    return false;
            }
        }

        takers = new SetPieceTakers(penalty, freeKick, corner);
        return true;
    }

    /// <summary>
    /// Both ids are set to 0 whenever the parse fails.
    /// </summary>
    public static bool TryParseSwapPositions(string? payload, out int firstPlayerId, out int secondPlayerId)
    {
        firstPlayerId = 0;
        secondPlayerId = 0;
        if (string.IsNullOrWhiteSpace(payload))
        {
            return false;
        }

        int? first = null;
        int? second = null;
        foreach (var part in payload.Trim().Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var kv = part.Split('=', 2, StringSplitOptions.TrimEntries);
            if (kv.Length != 2)
            {
                return false;
            }

            // The value is parsed before its key is checked, so "x=abc" and "x=5" both fail, but
            // at different steps.
            if (!int.TryParse(kv[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            {
                return false;
            }

            switch (kv[0].ToLowerInvariant())
            {
                case "a":
                    first = parsed;
                    break;
                case "b":
                    second = parsed;
                    break;
                default:
                    return false;
            }
        }

        // Both a and b are required and must differ, so "a=4;b=4" returns false. A repeated key
        // keeps its last value.
        if (!first.HasValue || !second.HasValue || first.Value == second.Value)
        {
            return false;
        }

        firstPlayerId = first.Value;
        secondPlayerId = second.Value;
        return true;
    }
}

/// <summary>
/// Decoded substitution. TargetSlotPosition is null when neither syntax supplied a slot.
/// </summary>
public sealed record SubstitutionPayload(
    int OutPlayerId,
    int InPlayerId,
    PlayerPosition? TargetSlotPosition = null);
