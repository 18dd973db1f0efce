/*
 * Runs one football match as a minute-by-minute state machine. Each StepMinute call moves the
 * phase forward through pre-match, two halves with drawn stoppage time, half-time, an optional
 * penalty shootout and full time. Each playing minute runs one SimulateTick and then applies any
 * commands queued for that minute. A tick drains energy, rebuilds sector ratings and draws which
 * side has the initiative; if an event triggers, it walks a tree of weighted draws (category, play
 * type, players, outcome) that updates team and player counters and appends MatchEvent records.
 * Every draw comes from one of ten generators seeded per subsystem from the match seed, so the
 * same setup and applied commands replay the same events. BuildResult works only after full time
 * and caches its snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;

namespace FenlaNia.Engine.Simulation;

/// <summary>
/// Coordena a execução de uma partida de futebol de campo minuto a minuto.
/// A ordem de consumo de números aleatórios deste orquestrador serve como
/// contrato explícito de determinismo para auditorias.
/// </summary>
public sealed class MatchSession
{
    /// <summary>
    /// Cria a sessão da partida. Comandos opcionais são pré-agendados pelo
    /// minuto em que devem ser aplicados (0-90).
    /// </summary>
    public MatchSession(
        MatchSetup setup,
        IEnumerable<MatchCommand>? scheduledCommands = null)
    {
        // Validation runs before any field is assigned, so a rejected setup throws before any
        // generator is built or any command is queued.
        ArgumentNullException.ThrowIfNull(setup);
        setup.Validate();

        Setup = setup;
        // Every tuning constant read later in the match comes from this single balance object,
        // captured once here.
        _balance = setup.EffectiveBalance;
        _home = new RuntimeTeamState(setup.Home, TeamSide.Home);
        _away = new RuntimeTeamState(setup.Away, TeamSide.Away);

        var seed = setup.MatchSeed;
        // Each subsystem gets its own generator derived from the same match seed. Extra draws in
        // one subsystem (for example an added injury roll) therefore do not shift the sequences of
        // the others. Only the order of draws inside each stream has to stay fixed for a seed to
        // replay identically.
        _rngTrigger = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.EventTrigger));
        _rngInitiative = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.Initiative));
        _rngCategory = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.PlayCategory));
        _rngResolution = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.PlayResolution));
        _rngDiscipline = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.Discipline));
        _rngInjury = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.Injury));
        _rngStoppage = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.StoppageTime));
        _rngShootout = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.PenaltyShootout));
        _rngVariance = new Xoshiro256StarStar(SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.EmotionalVariance));
        // Narration has its own stream, so choosing narrative wording never consumes numbers that
        // gameplay resolution depends on.
        _narrator = new MatchNarrator(new Xoshiro256StarStar(
            SeedDerivation.DeriveSubsystemSeed(seed, MatchRngSubsystem.Narration)));

        // Both stoppage lengths are drawn here, first half then second half, before any command or
        // tick. They are fixed at construction and never react to what happens in the match; both
        // bounds are inclusive.
        _firstHalfStoppageMinutes = _rngStoppage.NextIntInclusive(_balance.FirstHalfStoppageMin, _balance.FirstHalfStoppageMax);
        _secondHalfStoppageMinutes = _rngStoppage.NextIntInclusive(_balance.SecondHalfStoppageMin, _balance.SecondHalfStoppageMax);

        // Without scheduled commands the dictionary stays empty, and every later
        // ApplyScheduledCommandsForMinute call returns immediately.
        if (scheduledCommands is null)
            return;

        foreach (var cmd in scheduledCommands)
        {
            // A null entry throws from the constructor rather than being skipped, so commands
            // queued before it stay queued but the session is never returned.
            ArgumentNullException.ThrowIfNull(cmd);
            // Out-of-range minutes are folded into 0..90: a command for minute 95 runs at minute
            // 90, and one for -3 runs before kick-off. StepMinute drains minutes 0, 1..44, 45 (at
            // half-time), 46 and 47..90, so every clamped value is reached exactly once.
            var minute = Math.Clamp(cmd.Minute, 0, 90);
            // Commands sharing a minute go into one FIFO queue, so they are later applied in the
            // order they were supplied.
            if (!_scheduledByMinute.TryGetValue(minute, out var queue))
            {
                queue = new Queue<MatchCommand>();
                _scheduledByMinute[minute] = queue;
            }

            queue.Enqueue(cmd);
        }
    }

    private readonly BalanceConfig _balance;
    private readonly RuntimeTeamState _home;
    private readonly RuntimeTeamState _away;
    /// <summary>
    /// _rngTrigger only decides whether a tick produces an event, and _rngInitiative only which
    /// side acts. Neither is touched by the resolvers below.
    /// </summary>
    private readonly Xoshiro256StarStar _rngTrigger;
    private readonly Xoshiro256StarStar _rngInitiative;
    /// <summary>
    /// _rngCategory serves both the macro category draw and the offensive play-type draw, in that
    /// order within one event.
    /// </summary>
    private readonly Xoshiro256StarStar _rngCategory;
    /// <summary>
    /// _rngResolution is shared by every open-play, set-piece and in-match penalty resolver, so the
    /// number of draws each path consumes shapes every later outcome of the match.
    /// </summary>
    private readonly Xoshiro256StarStar _rngResolution;
    /// <summary>
    /// _rngDiscipline is consumed in a fixed order per foul: fouler, beneficiary, foul type, then
    /// one card roll.
    /// </summary>
    private readonly Xoshiro256StarStar _rngDiscipline;
    private readonly Xoshiro256StarStar _rngInjury;
    /// <summary>
    /// _rngStoppage is only drawn in the constructor; _rngShootout only during the shootout;
    /// _rngVariance only in derby ticks.
    /// </summary>
    private readonly Xoshiro256StarStar _rngStoppage;
    private readonly Xoshiro256StarStar _rngShootout;
    private readonly Xoshiro256StarStar _rngVariance;

    private readonly MatchNarrator _narrator;

    /// <summary>
    /// Inclusive stoppage lengths; a value of 0 makes the half end on the call after its last
    /// regulation minute, without an extra tick.
    /// </summary>
    private readonly int _firstHalfStoppageMinutes;
    private readonly int _secondHalfStoppageMinutes;
    /// <summary>
    /// Append-only event log. StepMinute returns the slice added during one call, and BuildResult
    /// snapshots the whole list.
    /// </summary>
    private readonly List<MatchEvent> _events = new();
    /// <summary>
    /// Successful commands only, each rewritten with the minute it actually took effect; this list
    /// becomes the replay package.
    /// </summary>
    private readonly List<MatchCommand> _appliedCommands = new();
    /// <summary>
    /// Minute → pending commands. Each queue is emptied when its minute is drained, so nothing in
    /// it is applied twice.
    /// </summary>
    private readonly Dictionary<int, Queue<MatchCommand>> _scheduledByMinute = new();
    /// <summary>
    /// One cooldown for both teams. It advances once per tick, records every goal, is reset at half
    /// boundaries, and scales both the event-trigger probability and open-play conversion.
    /// </summary>
    private readonly PostGoalCooldownState _postGoalCooldown = new();
    /// <summary>
    /// Filled the first time BuildResult runs after full time; later calls return this instance
    /// unchanged.
    /// </summary>
    private MatchResult? _cachedResult;

    /// <summary>
    /// Classifies a PON by slot flank against preferred foot; only Natural and Inverted pick
    /// balance multipliers, Balanced means ×1.0.
    /// </summary>
    private enum WingerFootAlignment
    {
        Balanced,
        Natural,
        Inverted
    }

    public MatchSetup Setup { get; }

    public MatchPhase Phase { get; private set; }

    /// <summary>
    /// Regulation minute: 0 before kick-off, 1..90 in play. It stays at 45 or 90 while added
    /// minutes are counted in StoppageMinute.
    /// </summary>
    public int CurrentMinute { get; private set; }

    /// <summary>
    /// Zero in regulation minutes and 1..N during added time; it is stamped on every event together
    /// with CurrentMinute.
    /// </summary>
    public int StoppageMinute { get; private set; }

    public int FirstHalfStoppageMinutes => _firstHalfStoppageMinutes;

    public int SecondHalfStoppageMinutes => _secondHalfStoppageMinutes;

    /// <summary>
    /// Termômetro de iniciativa do jogo (0..1). Quanto mais próximo de 1,
    /// maior o domínio recente do mandante sobre a bola; próximo de 0, do
    /// visitante. Recalculado a cada tick a partir da iniciativa instantânea
    /// ou do lado que ganhou a jogada, sem consumir números aleatórios.
    /// </summary>
    public double HomeMomentum { get; private set; } = 0.5;

    /// <summary>
    /// Full time is the only terminal phase; a pending shootout still counts as unfinished.
    /// </summary>
    public bool IsFinished =>
        Phase == MatchPhase.FullTime;

    public int HomeGoals =>
        _home.Goals;

    public int AwayGoals =>
        _away.Goals;

    /// <summary>
    /// Null unless the match went to a shootout. HomeGoals/AwayGoals keep the regulation score even
    /// then.
    /// </summary>
    public int? HomePenaltyShootoutGoals { get; private set; }

    public int? AwayPenaltyShootoutGoals { get; private set; }

    /// <summary>
    /// Exposes the live list itself, which keeps growing as the session is stepped.
    /// </summary>
    public IReadOnlyList<MatchEvent> Events => _events;

    /// <summary>
    /// Comandos efetivamente aplicados durante a partida, na ordem cronológica.
    /// </summary>
    public IReadOnlyList<MatchCommand> AppliedCommands => _appliedCommands;

    /// <summary>
    /// One-shot helper: builds a session with the commands pre-scheduled and steps it to full time.
    /// </summary>
    public static MatchResult Simulate(
        MatchSetup setup,
        IEnumerable<MatchCommand>? commands = null)
    {
        var session = new MatchSession(setup, commands);
        return session.RunToEnd();
    }

    public TacticsSnapshot GetCurrentTactics(
        TeamSide side)
    {
        return GetTeam(side).Tactics;
    }

    public int GetSubstitutionsUsed(
        TeamSide side)
    {
        return GetTeam(side).SubstitutionsUsed;
    }

    /// <summary>
    /// Clean sheet and goal difference come from this team's view of the score at call time. At 2–1
    /// up, for example, goalsDifference is 1 and cleanSheet is false, and each live state is built
    /// with that context.
    /// </summary>
    public IReadOnlyList<LivePlayerState> GetOnPitchPlayers(TeamSide side)
    {
        var team = GetTeam(side);
        var opponent = GetOpponent(side);
        var cleanSheet = opponent.Goals == 0;
        var goalsDifference = team.Goals - opponent.Goals;

        var players = new List<LivePlayerState>(team.OnPitch.Count);
        foreach (var rt in team.OnPitch)
        {
            players.Add(rt.ToLiveState(cleanSheet, goalsDifference, _balance));
        }
        return players;
    }

    /// <summary>
    /// Uses the same scoring context as GetOnPitchPlayers. A player substituted off is in neither
    /// list: ApplySubstitution replaces him in OnPitch and never adds him back to Bench.
    /// </summary>
    public IReadOnlyList<LivePlayerState> GetBenchPlayers(TeamSide side)
    {
        var team = GetTeam(side);
        var opponent = GetOpponent(side);
        var cleanSheet = opponent.Goals == 0;
        var goalsDifference = team.Goals - opponent.Goals;

        var players = new List<LivePlayerState>(team.Bench.Count);
        foreach (var rt in team.Bench)
        {
            players.Add(rt.ToLiveState(cleanSheet, goalsDifference, _balance));
        }
        return players;
    }

    /// <summary>
    /// Retorna um snapshot imutável das estatísticas acumuladas da partida até o minuto atual, construído
    /// a partir do estado interno mutável das equipes. Posse de bola é calculada com a proporção
    /// de peso acumulada em vez de uma contagem temporal bruta.
    /// </summary>
    public TeamMatchStats GetCurrentStats(TeamSide side)
    {
        // Possession share is each team's summed per-tick initiative over the total of both. A
        // side that holds 0.6 initiative every tick ends near 60%, however many ticks pass.
        var totalPossessionWeight = _home.PossessionWeightSum + _away.PossessionWeightSum;

        var homeStats = _home.BuildStats(totalPossessionWeight);
        if (side == TeamSide.Home)
        {
            return homeStats;
        }

        var awayStats = _away.BuildStats(totalPossessionWeight);
        // The away share is derived from the home share instead of being rounded on its own, so
        // the two published percentages always add to exactly 100.
        return awayStats with
        {
            PossessionPercent = Math.Round(
                100d - homeStats.PossessionPercent,
                1,
                MidpointRounding.AwayFromZero)
        };
    }

    /// <summary>
    /// Valida e aplica um comando durante a partida. Substituições e trocas de
    /// posição são delegadas às rotinas próprias; formação, postura, estilo,
    /// intensidade e cobradores atualizam a tática do time. Tipos não
    /// suportados retornam um erro claro.
    /// </summary>
    public MatchCommandResult ApplyCommand(MatchCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);

        // Commands are refused once the shootout phase begins, because ticks and lineups are
        // finished by then; scheduled commands never reach this point that late.
        if (IsFinished || Phase == MatchPhase.PenaltyShootout)
        {
            return MatchCommandResult.Fail("Não é possível aplicar comandos após o encerramento do tempo regulamentar.");
        }

        var team = GetTeam(command.Side);
        // The live minute is captured before any change, so the recorded command reflects when it
        // took effect, not the minute in its payload.
        var atMinute = CurrentMinute;

        MatchEvent generatedEvent;
        switch (command.CommandType)
        {
            case MatchCommandType.Substitute:
                // A parse failure or a null payload returns before any state changes; the
                // substitution routine then applies its own limits.
                if (!MatchCommandFactory.TryParseSubstitution(command.Payload, out var substitution) || substitution is null)
                {
                    return MatchCommandResult.Fail($"Payload de substituição inválido: '{command.Payload}'.");
                }

                var substitutionResult = ApplySubstitution(team, substitution);
                if (!substitutionResult.Succeeded)
                {
                    return substitutionResult;
                }

                generatedEvent = substitutionResult.GeneratedEvent!;
                break;
            case MatchCommandType.ChangeFormation:
                if (!MatchCommandFactory.TryParseFormation(command.Payload, out var newFormation))
                {
                    return MatchCommandResult.Fail($"Formação inválida: '{command.Payload}'.");
                }

                // Tactics are updated before the remap, and the remap then reassigns every
                // on-pitch player's slot and flank to fit the new shape.
                team.Tactics = team.Tactics with { Formation = newFormation };
                RemapLineupToFormation(team, newFormation);
                generatedEvent = EmitEvent(
                    command.Side,
                    MatchEventType.TacticalChange,
                    GoalOrigin.None,
                    null,
                    null,
                    MatchNarrator.TacticalChange(team.Setup.ClubName, MatchCommandType.ChangeFormation, MatchNarrator.FormatFormationName(newFormation)));
                break;
            case MatchCommandType.ChangePosture:
                if (!MatchCommandFactory.TryParsePosture(command.Payload, out var newPosture))
                {
                    return MatchCommandResult.Fail($"Postura inválida: '{command.Payload}'.");
                }

                // Posture, style and intensity changes only swap a field in the tactics record;
                // their effect shows up on the next tick when ratings are recomputed.
                team.Tactics = team.Tactics with { Posture = newPosture };
                generatedEvent = EmitEvent(
                    command.Side,
                    MatchEventType.TacticalChange,
                    GoalOrigin.None,
                    null,
                    null,
                    MatchNarrator.TacticalChange(team.Setup.ClubName, MatchCommandType.ChangePosture, MatchNarrator.FormatPostureName(newPosture)));
                break;
            case MatchCommandType.ChangeStyle:
                if (!MatchCommandFactory.TryParseStyle(command.Payload, out var newStyle))
                {
                    return MatchCommandResult.Fail($"Estilo inválido: '{command.Payload}'.");
                }

                team.Tactics = team.Tactics with { Style = newStyle };
                generatedEvent = EmitEvent(
                    command.Side,
                    MatchEventType.TacticalChange,
                    GoalOrigin.None,
                    null,
                    null,
                    MatchNarrator.TacticalChange(team.Setup.ClubName, MatchCommandType.ChangeStyle, newStyle.ToString()));
                break;
            case MatchCommandType.ChangeIntensity:
                if (!MatchCommandFactory.TryParseIntensity(command.Payload, out var newIntensity))
                {
                    return MatchCommandResult.Fail($"Intensidade inválida: '{command.Payload}'.");
                }

                team.Tactics = team.Tactics with { Intensity = newIntensity };
                generatedEvent = EmitEvent(
                    command.Side,
                    MatchEventType.TacticalChange,
                    GoalOrigin.None,
                    null,
                    null,
                    MatchNarrator.TacticalChange(team.Setup.ClubName, MatchCommandType.ChangeIntensity, newIntensity.ToString()));
                break;
            case MatchCommandType.ChangeSetPieceTakers:
                if (!MatchCommandFactory.TryParseSetPieceTakers(command.Payload, out var newSetTakers)
                    || newSetTakers is null)
                {
                    return MatchCommandResult.Fail($"Payload de cobradores inválido: '{command.Payload}'.");
                }

                // The raw payload string is passed to the narrator as the description, while the
                // parsed takers replace the tactics entry used by ResolvePenaltyTaker and the
                // other taker lookups.
                team.Tactics = team.Tactics with { SetPieceTakers = newSetTakers };
                generatedEvent = EmitEvent(
                    command.Side,
                    MatchEventType.TacticalChange,
                    GoalOrigin.None,
                    null,
                    null,
                    MatchNarrator.TacticalChange(team.Setup.ClubName, MatchCommandType.ChangeSetPieceTakers, command.Payload));
                break;
            case MatchCommandType.SwapPositions:
                if (!MatchCommandFactory.TryParseSwapPositions(command.Payload, out var firstPlayerId, out var secondPlayerId))
                {
                    return MatchCommandResult.Fail($"Payload de troca de posições inválido: '{command.Payload}'.");
                }

                // Swap failures (unknown id or the same player twice) are returned unchanged and
                // leave no record.
                var swapResult = ApplySwapPositions(team, firstPlayerId, secondPlayerId);
                if (!swapResult.Succeeded)
                {
                    return swapResult;
                }

                generatedEvent = swapResult.GeneratedEvent!;
                break;
            default:
                // Unknown types fail without touching state, and like every failure they are not
                // added to AppliedCommands.
                return MatchCommandResult.Fail($"Tipo de comando não suportado: {command.CommandType}.");
        }

        // Only successful commands reach here. The stored copy carries the minute the command
        // actually applied, and the replay package replays that.
        _appliedCommands.Add(command with { Minute = atMinute });
        return MatchCommandResult.Ok(generatedEvent);
    }

    /// <summary>
    /// Ponto de extensão interno que remove definitivamente um jogador do campo com
    /// cartão vermelho direto e gera o evento correspondente.
    /// Retorna <c>true</c> quando a expulsão é registrada, ou <c>false</c> quando ela
    /// é bloqueada pelo limiar de 7 jogadores ativos ou o jogador não é encontrado.
    /// </summary>
    internal bool ApplyControlledSendOff(TeamSide side, int playerId)
    {
        if (IsFinished || Phase == MatchPhase.PenaltyShootout)
        {
            return false;
        }

        var team = GetTeam(side);
        var runtimePlayer = team.FindActivePlayerById(playerId);
        // The guard blocks a send-off when the team has 7 or fewer active players. A side with 8
        // can drop to 7, but this path never takes it lower; an unknown or inactive id is also
        // refused.
        if (runtimePlayer is null || team.GetActivePlayers().Count <= 7)
        {
            return false;
        }

        // Both flags are set, together with the team counter, matching how foul-driven red cards
        // are recorded.
        runtimePlayer.RedCard = true;
        runtimePlayer.IsSentOff = true;
        team.RedCards++;

        EmitEvent(
            side,
            MatchEventType.DirectRedCard,
            GoalOrigin.None,
            runtimePlayer.Snapshot.PlayerId,
            null,
            _narrator.DirectRedCard(runtimePlayer.Snapshot.Name, team.Setup.ClubName));

        return true;
    }

    /// <summary>
    /// Avança a simulação em um minuto, executando a iteração correspondente ao minuto atual.
    /// Retorna os eventos recém-gerados. O apito inicial é emitido na primeira chamada
    /// após o construtor, junto com o primeiro minuto de jogo.
    /// </summary>
    public IReadOnlyList<MatchEvent> StepMinute()
    {
        // A finished session is idempotent: extra calls add nothing and return an empty list.
        if (IsFinished)
        {
            return Array.Empty<MatchEvent>();
        }

        // New events are identified as everything appended after this index during the call.
        var previousCount = _events.Count;

        switch (Phase)
        {
            case MatchPhase.PreMatch:
                // Comandos agendados no minuto 0 devem ser aplicados logo no
                // primeiro step, antes de qualquer evento de apito inicial,
                // para que táticas, formações e substituições pré-partida
                // sejam efetivadas como se o treinador as tivesse enviado
                // durante o intervalo pré-jogo.
                ApplyScheduledCommandsForMinute(0);
                Phase = MatchPhase.FirstHalf;
                CurrentMinute = 1;
                StoppageMinute = 0;
                // Phase and minute are set before EmitEvent, so the kick-off is stamped FirstHalf,
                // minute 1, stoppage 0.
                EmitEvent(null, MatchEventType.KickOff, narrative: _narrator.KickOff(_home.Setup.ClubName, _away.Setup.ClubName));
                // Minute-1 commands are applied after the first tick. Commands scheduled for a
                // minute take effect only once that minute has been simulated.
                SimulateTick(false);
                ApplyScheduledCommandsForMinute(1);
                break;

            case MatchPhase.FirstHalf:
                if (CurrentMinute < 45)
                {
                    // Each call advances exactly one regulation minute. A first half with 3 drawn
                    // stoppage minutes takes 45 regulation ticks plus 3 stoppage ticks, and the
                    // third stoppage call also closes the half.
                    CurrentMinute++;
                    StoppageMinute = 0;
                    SimulateTick(false);
                    if (CurrentMinute < 45)
                    {
                        ApplyScheduledCommandsForMinute(CurrentMinute);
                    }
                    // Comandos do minuto 45 são aplicados na transição para o
                    // intervalo.
                }
                else if (StoppageMinute < _firstHalfStoppageMinutes)
                {
                    StoppageMinute++;
                    // Stoppage ticks run the same simulation as regulation minutes; they differ
                    // only in how minutes played are credited.
                    SimulateTick(isStoppageTime: true);
                    if (StoppageMinute == _firstHalfStoppageMinutes)
                    {
                        // The cooldown is cleared so a late first-half goal does not damp the
                        // start of the second half.
                        _postGoalCooldown.Reset();
                        Phase = MatchPhase.HalfTime;
                        EmitEvent(null, MatchEventType.HalfTime, narrative: _narrator.HalfTime(_home.Setup.ClubName, _home.Goals, _away.Setup.ClubName, _away.Goals));
                        // Comandos cujo minuto coincide com o intervalo (ex.:
                        // substituição pré-programada para a virada) são
                        // efetivados antes da simulação do segundo tempo.
                        ApplyScheduledCommandsForMinute(45);
                    }
                }
                else
                {
                    // Reached only when the drawn first-half stoppage is 0. That call closes the
                    // half without a tick, so its only events are HalfTime and any from minute-45
                    // commands.
                    _postGoalCooldown.Reset();
                    Phase = MatchPhase.HalfTime;
                    EmitEvent(null, MatchEventType.HalfTime, narrative: _narrator.HalfTime(_home.Setup.ClubName, _home.Goals, _away.Setup.ClubName, _away.Goals));
                    ApplyScheduledCommandsForMinute(45);
                }
                break;

            case MatchPhase.HalfTime:
                // The half-time step resets the cooldown again, starts the second half and
                // simulates minute 46 in the same call.
                _postGoalCooldown.Reset();
                Phase = MatchPhase.SecondHalf;
                CurrentMinute = 46;
                StoppageMinute = 0;
                SimulateTick(false);
                ApplyScheduledCommandsForMinute(46);
                break;

            case MatchPhase.SecondHalf:
                if (CurrentMinute < 90)
                {
                    CurrentMinute++;
                    StoppageMinute = 0;
                    SimulateTick(false);
                    // Minute 90 commands run here, before any stoppage tick, so they still apply
                    // in added time.
                    ApplyScheduledCommandsForMinute(CurrentMinute);
                }
                else if (StoppageMinute < _secondHalfStoppageMinutes)
                {
                    StoppageMinute++;
                    SimulateTick(isStoppageTime: true);
                    if (StoppageMinute == _secondHalfStoppageMinutes)
                    {
                        // The final stoppage tick and the end of regulation share one call, so the
                        // whistle or shootout transition follows straight on the last added
                        // minute.
                        FinishRegulationTime();
                    }
                }
                else
                {
                    // Only reached when the second-half stoppage drawn was 0.
                    FinishRegulationTime();
                }
                break;

            case MatchPhase.PenaltyShootout:
                // The whole shootout is resolved in one step. The null-forgiving reads that follow
                // rely on ResolvePenaltyShootout having just set both tallies.
                ResolvePenaltyShootout();
                Phase = MatchPhase.FullTime;
                EmitEvent(null, MatchEventType.FullTime, narrative: _narrator.FullTimeAfterShootout(_home.Setup.ClubName, _home.Goals, HomePenaltyShootoutGoals!.Value, _away.Setup.ClubName, _away.Goals, AwayPenaltyShootoutGoals!.Value));
                break;
        }

        // Returning a fresh array rather than a view means later steps cannot change a list
        // already handed to the caller.
        if (_events.Count == previousCount)
        {
            return Array.Empty<MatchEvent>();
        }

        var newEvents = new MatchEvent[_events.Count - previousCount];
        _events.CopyTo(previousCount, newEvents, 0, newEvents.Length);
        return newEvents;
    }

    /// <summary>
    /// Executa a simulação programaticamente até o encerramento da partida e retorna o resultado.
    /// Caso hajam comandos agendados no construtor, os mesmos são efetivados na
    /// sequência cronológica. Chamar novamente após o fim da partida devolve o mesmo resultado
    /// cacheado sem repetir eventos ou stats.
    /// </summary>
    public MatchResult RunToEnd()
    {
        // Stepping from any phase reaches full time, because every branch of StepMinute moves the
        // minute, stoppage counter or phase forward.
        while (!IsFinished)
        {
            StepMinute();
        }

        return BuildResult();
    }

    /// <summary>
    /// Constrói o resultado final da partida (placar, stats por equipe e relatórios individuais).
    /// Retorna o mesmo resultado já gerado sempre que a partida já foi encerrada.
    /// Para resultados intermediários, consulte <see cref="GetCurrentStats(TeamSide)"/>.
    /// </summary>
    public MatchResult BuildResult()
    {
        if (!IsFinished)
        {
            // Intermediate results must come from GetCurrentStats; building a report mid-match
            // would freeze incomplete data into the cache.
            throw new InvalidOperationException("A partida ainda não terminou. Chame RunToEnd() ou conclua os minutos antes de chamar BuildResult().");
        }

        if (_cachedResult is not null)
        {
            return _cachedResult;
        }

        // Stats are taken from the same method used live, so final possession follows the same
        // complementary rounding.
        var homeStats = GetCurrentStats(TeamSide.Home);
        var awayStats = GetCurrentStats(TeamSide.Away);
        // Each side's clean sheet depends on the opponent's goals. A 1–0 home win gives home true,
        // away false, and differences +1 / -1.
        var homeCleanSheet = _away.Goals == 0;
        var awayCleanSheet = _home.Goals == 0;
        var homeGoalsDifference = _home.Goals - _away.Goals;
        var awayGoalsDifference = _away.Goals - _home.Goals;

        var playerReports = new List<PlayerMatchReport>(32);
        foreach (var runtimePlayer in _home.AllPlayers)
        {
            // Players who never took part (unused substitutes) get no report and cannot be chosen
            // as man of the match.
            if (!runtimePlayer.Participated)
            {
                continue;
            }

            playerReports.Add(runtimePlayer.ToFinalReport(
                homeCleanSheet,
                homeGoalsDifference,
                _balance,
                false));
        }

        foreach (var runtimePlayer in _away.AllPlayers)
        {
            if (!runtimePlayer.Participated)
            {
                continue;
            }

            playerReports.Add(runtimePlayer.ToFinalReport(
                awayCleanSheet,
                awayGoalsDifference,
                _balance,
                false));
        }

        // The selection may return null; in that case no report is flagged below.
        var manOfTheMatchId = PlayerRatingCalculator.SelectManOfTheMatch(
            playerReports,
            _home.Goals,
            _away.Goals);

        var finalizedReports = ImmutableArray.CreateBuilder<PlayerMatchReport>(playerReports.Count);
        foreach (var report in playerReports)
        {
            // Reports are immutable records, so the chosen one is replaced by a copy with the flag
            // set instead of being changed in place.
            finalizedReports.Add(manOfTheMatchId.HasValue && report.PlayerId == manOfTheMatchId.Value
                ? report with { IsManOfTheMatch = true }
                : report);
        }

        // The replay holds the seed, engine version and the applied commands with their effective
        // minutes: what is needed to rebuild the same session.
        var replayPackage = new MatchReplayPackage(
            MatchSeed: Setup.MatchSeed,
            EngineVersion: Setup.EngineVersion,
            Commands: ImmutableArray.ToImmutableArray(_appliedCommands));

        _cachedResult = new MatchResult(
            HomeGoals: _home.Goals,
            AwayGoals: _away.Goals,
            HomeStats: homeStats,
            AwayStats: awayStats,
            Events: ImmutableArray.ToImmutableArray(_events),
            PlayerReports: finalizedReports.MoveToImmutable(),
            ManOfTheMatchPlayerId: manOfTheMatchId,
            Replay: replayPackage,
            HomePenaltyShootoutGoals: HomePenaltyShootoutGoals,
            AwayPenaltyShootoutGoals: AwayPenaltyShootoutGoals);

        return _cachedResult;
    }

    private void FinishRegulationTime()
    {
        // A shootout happens only when the setup asks for one and regulation ends level. No event
        // is emitted at this point; the next StepMinute resolves it and emits FullTime.
        if (Setup.HasPenaltyShootout && _home.Goals == _away.Goals)
        {
            Phase = MatchPhase.PenaltyShootout;
            return;
        }

        Phase = MatchPhase.FullTime;
        EmitEvent(null, MatchEventType.FullTime, narrative: _narrator.FullTime(_home.Setup.ClubName, _home.Goals, _away.Setup.ClubName, _away.Goals));
    }

    /// <summary>
    /// Aplica comandos pré-agendados cujo minuto coincide com o minuto atual.
    /// Comandos que falhem na validação são silenciosamente ignorados para não
    /// interromper a simulação.
    /// </summary>
    private void ApplyScheduledCommandsForMinute(int minute)
    {
        // Minutes with nothing scheduled are skipped with a single lookup.
        if (!_scheduledByMinute.TryGetValue(minute, out var queue))
        {
            return;
        }

        while (queue.Count > 0)
        {
            var command = queue.Dequeue();
            // The result is discarded, so a command that fails validation leaves no event and no
            // applied record. Dequeuing empties the queue, so the same minute never re-applies
            // anything.
            ApplyCommand(command);
        }
    }

    /// <summary>
    /// Aplica internamente uma substituição, preservando as regras do motor (limite
    /// de cinco trocas, validação de jogador expulso e reserva disponível). O reserva
    /// assume o posto indicado ou, na ausência, o posto do jogador que sai.
    /// </summary>
    private MatchCommandResult ApplySubstitution(RuntimeTeamState team, SubstitutionPayload payload)
    {
        // The limit of 5 counts manual substitutions and the AI's injury substitutions together,
        // through this shared routine.
        if (team.SubstitutionsUsed >= 5)
        {
            return MatchCommandResult.Fail($"A equipe '{team.Setup.ClubName}' já utilizou todas as 5 substituições permitidas.");
        }

        var playerOutIndex = team.OnPitch.FindIndex(player => player.Snapshot.PlayerId == payload.OutPlayerId);
        if (playerOutIndex < 0)
        {
            return MatchCommandResult.Fail($"Jogador {payload.OutPlayerId} não está em campo para ser substituído.");
        }

        var playerOut = team.OnPitch[playerOutIndex];
        // A sent-off player stays in OnPitch but cannot be replaced, so the team keeps playing
        // short.
        if (playerOut.IsSentOff)
        {
            return MatchCommandResult.Fail($"Jogador expulso ({playerOut.Snapshot.Name}) não pode ser substituído.");
        }

        var playerInIndex = team.Bench.FindIndex(player => player.Snapshot.PlayerId == payload.InPlayerId);
        if (playerInIndex < 0)
        {
            return MatchCommandResult.Fail($"Jogador {payload.InPlayerId} não está disponível no banco de reservas.");
        }

        var playerIn = team.Bench[playerInIndex];
        // Without a target slot the incoming player inherits the outgoing one's slot, and the
        // flank rule below then keeps the old flank.
        var targetSlot = payload.TargetSlotPosition ?? playerOut.SlotPosition;
        var targetFlank = ResolveSubstitutionFlank(playerOut, targetSlot);

        // The outgoing player is marked off the pitch and loses his list position. He is not added
        // back to Bench, so he cannot be brought on again.
        playerOut.IsOnPitch = false;
        playerOut.WasSubstitutedOut = true;

        playerIn.IsOnPitch = true;
        playerIn.EnteredAsSubstitute = true;
        playerIn.SlotPosition = targetSlot;
        playerIn.SlotFlank = targetFlank;

        // The incoming player takes the outgoing one's index, so OnPitch keeps its order and size.
        team.OnPitch[playerOutIndex] = playerIn;
        team.Bench.RemoveAt(playerInIndex);
        team.SubstitutionsUsed++;

        // The event's primary id is the incoming player and its secondary id the outgoing one.
        var generatedEvent = EmitEvent(
            team.Side,
            MatchEventType.Substitution,
            GoalOrigin.None,
            playerIn.Snapshot.PlayerId,
            playerOut.Snapshot.PlayerId,
            MatchNarrator.Substitution(team.Setup.ClubName, playerIn.Snapshot.Name, playerOut.Snapshot.Name));

        return MatchCommandResult.Ok(generatedEvent);
    }

    private MatchCommandResult ApplySwapPositions(RuntimeTeamState team, int firstPlayerId, int secondPlayerId)
    {
        var firstIndex = team.OnPitch.FindIndex(player => player.Snapshot.PlayerId == firstPlayerId);
        if (firstIndex < 0)
        {
            return MatchCommandResult.Fail($"Jogador {firstPlayerId} não está em campo para reorganização.");
        }

        var secondIndex = team.OnPitch.FindIndex(player => player.Snapshot.PlayerId == secondPlayerId);
        if (secondIndex < 0)
        {
            return MatchCommandResult.Fail($"Jogador {secondPlayerId} não está em campo para reorganização.");
        }

        // Index equality catches the same id given twice, since FindIndex returns the first match
        // for both.
        if (firstIndex == secondIndex)
        {
            return MatchCommandResult.Fail("Selecione dois jogadores distintos em campo para trocar de posição.");
        }

        var first = team.OnPitch[firstIndex];
        var second = team.OnPitch[secondIndex];
        (first.SlotPosition, second.SlotPosition) = (second.SlotPosition, first.SlotPosition);
        (first.SlotFlank, second.SlotFlank) = (second.SlotFlank, first.SlotFlank);
        // List positions are swapped as well, keeping OnPitch order aligned with the slot each
        // player now holds.
        team.OnPitch[firstIndex] = second;
        team.OnPitch[secondIndex] = first;

        var generatedEvent = EmitEvent(
            team.Side,
            MatchEventType.TacticalChange,
            GoalOrigin.None,
            narrative: MatchNarrator.TacticalChange(
                team.Setup.ClubName,
                MatchCommandType.SwapPositions,
                $"{first.Snapshot.Name}<->{second.Snapshot.Name}"));

        return MatchCommandResult.Ok(generatedEvent);
    }

    private static FieldFlank ResolveSubstitutionFlank(RuntimePlayerState outPlayer, PlayerPosition targetSlot)
    {
        // Keeping the same slot keeps the exact flank, so a like-for-like swap on the right stays
        // on the right.
        if (targetSlot == outPlayer.SlotPosition)
        {
            return outPlayer.SlotFlank;
        }

        // A new slot gets a flank from its code: LE → Esquerda, LD → Direita, and PON keeps the
        // outgoing player's side if he was on one, otherwise Centro. Moving a central ZAG's
        // replacement to PON therefore lands him in Centro.
        return targetSlot switch
        {
            PlayerPosition.LE => FieldFlank.Esquerda,
            PlayerPosition.LD => FieldFlank.Direita,
            PlayerPosition.PON => outPlayer.SlotFlank is FieldFlank.Esquerda or FieldFlank.Direita
                ? outPlayer.SlotFlank
                : FieldFlank.Centro,
            _ => FieldFlank.Centro
        };
    }

    private static void RemapLineupToFormation(RuntimeTeamState team, Formation newFormation)
    {
        // The new formation's slots form a pool; each assignment below removes one, so no two
        // players share a slot.
        var slotsList = FormationDefinition.GetSlotDefinitions(newFormation);
        var unassignedSlots = new List<FormationSlot>(slotsList.Length);
        foreach (var slot in slotsList)
        {
            unassignedSlots.Add(slot);
        }

        var pendingPlayers = new List<RuntimePlayerState>(team.OnPitch.Count);
        foreach (var player in team.OnPitch)
        {
            // Only a player already in goal is pinned first, to the new formation's GOL slot, so
            // the keeper never moves out of goal in a remap.
            var naturalIndex = player.SlotPosition == PlayerPosition.GOL
                ? unassignedSlots.FindIndex(s => s.Position == PlayerPosition.GOL)
                : -1;

            if (naturalIndex >= 0)
            {
                var matched = unassignedSlots[naturalIndex];
                unassignedSlots.RemoveAt(naturalIndex);
                player.SlotPosition = matched.Position;
                player.SlotFlank = matched.Flank;
            }
            else
            {
                pendingPlayers.Add(player);
            }
        }

        // The rest are ordered with players not sent off first (false sorts before true), then by
        // ascending id. Active players get first pick and the result is deterministic.
        pendingPlayers.Sort((a, b) =>
        {
            var rankCompare = a.IsSentOff.CompareTo(b.IsSentOff);
            return rankCompare == 0 ? a.Snapshot.PlayerId.CompareTo(b.Snapshot.PlayerId) : rankCompare;
        });

        foreach (var player in pendingPlayers)
        {
            // If more players than slots remain, the surplus keeps its previous slot and flank
            // unchanged.
            if (unassignedSlots.Count == 0)
            {
                break;
            }

            var bestIndex = 0;
            var bestScore = double.NegativeInfinity;
            var bestFlankMatch = false;

            for (var i = 0; i < unassignedSlots.Count; i++)
            {
                var slot = unassignedSlots[i];
                var positionFactor = PlayerPerformanceCalculator.CalculatePositionFactor(
                    player.Snapshot.PrimaryPosition,
                    player.Snapshot.SecondaryPosition,
                    slot.Position);

                var baseRating = PlayerPerformanceCalculator.CalculatePositionBaseRating(
                    player.Snapshot.Attributes,
                    player.Snapshot.HeightCm,
                    slot.Position);

                // The ×1000 weight makes position fit dominate. Factors 1.0 and 0.9 score 1000 and
                // 900 before the base rating, so a 100-point fit gap outweighs any smaller rating
                // gap.
                var score = positionFactor * 1000.0 + baseRating;
                // A central player never counts as a flank match; a wide player prefers a slot on
                // his current side.
                var flankMatch = player.SlotFlank != FieldFlank.Centro && slot.Flank == player.SlotFlank;

                // Strictly greater scores win. An exact tie is broken only in favour of a flank
                // match, otherwise the earliest slot in definition order stays.
                if (score > bestScore || (score == bestScore && flankMatch && !bestFlankMatch))
                {
                    bestScore = score;
                    bestIndex = i;
                    bestFlankMatch = flankMatch;
                }
            }

            var chosen = unassignedSlots[bestIndex];
            player.SlotPosition = chosen.Position;
            player.SlotFlank = chosen.Flank;
            unassignedSlots.RemoveAt(bestIndex);
        }
    }

    /// <summary>
    /// Simula um único minuto de jogo (incluindo acréscimos): aplica fadiga,
    /// recalcula as forças efetivas dos setores e realiza uma rodada de avaliação de evento.
    /// </summary>
    private void SimulateTick(bool isStoppageTime)
    {
        // The cooldown moves one tick first, so its multipliers below already reflect this minute.
        _postGoalCooldown.AdvanceTick(_balance);
        // Home fatigue is applied before away; neither depends on the other's energy, only on the
        // active-player counts.
        ApplyMinuteProgress(_home, isStoppageTime);
        ApplyMinuteProgress(_away, isStoppageTime);

        // Ratings are recomputed every tick from current energy, lineup and tactics, so
        // substitutions and commands applied after the previous tick count here.
        var (homeRatings, awayRatings) = EvaluateCurrentRatings();

        var homeDrivingForce = homeRatings.Midfield;
        var awayDrivingForce = awayRatings.Midfield;

        // These two draws happen only in derbies when the home side's variance is positive, so
        // other ticks leave the variance stream untouched. With variance 0.1 and a draw of 0.75,
        // the factor is 1 + 0.5 × 0.1 = 1.05.
        if (Setup.IsDerby && homeRatings.EmotionalVariance > 0d)
        {
            var homeFactor = 1.0 + (_rngVariance.NextDouble() * 2 - 1) * homeRatings.EmotionalVariance;
            var awayFactor = 1.0 + (_rngVariance.NextDouble() * 2 - 1) * awayRatings.EmotionalVariance;
            homeDrivingForce *= homeFactor;
            awayDrivingForce *= awayFactor;
        }

        // Logistic initiative from the midfield gap: equal forces give 0.5. If the slope were 0.1
        // and home led by 10, it would be 1/(1+e^-1) ≈ 0.73.
        var homeInitiative = 1.0 / (1.0 + Math.Exp(-_balance.InitiativeLogisticSlope * (homeDrivingForce - awayDrivingForce)));
        // Home and away shares add to 1 every tick, which GetCurrentStats relies on to turn the
        // sums into percentages.
        _home.PossessionWeightSum += homeInitiative;
        _away.PossessionWeightSum += 1.0 - homeInitiative;

        // The cooldown can scale the per-minute base probability, and the clamp keeps the result a
        // valid probability.
        var triggerProbability = Math.Clamp(
            _balance.EventTriggerProbabilityPerMinute * _postGoalCooldown.GetTriggerMultiplier(_balance),
            0.0,
            1.0);

        if (!_rngTrigger.NextBool(triggerProbability))
        {
            // A quiet minute moves momentum 10% toward the current initiative. From 0.5 with
            // initiative 0.7 it becomes 0.52.
            HomeMomentum = HomeMomentum * 0.9 + homeInitiative * 0.1;
            return;
        }

        // The acting side is drawn with the home initiative as its chance, so the stronger
        // midfield attacks more often but not every time.
        var action = _rngInitiative.NextBool(homeInitiative) ? TeamSide.Home : TeamSide.Away;
        // An event pulls momentum harder, 28% toward 1 for home or 0 for away. From 0.5 a home
        // action gives 0.64.
        HomeMomentum = HomeMomentum * 0.72
            + (action == TeamSide.Home ? 1d : 0d) * 0.28;
        var attacker = GetTeam(action);
        var defender = GetOpponent(action);
        var attackerRatings = action == TeamSide.Home ? homeRatings : awayRatings;
        var defenderRatings = action == TeamSide.Home ? awayRatings : homeRatings;

        ResolveEventCategory(attacker, defender, attackerRatings, defenderRatings);
    }

    /// <summary>
    /// Aplica o desgaste de um minuto ao time e contabiliza os minutos jogados
    /// (acréscimos só contam para quem ainda não tinha minutos).
    /// </summary>
    private void ApplyMinuteProgress(RuntimeTeamState team, bool isStoppageTime)
    {
        var opponent = GetOpponent(team.Side);
        // Only a deficit counts: at 10 v 11 the count is 1, and the fuller side sees 0 and no
        // extra drain.
        var manDownPlayerCount = Math.Max(0, opponent.GetActivePlayers().Count - team.GetActivePlayers().Count);
        var manDownDrainMultiplier = 1.0 + manDownPlayerCount * _balance.ManDownFatigueMultiplierPerPlayer;

        foreach (var player in team.OnPitch)
        {
            // Sent-off or otherwise inactive players neither gain minutes nor lose energy.
            if (!player.IsActiveOnPitch)
            {
                continue;
            }

            // Stoppage minutes are credited only to a player with zero minutes, so a substitute
            // who enters in added time still records 1.
            if (!isStoppageTime || player.MinutesPlayed == 0)
            {
                player.MinutesPlayed++;
            }

            var drain = FatigueCalculator.CalculateEnergyDrainPerMinute(
                player.Snapshot.Attributes.Resistencia,
                team.Tactics.Style,
                team.Tactics.Intensity,
                _balance);

            // Goalkeepers take their own multiplier and are exempt from the man-down surcharge;
            // only outfielders run harder when short.
            if (player.SlotPosition == PlayerPosition.GOL)
            {
                drain *= _balance.GoalkeeperFatigueMultiplier;
            }
            else if (manDownPlayerCount > 0)
            {
                drain *= manDownDrainMultiplier;
            }

            // Energy is kept in 0..100 whatever the drain, including negative drains.
            player.CurrentEnergy = Math.Clamp(player.CurrentEnergy - drain, 0d, 100d);
        }
    }

    /// <summary>
    /// Calcula as forças ajustadas de defesa, meio e ataque de cada equipe a partir
    /// da escalação em campo e da formação atual, penalizando a inferioridade numérica.
    /// </summary>
    private (EffectiveTeamRatings HomeApplied, EffectiveTeamRatings AwayApplied) EvaluateCurrentRatings()
    {
        // Raw sector strengths come from the current pitch lineup and formation before any
        // tactical or context modifier.
        var homeRawSectors = SectorStrengthCalculator.Calculate(_home.BuildPitchLineup(), _home.Tactics.Formation, _balance);
        var awayRawSectors = SectorStrengthCalculator.Calculate(_away.BuildPitchLineup(), _away.Tactics.Formation, _balance);

        // The home side is passed true here and the away side false below. Each team's modifiers
        // also see the opponent's tactics and each side's own easy-difficulty flag.
        var homeApplied = TacticalModifierCalculator.Apply(
            homeRawSectors,
            _home.Tactics,
            _away.Tactics,
            true,
            Setup.IsDerby,
            Setup.NeutralVenue,
            _balance,
            Setup.Home.HasEasyDifficultyBonus);
        var awayApplied = TacticalModifierCalculator.Apply(
            awayRawSectors,
            _away.Tactics,
            _home.Tactics,
            false,
            Setup.IsDerby,
            Setup.NeutralVenue,
            _balance,
            Setup.Away.HasEasyDifficultyBonus);

        // The deficit is measured from the raw sectors' active counts, symmetrically for both
        // sides.
        var manDownHome = Math.Max(0, awayRawSectors.ActivePlayerCount - homeRawSectors.ActivePlayerCount);
        var manDownAway = Math.Max(0, homeRawSectors.ActivePlayerCount - awayRawSectors.ActivePlayerCount);

        if (manDownHome > 0)
        {
            // Each missing player cuts defence, midfield and attack, with a floor at 0.4. At 0.1
            // per player, two men down gives 0.8. The goalkeeper rating is left unchanged.
            var multiplier = Math.Max(0.4, 1.0 - manDownHome * _balance.ManDownSectorPenaltyPerPlayer);
            homeApplied = homeApplied with
            {
                Defense = homeApplied.Defense * multiplier,
                DefenseVsThroughBallAndCounter = homeApplied.DefenseVsThroughBallAndCounter * multiplier,
                Midfield = homeApplied.Midfield * multiplier,
                Attack = homeApplied.Attack * multiplier
            };
        }
        if (manDownAway > 0)
        {
            var multiplier = Math.Max(0.4, 1.0 - manDownAway * _balance.ManDownSectorPenaltyPerPlayer);
            awayApplied = awayApplied with
            {
                Defense = awayApplied.Defense * multiplier,
                DefenseVsThroughBallAndCounter = awayApplied.DefenseVsThroughBallAndCounter * multiplier,
                Midfield = awayApplied.Midfield * multiplier,
                Attack = awayApplied.Attack * multiplier
            };
        }

        return (homeApplied, awayApplied);
    }

    /// <summary>
    /// Resolve o evento do minuto escolhendo o tipo macro do incidente (jogada de
    /// ataque, erro de saída, falta/cartão, escanteio ou lesão) e delegando para
    /// a sub-função específica.
    /// </summary>
    private void ResolveEventCategory(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // Each weight is a slice of one line. The offensive weight is fixed, while build-up error,
        // fouls, corners and injuries vary with ratings and energy.
        var offensiveWeight = _balance.CategoryOffensivePlayWeight;
        // The build-up error weight reads the defending side's back line, the side that loses the
        // ball.
        var buildupWeight = CalculateBuildupErrorWeight(attackerRatings, defender);
        var foulWeight = _balance.CategoryFoulWeight * defenderRatings.FoulRateMultiplier;
        var cornerWeight = _balance.CategoryCornerWeight * attackerRatings.SetPieceWeightMultiplier;
        var injuryWeight = CalculateInjuryCategoryWeight(attacker, defender);
        var total = offensiveWeight + buildupWeight + foulWeight + cornerWeight + injuryWeight;

        // One draw on [0, total) is walked slice by slice. Weights 5, 1, 2, 1, 1 and a roll of 6.5
        // miss offense (6.5 ≥ 5) and build-up (1.5 ≥ 1) and land on a foul (0.5 < 2).
        var roll = _rngCategory.NextDouble() * total;

        if (roll < offensiveWeight)
        {
            ResolveOffensivePlay(attacker, defender, attackerRatings, defenderRatings);
            return;
        }

        roll -= offensiveWeight;
        if (roll < buildupWeight)
        {
            ResolveBuildupErrorSteal(attacker, defender, attackerRatings, defenderRatings);
            return;
        }

        roll -= buildupWeight;
        if (roll < foulWeight)
        {
            ResolveFoulAndDiscipline(attacker, defender, attackerRatings, defenderRatings);
            return;
        }

        roll -= foulWeight;
        if (roll < cornerWeight)
        {
            ResolveCorner(attacker, defender, attackerRatings, defenderRatings);
            return;
        }

        // Injury takes whatever is left and needs no comparison, so floating remainders also end
        // here.
        ResolveInjury(attacker, defender);
    }

    private double CalculateBuildupErrorWeight(
        EffectiveTeamRatings attackerRatings,
        RuntimeTeamState defender)
    {
        // A non-positive base or cap disables the category entirely, giving it zero width in the
        // draw.
        if (_balance.CategoryBuildupErrorBaseWeight <= 0 || _balance.CategoryBuildupErrorMaxWeight <= 0)
        {
            return 0.0;
        }

        var weight = _balance.CategoryBuildupErrorBaseWeight * attackerRatings.StealOnBuildupMultiplier;

        double totalPasse = 0;
        double totalEnergy = 0;
        var count = 0;
        foreach (var player in defender.OnPitch)
        {
            // Only active ZAG, LD, LE and VOL players shape the build-up risk.
            if (!player.IsActiveOnPitch
                || player.SlotPosition is not (PlayerPosition.ZAG or PlayerPosition.LD or PlayerPosition.LE or PlayerPosition.VOL))
            {
                continue;
            }

            totalPasse += player.Snapshot.Attributes.Passe;
            totalEnergy += player.CurrentEnergy;
            count++;
        }

        if (count > 0)
        {
            var averagePasse = totalPasse / count;
            var averageEnergy = totalEnergy / count;
            // A weak back line raises the weight. An average Passe of 60 multiplies it by 1 +
            // 10/100 = 1.1; averages of 70 or more add nothing.
            if (averagePasse < 70.0)
            {
                weight *= 1.0 + (70.0 - averagePasse) / 100.0;
            }

            // Tiredness adds on top. An average energy 24 below the full threshold gives 1 +
            // 24/120 = 1.2.
            if (averageEnergy < _balance.EnergyFullThreshold)
            {
                weight *= 1.0 + (_balance.EnergyFullThreshold - averageEnergy) / 120.0;
            }
        }

        // The cap bounds the result however the two penalties compound.
        return Math.Clamp(weight, 0.0, _balance.CategoryBuildupErrorMaxWeight);
    }

    private double CalculateInjuryCategoryWeight(
        RuntimeTeamState attacker,
        RuntimeTeamState defender)
    {
        var lowEnergyPlayers = 0;
        var totalActivePlayers = 0;
        foreach (var player in attacker.OnPitch)
        {
            if (!player.IsActiveOnPitch)
            {
                continue;
            }

            totalActivePlayers++;
            if (player.CurrentEnergy < _balance.InjuryLowEnergyThreshold)
            {
                lowEnergyPlayers++;
            }
        }

        foreach (var player in defender.OnPitch)
        {
            if (!player.IsActiveOnPitch)
            {
                continue;
            }

            totalActivePlayers++;
            if (player.CurrentEnergy < _balance.InjuryLowEnergyThreshold)
            {
                lowEnergyPlayers++;
            }
        }

        // With no tired players, or nobody active, the weight is just the base.
        if (totalActivePlayers == 0 || lowEnergyPlayers == 0)
        {
            return _balance.CategoryInjuryBaseWeight;
        }

        // Interpolates from base to the low-energy maximum by the share of tired players. 5 of 22
        // below the threshold moves the weight about 23% of the way up.
        var lowEnergyRatio = lowEnergyPlayers / (double)totalActivePlayers;
        return _balance.CategoryInjuryBaseWeight
            + lowEnergyRatio * (_balance.CategoryInjuryLowEnergyMaxWeight - _balance.CategoryInjuryBaseWeight);
    }

    /// <summary>
    /// Sorteia qual jogada ofensiva é disputada na categoria ofensiva:
    /// cruzamento, enfiada em profundidade, contra-ataque ou chute de longe.
    /// </summary>
    private void ResolveOffensivePlay(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // Cross and through-ball weights scale with the attacker's play-style multipliers. The
        // counter weight also depends on how exposed the defender is; long shots have a fixed
        // weight.
        var crossWeight = _balance.OffensiveCrossWeight * attackerRatings.WingPlayWeightMultiplier;
        var throughBallWeight = _balance.OffensiveThroughBallWeight * attackerRatings.ThroughBallWeightMultiplier;
        var counterWeight = _balance.OffensiveCounterAttackWeight
            * attackerRatings.CounterAttackWeightMultiplier
            * defenderRatings.CounterAttackConcededMultiplier;
        var longShotWeight = _balance.OffensiveLongShotWeight;
        var total = crossWeight + throughBallWeight + counterWeight + longShotWeight;

        // The second draw on _rngCategory in this event, after the macro category.
        var roll = _rngCategory.NextDouble() * total;

        if (roll < crossWeight)
        {
            ResolveCrossPlay(attacker, defender, attackerRatings, defenderRatings);
            return;
        }

        roll -= crossWeight;
        if (roll < throughBallWeight)
        {
            ResolveThroughBallPlay(attacker, defender, attackerRatings, defenderRatings);
            return;
        }

        roll -= throughBallWeight;
        if (roll < counterWeight)
        {
            ResolveCounterAttackPlay(attacker, defender, attackerRatings, defenderRatings);
            return;
        }

        ResolveLongShotPlay(attacker, defender, attackerRatings, defenderRatings);
    }

    private void ResolveCrossPlay(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // The deliverer is drawn first, then the shooter, both from _rngResolution, so this order
        // is fixed for replay.
        var deliveryPlayer = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var positionWeight = player.SlotPosition switch
                {
                    PlayerPosition.PON => 3.4 * GetWingerCrossWeightMultiplier(player),
                    PlayerPosition.LD or PlayerPosition.LE => 2.8,
                    PlayerPosition.MEI => 1.1,
                    PlayerPosition.CA => 0.4,
                    _ => 0.15
                };
                // Deliverer skill is the mean of Velocidade and Passe, with a floor of 10 so very
                // low ratings keep a small chance. The energy factor then favours fresher
                // crossers.
                var ovr = (player.Snapshot.Attributes.Velocidade + player.Snapshot.Attributes.Passe) * 0.5;
                return positionWeight
                    * Math.Max(10.0, ovr)
                    * PlayerPerformanceCalculator.CalculateEnergyFactor(player.CurrentEnergy, _balance);
            });

        // The finisher is drawn excluding the deliverer. With only one candidate left,
        // PickWeightedPlayer can still return the deliverer, and ResolveAerialDelivery then drops
        // the assist.
        var shooter = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var targetWeight = player.SlotPosition switch
                {
                    PlayerPosition.CA => 4.2,
                    PlayerPosition.PON => 2.4 * GetWingerFinishWeightMultiplier(player),
                    PlayerPosition.MEI => 1.2,
                    PlayerPosition.ZAG => 0.4,
                    _ => 0.2
                };
                var aerialOvr = PlayerPerformanceCalculator.CalculateOutfieldAerialRating(
                        player.Snapshot.HeightCm,
                        player.Snapshot.Attributes.Forca,
                        _balance) * 0.55
                    + player.Snapshot.Attributes.Finalizacao * 0.45;
                return targetWeight * Math.Max(10.0, aerialOvr);
            },
            excludePlayerId: deliveryPlayer.Snapshot.PlayerId);

        // One draw decides header or volley, which later changes which attributes rate the finish.
        var origin = _rngResolution.NextBool(_balance.CrossHeaderShare)
            ? GoalOrigin.CrossHeader
            : GoalOrigin.CrossVolley;

        ResolveAerialDelivery(
            attacker,
            defender,
            attackerRatings,
            defenderRatings,
            deliveryPlayer,
            shooter,
            origin,
            _balance.CrossShotCreationBaseChance,
            _balance.CrossGoalBaseConversion,
            isSetPiece: false);
    }

    /// <summary>
    /// Resolve uma chance aérea partindo de um passe/cobrança para a área,
    /// compartilhada entre cruzamentos, escanteios e faltas indiretas: o goleiro
    /// pode sair e segurar a bola, o finalizador disputa com um marcador e, se
    /// houver finalização, ela segue para gol, defesa ou bola para fora.
    /// </summary>
    private void ResolveAerialDelivery(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings,
        RuntimePlayerState deliveryPlayer,
        RuntimePlayerState finisher,
        GoalOrigin origin,
        double baseCreationChance,
        double baseConversionChance,
        bool isSetPiece)
    {
        // The goalkeeper's claim chance grows with his effective aerial rating minus the
        // finisher's. The clamp keeps it between 4% and 40% whatever the gap.
        var goalkeeper = defender.GetActiveGoalkeeper();
        var effectiveKeeperAerial = CalculateEffectiveGoalkeeperAerial(goalkeeper);

        var attackerAerial = PlayerPerformanceCalculator.CalculateOutfieldAerialRating(
            finisher.Snapshot.HeightCm,
            finisher.Snapshot.Attributes.Forca,
            _balance);
        var claimProbability = Math.Clamp(
            _balance.GoalkeeperAerialClaimBaseChance
                + (effectiveKeeperAerial - attackerAerial) * _balance.GoalkeeperAerialClaimSlope,
            0.04,
            0.4);

        // A claim ends the play as a Save event credited to the defending side. No shot is counted
        // for the attacker, since none was taken.
        if (_rngResolution.NextBool(claimProbability))
        {
            EmitEvent(
                defender.Side,
                MatchEventType.Save,
                origin,
                goalkeeper.Snapshot.PlayerId,
                deliveryPlayer.Snapshot.PlayerId,
                _narrator.GoalkeeperAerialClaim(goalkeeper.Snapshot.Name, deliveryPlayer.Snapshot.Name, origin));
            return;
        }

        // The marking defender is drawn weighted toward ZAG and by aerial rating, never the
        // goalkeeper.
        var markingDefender = PickWeightedPlayer(
            defender,
            _rngResolution,
            player =>
            {
                var sectorWeight = player.SlotPosition switch
                {
                    PlayerPosition.ZAG => 4.0,
                    PlayerPosition.VOL => 1.5,
                    PlayerPosition.LD or PlayerPosition.LE => 1.0,
                    _ => 0.3
                };
                var aerial = PlayerPerformanceCalculator.CalculateOutfieldAerialRating(
                    player.Snapshot.HeightCm,
                    player.Snapshot.Attributes.Forca,
                    _balance);
                return sectorWeight * Math.Max(10.0, aerial);
            });

        var markingDefenderAerial = PlayerPerformanceCalculator.CalculateOutfieldAerialRating(
            markingDefender.Snapshot.HeightCm,
            markingDefender.Snapshot.Attributes.Forca,
            _balance);

        var deliveryQuality = (deliveryPlayer.Snapshot.Attributes.Passe + deliveryPlayer.Snapshot.Attributes.Tecnica) * 0.5;
        // Creation mixes aerial duel (55%), sector gap (35%) and delivery quality around 65 (15%).
        // A Passe/Tecnica mean of 75 adds 10 × 0.15 = 1.5 points.
        var ratingDifference = (attackerAerial - markingDefenderAerial) * 0.55
            + (attackerRatings.Attack - defenderRatings.Defense) * 0.35
            + (deliveryQuality - 65.0) * 0.15;

        // The creation chance is bounded to 0.22..0.9, so even a mismatched duel leaves a real
        // chance either way. Failure ends the play with no event.
        var shotProbability = Math.Clamp(
            baseCreationChance + ratingDifference * _balance.RatingDiffCreationSlope,
            0.22,
            0.9);

        if (!_rngResolution.NextBool(shotProbability))
        {
            return;
        }

        // Volleys are rated on Finalizacao and Tecnica; headers reuse the aerial rating with
        // Finalizacao.
        var shotQuality = origin == GoalOrigin.CrossVolley
            ? finisher.Snapshot.Attributes.Finalizacao * 0.55
                + finisher.Snapshot.Attributes.Tecnica * 0.45
            : attackerAerial * 0.55
                + finisher.Snapshot.Attributes.Finalizacao * 0.45;

        var keeperReach = CalculateGoalkeeperShotStoppingWithReach(goalkeeper, defenderRatings.Goalkeeper);
        // Conversion adds finish-vs-reach and attack-vs-defence terms to the base chance and is
        // bounded to 0.04..0.55.
        var conversionProbability = Math.Clamp(
            baseConversionChance
                + (shotQuality - keeperReach) * _balance.RatingDiffConversionSlope
                + (attackerRatings.Attack - defenderRatings.Defense) * _balance.SectorDiffConversionSlope,
            0.04,
            0.55);

        // The deliverer becomes the assister only if he is not also the finisher. Set pieces go on
        // target slightly less often (0.44 vs 0.48), and a conversion of at least 0.2 marks a big
        // chance.
        ResolveShotOutcome(
            attacker,
            defender,
            finisher,
            deliveryPlayer.Snapshot.PlayerId == finisher.Snapshot.PlayerId ? null : deliveryPlayer,
            goalkeeper,
            origin,
            conversionProbability,
            isSetPiece ? 0.44 : 0.48,
            conversionProbability >= 0.2,
            null);
    }

    /// <summary>
    /// Enfiada em profundidade: um passador serve o finalizador, que sai cara a
    /// cara com o goleiro se a chance for criada.
    /// </summary>
    private void ResolveThroughBallPlay(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // Through balls favour MEI and VOL passers, rated on Passe and Tecnica.
        var passer = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.MEI => 4.0,
                    PlayerPosition.VOL => 1.8,
                    PlayerPosition.PON => 1.5 * GetWingerAssistWeightMultiplier(player),
                    PlayerPosition.LD or PlayerPosition.LE => 0.9,
                    PlayerPosition.CA => 0.8,
                    _ => 0.2
                };
                var ovr = (player.Snapshot.Attributes.Passe + player.Snapshot.Attributes.Tecnica) * 0.5;
                return weight * Math.Max(10.0, ovr);
            });

        // The shooter excludes the passer under the same fallback as crosses, which the assister
        // check below handles.
        var shooter = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.CA => 4.2,
                    PlayerPosition.PON => 2.8 * GetWingerFinishWeightMultiplier(player),
                    PlayerPosition.MEI => 1.6,
                    _ => 0.25
                };
                var ovr = player.Snapshot.Attributes.Finalizacao * 0.45
                    + player.Snapshot.Attributes.Velocidade * 0.3
                    + player.Snapshot.Attributes.Tecnica * 0.25;
                return weight * Math.Max(10.0, ovr);
            },
            excludePlayerId: passer.Snapshot.PlayerId);

        // Creation is measured against the defence's rating for through balls and counters rather
        // than plain Defense, plus passer quality around 65.
        var ratingDifference = (attackerRatings.Attack - defenderRatings.DefenseVsThroughBallAndCounter) * 0.7
            + ((passer.Snapshot.Attributes.Passe + passer.Snapshot.Attributes.Tecnica) * 0.5 - 65.0)
                * 0.3;

        var shotProbability = Math.Clamp(
            _balance.ThroughBallShotCreationBaseChance + ratingDifference * _balance.RatingDiffCreationSlope,
            0.25,
            0.92);

        if (!_rngResolution.NextBool(shotProbability))
        {
            return;
        }

        // The keeper is rated on the one-on-one formula, not shot-stopping reach, because the
        // chance is a run at goal.
        var defenderGoalkeeper = defender.GetActiveGoalkeeper();
        var goalkeeperOneOnOne = CalculateGoalkeeperOneOnOneRating(defenderGoalkeeper);

        var shooterOnTarget = shooter.Snapshot.Attributes.Finalizacao * 0.55
            + shooter.Snapshot.Attributes.Tecnica * 0.3
            + shooter.Snapshot.Attributes.Velocidade * 0.15;

        // The sector gap weighs 1.15× the usual slope here, and conversion is capped at 0.62.
        var conversionProbability = Math.Clamp(
            _balance.ThroughBallGoalBaseConversion
                + (shooterOnTarget - goalkeeperOneOnOne) * _balance.RatingDiffConversionSlope
                + (attackerRatings.Attack - defenderRatings.DefenseVsThroughBallAndCounter)
                    * (_balance.SectorDiffConversionSlope * 1.15),
            0.05,
            0.62);

        // Every created through-ball shot counts as a big chance and goes on target 56% of the
        // time when not scored.
        ResolveShotOutcome(
            attacker,
            defender,
            shooter,
            passer.Snapshot.PlayerId == shooter.Snapshot.PlayerId ? null : passer,
            defenderGoalkeeper,
            GoalOrigin.ThroughBall,
            conversionProbability,
            0.56,
            isBigChance: true,
            null);
    }

    private void ResolveCounterAttackPlay(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // The counter starter favours MEI, VOL and full-backs; the conductor who finishes is drawn
        // next, excluding him.
        var initiator = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.MEI => 2.8,
                    PlayerPosition.VOL => 2.4,
                    PlayerPosition.LD or PlayerPosition.LE => 1.8,
                    PlayerPosition.PON => 1.6 * GetWingerAssistWeightMultiplier(player),
                    PlayerPosition.ZAG => 1.0,
                    _ => 0.5
                };
                var ovr = player.Snapshot.Attributes.Passe * 0.65
                    + player.Snapshot.Attributes.Velocidade * 0.35;
                return weight * Math.Max(10.0, ovr);
            });

        var conductor = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.CA => 3.6,
                    PlayerPosition.PON => 3.8 * GetWingerFinishWeightMultiplier(player),
                    PlayerPosition.MEI => 1.4,
                    _ => 0.25
                };
                var ovr = player.Snapshot.Attributes.Velocidade * 0.55
                    + player.Snapshot.Attributes.Finalizacao * 0.45;
                return weight * Math.Max(10.0, ovr);
            },
            excludePlayerId: initiator.Snapshot.PlayerId);

        // Conductor pace is measured from 68: Velocidade 80 adds 12 × 0.4 = 4.8 rating points
        // before the sector gap.
        var ratingDifference = (conductor.Snapshot.Attributes.Velocidade - 68.0) * 0.4
            + (attackerRatings.Attack - defenderRatings.DefenseVsThroughBallAndCounter) * 0.65;

        var shotProbability = Math.Clamp(
            _balance.CounterAttackShotCreationBaseChance + ratingDifference * _balance.RatingDiffCreationSlope,
            0.25,
            0.92);

        if (!_rngResolution.NextBool(shotProbability))
        {
            return;
        }

        var defenderGoalkeeper = defender.GetActiveGoalkeeper();
        var goalkeeperOneOnOne = CalculateGoalkeeperOneOnOneRating(defenderGoalkeeper);

        var conductorChutesOnTarget = conductor.Snapshot.Attributes.Finalizacao * 0.5
            + conductor.Snapshot.Attributes.Velocidade * 0.3
            + conductor.Snapshot.Attributes.Tecnica * 0.2;

        // Counters convert on the conductor's own finishing blend against the keeper's one-on-one
        // rating, capped at 0.65.
        var conversionProbability = Math.Clamp(
            _balance.CounterAttackGoalBaseConversion
                + (conductorChutesOnTarget - goalkeeperOneOnOne) * _balance.RatingDiffConversionSlope
                + (attackerRatings.Attack - defenderRatings.DefenseVsThroughBallAndCounter)
                    * (_balance.SectorDiffConversionSlope * 1.15),
            0.05,
            0.65);

        ResolveShotOutcome(
            attacker,
            defender,
            conductor,
            initiator.Snapshot.PlayerId == conductor.Snapshot.PlayerId ? null : initiator,
            defenderGoalkeeper,
            GoalOrigin.CounterAttack,
            conversionProbability,
            0.54,
            isBigChance: true,
            null);
    }

    private void ResolveLongShotPlay(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // Long shots favour MEI and VOL, rated on the mean of Finalizacao, Tecnica and Forca.
        var shooter = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.MEI => 3.5,
                    PlayerPosition.VOL => 2.4,
                    PlayerPosition.PON => 2.2 * GetWingerFinishWeightMultiplier(player),
                    PlayerPosition.CA => 1.4,
                    PlayerPosition.LD or PlayerPosition.LE => 0.8,
                    _ => 0.2
                };
                var ovr = (player.Snapshot.Attributes.Finalizacao
                    + player.Snapshot.Attributes.Tecnica
                    + player.Snapshot.Attributes.Forca) / 3.0;
                return weight * Math.Max(10.0, ovr);
            });

        RuntimePlayerState? assister = null;
        // Only 60% of long shots draw an assister at all. This extra draw is always consumed from
        // _rngResolution, even when no assister results.
        if (_rngResolution.NextBool(0.6))
        {
            var candidate = PickWeightedPlayer(
                attacker,
                _rngResolution,
                player =>
                {
                    var weight = player.SlotPosition switch
                    {
                        PlayerPosition.MEI => 2.5,
                        PlayerPosition.VOL => 2.0,
                        PlayerPosition.CA => 1.8,
                        PlayerPosition.PON => 1.8 * GetWingerAssistWeightMultiplier(player),
                        PlayerPosition.LD or PlayerPosition.LE => 1.2,
                        _ => 0.4
                    };
                    return weight * Math.Max(10.0, player.Snapshot.Attributes.Passe);
                },
                excludePlayerId: shooter.Snapshot.PlayerId);

            // The exclusion can fall back to the shooter himself when he is the only candidate, so
            // this check keeps a player from assisting his own goal.
            if (candidate.Snapshot.PlayerId != shooter.Snapshot.PlayerId)
            {
                assister = candidate;
            }
        }

        var goalkeeper = defender.GetActiveGoalkeeper();
        var keeperReach = CalculateGoalkeeperShotStoppingWithReach(goalkeeper, defenderRatings.Goalkeeper);
        var shooterQuality = (shooter.Snapshot.Attributes.Finalizacao
            + shooter.Snapshot.Attributes.Tecnica
            + shooter.Snapshot.Attributes.Forca) / 3.0;

        // Both difference terms are damped (0.75× and 0.7× slopes), and conversion stays in
        // 0.02..0.3, so long shots rarely score.
        var conversionProbability = Math.Clamp(
            _balance.LongShotGoalBaseConversion
                + (shooterQuality - keeperReach) * (_balance.RatingDiffConversionSlope * 0.75)
                + (attackerRatings.Attack - defenderRatings.Defense)
                    * (_balance.SectorDiffConversionSlope * 0.7),
            0.02,
            0.3);

        ResolveShotOutcome(
            attacker,
            defender,
            shooter,
            assister,
            goalkeeper,
            GoalOrigin.LongShot,
            conversionProbability,
            0.42,
            isBigChance: false,
            null);
    }

    /// <summary>
    /// Resolve o erro de saída de bola do defensor: quem erra é sorteado pelo
    /// passe fraco e pelo cansaço, o atacante que rouba a bola finaliza cara a
    /// cara com o goleiro e, se o gol sair, o erro é creditado ao defensor em
    /// BuildupErrorsLeadingToGoal.
    /// </summary>
    private void ResolveBuildupErrorSteal(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // The error maker comes from the defending team and may be the goalkeeper. For a ZAG with
        // Passe 60 and energy 40, the weight is 3.5 × 50 × 1.1 = 192.5.
        var erringPlayer = PickWeightedPlayer(
            defender,
            _rngResolution,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.ZAG => 3.5,
                    PlayerPosition.LD or PlayerPosition.LE => 2.4,
                    PlayerPosition.VOL => 2.2,
                    PlayerPosition.MEI => 0.6,
                    PlayerPosition.GOL => 0.4,
                    _ => 0.1
                };
                // Passe is inverted (110 − Passe, minimum 10), and fatigue rises as energy falls,
                // never below 0.8.
                var weakPasse = Math.Max(10.0, 110.0 - player.Snapshot.Attributes.Passe);
                var fatigue = Math.Max(0.8, 1.5 - player.CurrentEnergy / 100.0);
                return weight * weakPasse * fatigue;
            },
            includeGoalkeeper: true);

        var finisher = PickWeightedPlayer(
            attacker,
            _rngResolution,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.CA => 4.0,
                    PlayerPosition.PON => 3.5,
                    PlayerPosition.MEI => 1.8,
                    _ => 0.25
                };
                var ovr = (player.Snapshot.Attributes.Velocidade + player.Snapshot.Attributes.Finalizacao) * 0.5;
                return weight * Math.Max(10.0, ovr);
            });

        // The steal event is logged before the shot, so it comes first in the event list even if
        // the chance is missed.
        EmitEvent(
            attacker.Side,
            MatchEventType.PossessionErrorSteal,
            GoalOrigin.PossessionErrorSteal,
            finisher.Snapshot.PlayerId,
            erringPlayer.Snapshot.PlayerId,
            _narrator.BuildupErrorSteal(finisher.Snapshot.Name, erringPlayer.Snapshot.Name));

        var goalkeeper = defender.GetActiveGoalkeeper();
        var goalkeeperOneOnOne = CalculateGoalkeeperOneOnOneRating(goalkeeper);
        var finisherQuality = finisher.Snapshot.Attributes.Finalizacao * 0.55
            + finisher.Snapshot.Attributes.Velocidade * 0.25
            + finisher.Snapshot.Attributes.Tecnica * 0.2;

        // Reuses the through-ball base plus a build-up bonus. The range 0.12..0.78 makes it the
        // most dangerous open-play chance.
        var conversion = Math.Clamp(
            _balance.ThroughBallGoalBaseConversion
                + _balance.BuildupErrorConversionBonus
                + (finisherQuality - goalkeeperOneOnOne) * _balance.RatingDiffConversionSlope
                + (attackerRatings.Attack - defenderRatings.Defense)
                    * (_balance.SectorDiffConversionSlope * 0.8),
            0.12,
            0.78);

        // Passing the erring defender lets a goal add to his BuildupErrorsLeadingToGoal; there is
        // never an assister.
        ResolveShotOutcome(
            attacker,
            defender,
            finisher,
            assister: null,
            goalkeeper,
            GoalOrigin.PossessionErrorSteal,
            conversion,
            0.62,
            isBigChance: true,
            erringDefender: erringPlayer);
    }

    /// <summary>
    /// Falta comum, falta de lateral (cobrança indireta), falta direta ou pênalti,
    /// mantendo a falta como evento visível que pode gerar cartões amarelos e
    /// vermelhos antes da cobrança.
    /// </summary>
    private void ResolveFoulAndDiscipline(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // The fouler is weighted by position and tiredness. At energy 40 the multiplier is 1 +
        // 40/160 = 1.25, and at 80 or above it is 1.
        var fouler = PickWeightedPlayer(
            defender,
            _rngDiscipline,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.VOL => 3.2,
                    PlayerPosition.ZAG => 2.8,
                    PlayerPosition.LD or PlayerPosition.LE => 2.2,
                    PlayerPosition.MEI => 1.4,
                    PlayerPosition.PON => 0.8,
                    PlayerPosition.CA => 0.6,
                    _ => 0.1
                };
                var fatigueMultiplier = 1.0 + Math.Max(0.0, (80.0 - player.CurrentEnergy) / 160.0);
                return weight * fatigueMultiplier;
            });

        var beneficiary = PickWeightedPlayer(
            attacker,
            _rngDiscipline,
            player =>
            {
                var weight = player.SlotPosition switch
                {
                    PlayerPosition.PON => 3.0,
                    PlayerPosition.CA => 2.8,
                    PlayerPosition.MEI => 2.5,
                    PlayerPosition.LD or PlayerPosition.LE => 1.2,
                    _ => 0.5
                };
                var ovr = (player.Snapshot.Attributes.Velocidade + player.Snapshot.Attributes.Tecnica) * 0.5;
                return weight * Math.Max(10.0, ovr);
            });

        // Every foul increments the defender's foul count, whatever kind of foul is drawn.
        defender.Fouls++;

        var foulWeightMidfield = _balance.FoulMidfieldWeight;
        var foulWeightFullBack = _balance.FoulLateralWeight;
        var foulWeightDirectFreeKickSetup = _balance.FoulDirectFreeKickWeight;
        var foulWeightPenaltySetup = _balance.FoulPenaltyWeight;
        var foulTotal = foulWeightMidfield + foulWeightFullBack + foulWeightDirectFreeKickSetup + foulWeightPenaltySetup;
        // One draw splits the foul into midfield, lateral, direct free kick or penalty by
        // cumulative weights. The flags below are mutually exclusive and penalty is the remainder.
        var foulRoll = _rngDiscipline.NextDouble() * foulTotal;

        var isMidfieldFoul = foulRoll < foulWeightMidfield;
        var isFullBackFoul = !isMidfieldFoul && foulRoll < foulWeightMidfield + foulWeightFullBack;
        var isDirectFreeKickSetup = !isMidfieldFoul && !isFullBackFoul
            && foulRoll < foulWeightMidfield + foulWeightFullBack + foulWeightDirectFreeKickSetup;
        var isPenaltySetup = !isMidfieldFoul && !isFullBackFoul && !isDirectFreeKickSetup;

        // The penalty or free-kick setup event is emitted before any card, so the event order is
        // setup, card, then kick.
        if (isPenaltySetup)
        {
            attacker.PenaltiesAwarded++;
            EmitEvent(
                attacker.Side,
                MatchEventType.PenaltyAwarded,
                GoalOrigin.Penalty,
                beneficiary.Snapshot.PlayerId,
                fouler.Snapshot.PlayerId,
                _narrator.PenaltyAwarded(attacker.Setup.ClubName, beneficiary.Snapshot.Name, fouler.Snapshot.Name));
        }
        else if (isDirectFreeKickSetup)
        {
            var directTaker = ResolveFreeKickTaker(attacker);
            EmitEvent(
                attacker.Side,
                MatchEventType.DirectFreeKick,
                GoalOrigin.DirectFreeKick,
                directTaker.Snapshot.PlayerId,
                fouler.Snapshot.PlayerId,
                _narrator.DirectFreeKickSetup(directTaker.Snapshot.Name, attacker.Setup.ClubName));
        }
        else
        {
            // Ordinary and lateral fouls are credited to the defending side, with the fouler as
            // primary player.
            EmitEvent(
                defender.Side,
                MatchEventType.Foul,
                isFullBackFoul ? GoalOrigin.FullBackFoul : GoalOrigin.None,
                fouler.Snapshot.PlayerId,
                beneficiary.Snapshot.PlayerId,
                _narrator.Foul(fouler.Snapshot.Name, beneficiary.Snapshot.Name, isFullBackFoul));
        }

        // Straight reds are allowed only while the fouler's team has more than 7 active players.
        var isDirectRedEligible = defender.GetActivePlayers().Count > 7;
        // More serious setups raise card odds: a penalty foul multiplies both card chances by
        // 1.35, a direct free kick by 1.15.
        var setupSeverity = isPenaltySetup
            ? 1.35
            : (isDirectFreeKickSetup ? 1.15 : 1.0);

        var directRedProbability = isDirectRedEligible
            ? Math.Clamp(_balance.DirectRedCardBaseProbability * defenderRatings.CardRateMultiplier * setupSeverity, 0.0, 0.25)
            : 0.0;

        // A player already on a yellow gets the balance multiplier applied to his yellow chance.
        var secondYellowMultiplier = fouler.YellowCards > 0
            ? _balance.SecondYellowCardProbabilityMultiplier
            : 1.0;

        var yellowProbability = Math.Clamp(_balance.YellowCardBaseProbability * defenderRatings.CardRateMultiplier * setupSeverity * secondYellowMultiplier, 0.0, 0.85);

        // One roll decides the card. With red 0.02 and yellow 0.2, a roll below 0.02 is red, below
        // 0.22 yellow, and otherwise nothing.
        var cardRoll = _rngDiscipline.NextDouble();
        if (cardRoll < directRedProbability)
        {
            fouler.RedCard = true;
            fouler.IsSentOff = true;
            defender.RedCards++;

            EmitEvent(
                defender.Side,
                MatchEventType.DirectRedCard,
                GoalOrigin.None,
                fouler.Snapshot.PlayerId,
                beneficiary.Snapshot.PlayerId,
                _narrator.DirectRedCard(fouler.Snapshot.Name, defender.Setup.ClubName));
        }
        else if (cardRoll < directRedProbability + yellowProbability && (fouler.YellowCards == 0 || isDirectRedEligible))
        {
            fouler.YellowCards++;
            defender.YellowCards++;

            // A second yellow both sends off and adds a red, and the event shows the combined card
            // rather than a separate yellow.
            if (fouler.YellowCards >= 2)
            {
                fouler.RedCard = true;
                fouler.IsSentOff = true;
                defender.RedCards++;

                EmitEvent(
                    defender.Side,
                    MatchEventType.SecondYellowRedCard,
                    GoalOrigin.None,
                    fouler.Snapshot.PlayerId,
                    beneficiary.Snapshot.PlayerId,
                    _narrator.SecondYellowRedCard(fouler.Snapshot.Name, defender.Setup.ClubName));
            }
            else
            {
                EmitEvent(
                    defender.Side,
                    MatchEventType.YellowCard,
                    GoalOrigin.None,
                    fouler.Snapshot.PlayerId,
                    beneficiary.Snapshot.PlayerId,
                    _narrator.YellowCard(fouler.Snapshot.Name, defender.Setup.ClubName));
            }
        }

        // The set piece follows the discipline outcome, so a fouler sent off is already inactive
        // when the kick is taken.
        if (isPenaltySetup)
        {
            ResolvePenaltyKick(attacker, defender, defenderRatings);
            return;
        }

        if (isDirectFreeKickSetup)
        {
            ResolveDirectFreeKickShot(attacker, defender, defenderRatings);
            return;
        }

        if (isFullBackFoul)
        {
            // Falta de lateral: a cobrança é uma falta indireta na área,
            // resolvida com o mesmo caminho de chance aérea usado por
            // cruzamentos e escanteios.
            var indirectTaker = ResolveFreeKickTaker(attacker);
            // The lateral free kick target excludes the taker, who is found again by the same
            // deterministic routine used when the foul was logged.
            var indirectTarget = PickAerialTarget(attacker, excludePlayerId: indirectTaker.Snapshot.PlayerId);

            ResolveAerialDelivery(
                attacker,
                defender,
                attackerRatings,
                defenderRatings,
                indirectTaker,
                indirectTarget,
                GoalOrigin.IndirectFreeKickHeader,
                _balance.IndirectFreeKickShotCreationBaseChance,
                _balance.IndirectFreeKickGoalBaseConversion,
                isSetPiece: true);
        }
    }

    /// <summary>
    /// Falta direta cobrada pelo cobrador designado (ou o melhor disponível) e
    /// resolvida em gol, defesa ou bola para fora.
    /// </summary>
    private void ResolveDirectFreeKickShot(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings defenderRatings)
    {
        // The free-kick taker is chosen deterministically, and only the defender's roster changed
        // since the setup event, so it is the same player named there.
        var taker = ResolveFreeKickTaker(attacker);
        var goalkeeper = defender.GetActiveGoalkeeper();

        var shooterQuality = taker.Snapshot.Attributes.Tecnica * 0.55 + taker.Snapshot.Attributes.Finalizacao * 0.45;
        var keeperReach = CalculateGoalkeeperShotStoppingWithReach(goalkeeper, defenderRatings.Goalkeeper);

        // Only the taker-vs-keeper gap counts, at 0.8× slope, bounded to 0.03..0.35; there is no
        // sector term for dead balls.
        var conversionProbability = Math.Clamp(
            _balance.DirectFreeKickGoalBaseConversion + (shooterQuality - keeperReach) * (_balance.RatingDiffConversionSlope * 0.8),
            0.03,
            0.35);

        ResolveShotOutcome(
            attacker,
            defender,
            taker,
            assister: null,
            goalkeeper,
            GoalOrigin.DirectFreeKick,
            conversionProbability,
            0.45,
            isBigChance: false,
            null);
    }

    /// <summary>
    /// Pênalti dedicado: duelo entre cobrador e goleiro com probabilidades próprias
    /// de gol, defesa (com possível rebote), trave ou bola para fora.
    /// </summary>
    private void ResolvePenaltyKick(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings defenderRatings)
    {
        var taker = ResolvePenaltyTaker(attacker);
        var goalkeeper = defender.GetActiveGoalkeeper();

        // The three thresholds are consecutive probability widths, not cumulative edges, and the
        // roll below subtracts each in turn.
        var probabilities = ComputePenaltyProbabilities(taker, goalkeeper, defenderRatings.Goalkeeper);
        var goalThreshold = probabilities.Goal;
        var saveThreshold = probabilities.Save;
        var woodworkThreshold = probabilities.Woodwork;

        // The kick counts as a shot and a big chance whatever the outcome, and it is not scaled by
        // the post-goal conversion multiplier.
        attacker.Shots++;
        attacker.BigChances++;
        var kickRoll = _rngResolution.NextDouble();

        if (kickRoll < goalThreshold)
        {
            attacker.Goals++;
            goalkeeper.GoalsConceded++;
            attacker.PenaltiesScored++;
            attacker.ShotsOnTarget++;
            taker.Goals++;
            taker.ShotsOnTarget++;
            // A penalty goal still feeds the post-goal cooldown, like open-play goals.
            _postGoalCooldown.RegisterGoal();

            EmitEvent(
                attacker.Side,
                MatchEventType.PenaltyScored,
                GoalOrigin.Penalty,
                taker.Snapshot.PlayerId,
                goalkeeper.Snapshot.PlayerId,
                _narrator.PenaltyScored(attacker.Setup.ClubName, defender.Setup.ClubName, taker.Snapshot.Name, isShootout: false));
            return;
        }

        kickRoll -= goalThreshold;
        if (kickRoll < saveThreshold)
        {
            attacker.ShotsOnTarget++;
            taker.ShotsOnTarget++;
            taker.PenaltiesMissed++;
            defender.Saves++;
            goalkeeper.Saves++;
            goalkeeper.PenaltiesSaved++;

            EmitEvent(
                defender.Side,
                MatchEventType.PenaltySaved,
                GoalOrigin.Penalty,
                goalkeeper.Snapshot.PlayerId,
                taker.Snapshot.PlayerId,
                _narrator.PenaltySaved(goalkeeper.Snapshot.Name, taker.Snapshot.Name, isShootout: false));

            // After a save, a rebound goal is a single draw with no new conversion roll. The
            // rebound adds a second shot and goal, and the miss stays on the taker's record.
            if (_rngResolution.NextBool(_balance.PenaltyReboundGoalProbability))
            {
                // 55% of rebounds fall to the taker himself; otherwise another attacker is drawn,
                // excluding him.
                var reboundChance = _rngResolution.NextBool(0.55);
                var reboundFinisher = reboundChance
                    ? taker
                    : PickWeightedPlayer(
                        attacker,
                        _rngResolution,
                        player =>
                        {
                            var weight = player.SlotPosition switch
                            {
                                PlayerPosition.CA => 4.0,
                                PlayerPosition.PON => 3.0,
                                PlayerPosition.MEI => 2.0,
                                _ => 0.4
                            };
                            var ovr = player.Snapshot.Attributes.Velocidade + player.Snapshot.Attributes.Finalizacao;
                            return weight * Math.Max(10.0, ovr);
                        },
                        excludePlayerId: taker.Snapshot.PlayerId);

                attacker.Goals++;
                goalkeeper.GoalsConceded++;
                attacker.Shots++;
                attacker.ShotsOnTarget++;
                reboundFinisher.Goals++;
                reboundFinisher.ShotsOnTarget++;
                _postGoalCooldown.RegisterGoal();

                EmitEvent(
                    attacker.Side,
                    MatchEventType.PenaltyScored,
                    GoalOrigin.PenaltyRebound,
                    reboundFinisher.Snapshot.PlayerId,
                    reboundFinisher.Snapshot.PlayerId != taker.Snapshot.PlayerId ? taker.Snapshot.PlayerId : null,
                    _narrator.PenaltyReboundGoal(attacker.Setup.ClubName, defender.Setup.ClubName, reboundFinisher.Snapshot.Name));
            }

            return;
        }

        kickRoll -= saveThreshold;
        // Woodwork and outright misses both count as a missed penalty for the taker, but neither
        // is a shot on target.
        taker.PenaltiesMissed++;

        if (kickRoll < woodworkThreshold)
        {
            EmitEvent(
                attacker.Side,
                MatchEventType.PenaltyWoodwork,
                GoalOrigin.Penalty,
                taker.Snapshot.PlayerId,
                null,
                _narrator.PenaltyWoodwork(taker.Snapshot.Name));
            return;
        }

        EmitEvent(
            attacker.Side,
            MatchEventType.PenaltyMissed,
            GoalOrigin.Penalty,
            taker.Snapshot.PlayerId,
            null,
            _narrator.PenaltyMissed(taker.Snapshot.Name));
    }

    private (double Goal, double Save, double Woodwork, double Miss) ComputePenaltyProbabilities(
        RuntimePlayerState taker,
        RuntimePlayerState goalkeeper,
        double goalkeeperEffectiveRating)
    {
        // The taker's rating blends Finalizacao, Tecnica and Morale. The same formula orders the
        // shootout list.
        var takerOverall = 0.5 * taker.Snapshot.Attributes.Finalizacao
            + 0.35 * taker.Snapshot.Attributes.Tecnica
            + 0.15 * taker.Morale;

        var keeperReach = CalculateGoalkeeperShotStoppingWithReach(goalkeeper, goalkeeperEffectiveRating);
        var ratingDifference = takerOverall - keeperReach;

        // The goal chance moves 0.0032 per rating point from the base and is bounded to 0.55..0.9.
        var goalThreshold = Math.Clamp(
            _balance.PenaltyGoalBaseRate + ratingDifference * 0.0032,
            0.55,
            0.9);

        var missTotal = _balance.PenaltySaveBaseRate + _balance.PenaltyWoodworkBaseRate + _balance.PenaltyMissBaseRate;
        // Because the goal chance is at most 0.9, the non-goal share is at least 0.1, so the 0.01
        // floor never takes effect here.
        var missFraction = Math.Max(0.01, 1.0 - goalThreshold);

        // The save share of non-goals starts from the save base rate's share of all non-goal
        // rates, then moves against the taker.
        var saveThreshold = Math.Clamp(
            _balance.PenaltySaveBaseRate / missTotal - ratingDifference * 0.0025,
            0.35,
            0.75);

        // With goal 0.75, the non-goal share is 0.25. A save share of 0.5 gives 0.125. If woodwork
        // takes a quarter of the rest, woodwork is 0.03125 and miss 0.09375; the four sum to 1.
        var saveEventProb = missFraction * saveThreshold;
        var woodworkShare = _balance.PenaltyWoodworkBaseRate / (_balance.PenaltyWoodworkBaseRate + _balance.PenaltyMissBaseRate);
        var remainingAfterSave = missFraction - saveEventProb;
        var woodworkThreshold = remainingAfterSave * woodworkShare;
        var missThreshold = remainingAfterSave - woodworkThreshold;

        return (goalThreshold, saveEventProb, woodworkThreshold, missThreshold);
    }

    /// <summary>
    /// Escanteio: o cobrador levanta a bola na área para um alvo aéreo e a
    /// jogada segue o mesmo caminho de chance aérea dos cruzamentos.
    /// </summary>
    private void ResolveCorner(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        EffectiveTeamRatings attackerRatings,
        EffectiveTeamRatings defenderRatings)
    {
        // A corner is counted as soon as it is drawn, before any delivery outcome.
        attacker.Corners++;

        var taker = ResolveCornerTaker(attacker);
        EmitEvent(attacker.Side, MatchEventType.Corner, GoalOrigin.Corner, taker.Snapshot.PlayerId, null, _narrator.CornerSetup(taker.Snapshot.Name, attacker.Setup.ClubName));

        // Corners use the set-piece aerial target pool, weighted toward CA and ZAG, excluding the
        // taker.
        var target = PickAerialTarget(attacker, excludePlayerId: taker.Snapshot.PlayerId);
        ResolveAerialDelivery(
            attacker,
            defender,
            attackerRatings,
            defenderRatings,
            taker,
            target,
            GoalOrigin.CornerHeader,
            _balance.CornerShotCreationBaseChance,
            _balance.CornerGoalBaseConversion,
            isSetPiece: true);
    }

    /// <summary>
    /// Lesão: sorteia um jogador ativo ainda sem lesão (jogadores cansados têm
    /// risco maior, goleiros menor), define gravidade e rodadas de afastamento
    /// e, para times controlados pela IA, tenta substituí-lo.
    /// </summary>
    private void ResolveInjury(
        RuntimeTeamState attacker,
        RuntimeTeamState defender)
    {
        var candidates = new List<RuntimePlayerState>(22);
        // Candidates come from both teams, attacker first; players already injured cannot be
        // injured again in this match.
        candidates.AddRange(attacker.GetActivePlayers().Where(player => player.InjurySeverity == InjurySeverity.None && player.InjuryRounds == 0));
        candidates.AddRange(defender.GetActivePlayers().Where(player => player.InjurySeverity == InjurySeverity.None && player.InjuryRounds == 0));
        // If nobody qualifies, the event vanishes with no draw taken from the injury stream.
        if (candidates.Count == 0)
        {
            return;
        }

        var total = 0.0;
        var weights = new double[candidates.Count];
        for (var i = 0; i < candidates.Count; i++)
        {
            var candidate = candidates[i];
            // Goalkeepers start at 0.25. Energy below the low threshold triples and a half (×3.5),
            // and below 55 it is ×1.6. A tired outfielder weighs 3.5, 14 times a fresh keeper.
            var weight = candidate.SlotPosition == PlayerPosition.GOL ? 0.25 : 1.0;
            if (candidate.CurrentEnergy < _balance.InjuryLowEnergyThreshold)
            {
                weight *= 3.5;
            }
            else if (candidate.CurrentEnergy < 55.0)
            {
                weight *= 1.6;
            }

            weights[i] = weight;
            total += weight;
        }

        var roll = _rngInjury.NextDouble() * total;
        // Defaulting to the last candidate covers a roll that survives every subtraction through
        // floating-point remainder.
        var injured = candidates[^1];
        for (var i = 0; i < candidates.Count; i++)
        {
            if (roll < weights[i])
            {
                injured = candidates[i];
                break;
            }

            roll -= weights[i];
        }

        var severityRoll = _rngInjury.NextDouble();
        InjurySeverity severity;
        int rounds;
        // The severity roll is read against cumulative light and medium shares; anything above is
        // severe.
        if (severityRoll < _balance.InjuryLightShare)
        {
            severity = InjurySeverity.Light;
            rounds = _rngInjury.NextIntInclusive(_balance.InjuryLightMinRounds, _balance.InjuryLightMaxRounds);
            // A light injury costs 15 energy, while medium and severe cap energy at 25 and 10, so
            // a fresh player drops straight to that cap.
            injured.CurrentEnergy = Math.Max(0.0, injured.CurrentEnergy - 15.0);
        }
        else if (severityRoll < _balance.InjuryLightShare + _balance.InjuryMediumShare)
        {
            severity = InjurySeverity.Medium;
            rounds = _rngInjury.NextIntInclusive(_balance.InjuryMediumMinRounds, _balance.InjuryMediumMaxRounds);
            injured.CurrentEnergy = Math.Min(injured.CurrentEnergy, 25.0);
        }
        else
        {
            severity = InjurySeverity.Severe;
            rounds = _rngInjury.NextIntInclusive(_balance.InjurySevereMinRounds, _balance.InjurySevereMaxRounds);
            injured.CurrentEnergy = Math.Min(injured.CurrentEnergy, 10.0);
        }

        // Severity and rounds only ever rise. Since candidates start uninjured, the first injury
        // always sets both.
        if (severity > injured.InjurySeverity)
        {
            injured.InjurySeverity = severity;
        }

        injured.InjuryRounds = Math.Max(injured.InjuryRounds, rounds);

        var team = GetTeam(injured.Side);
        EmitEvent(
            injured.Side,
            MatchEventType.Injury,
            GoalOrigin.None,
            injured.Snapshot.PlayerId,
            null,
            _narrator.Injury(injured.Snapshot.Name, team.Setup.ClubName, severity, rounds));

        // Only teams not controlled by a player get an automatic substitute; managed teams must
        // send a command.
        if (!team.Setup.IsPlayerControlled)
        {
            ApplyAiInjurySubstitution(team, injured);
        }
    }

    /// <summary>
    /// Substituição automática da IA após lesão: escolhe o reserva saudável mais
    /// adequado ao posto do lesionado (fator posicional, depois desempenho efetivo,
    /// depois menor id).
    /// </summary>
    private void ApplyAiInjurySubstitution(
        RuntimeTeamState team,
        RuntimePlayerState injured)
    {
        // Nothing happens when the limit is used or the bench is empty; the injured player simply
        // stays on.
        if (team.SubstitutionsUsed >= 5 || team.Bench.Count == 0)
        {
            return;
        }

        RuntimePlayerState? best = null;
        var bestPositionFactor = double.NegativeInfinity;
        var bestPerformance = double.NegativeInfinity;
        foreach (var candidate in team.Bench)
        {
            // Injured substitutes are skipped, so the replacement is always fit.
            if (candidate.InjurySeverity != InjurySeverity.None || candidate.InjuryRounds > 0)
            {
                continue;
            }

            var positionFactor = PlayerPerformanceCalculator.CalculatePositionFactor(
                candidate.Snapshot.PrimaryPosition,
                candidate.Snapshot.SecondaryPosition,
                injured.SlotPosition,
                _balance);
            var performance = PlayerPerformanceCalculator.CalculateEffectivePerformance(
                candidate.Snapshot,
                injured.SlotPosition,
                candidate.CurrentEnergy,
                candidate.Morale,
                _balance);

            var factorCompare = positionFactor.CompareTo(bestPositionFactor);
            var performanceCompare = performance.CompareTo(bestPerformance);
            // The first eligible player becomes best. Later ones win on a higher position factor,
            // then higher performance, then lower id, so equal candidates resolve the same way
            // every run.
            if (best is null
                || factorCompare > 0
                || (factorCompare == 0 && (performanceCompare > 0 || (performanceCompare == 0 && candidate.Snapshot.PlayerId < best.Snapshot.PlayerId))))
            {
                best = candidate;
                bestPositionFactor = positionFactor;
                bestPerformance = performance;
            }
        }

        if (best is null)
        {
            return;
        }

        // The payload pins the injured player's slot, so the flank rule keeps his exact flank for
        // the newcomer.
        ApplySubstitution(team, new SubstitutionPayload(injured.Snapshot.PlayerId, best.Snapshot.PlayerId, injured.SlotPosition));
    }

    /// <summary>
    /// Resolve a finalização de uma jogada aberta ou de bola parada.
    /// Aplica o multiplicador pós-gol de eficiência, registra o evento de
    /// gol/defesa/trave/bola para fora e credita ao defensor que errou a saída
    /// o gol sofrido, quando aplicável.
    /// </summary>
    private void ResolveShotOutcome(
        RuntimeTeamState attacker,
        RuntimeTeamState defender,
        RuntimePlayerState shooter,
        RuntimePlayerState? assister,
        RuntimePlayerState goalkeeper,
        GoalOrigin origin,
        double goalChance,
        double onTargetWhenNotGoalChance,
        bool isBigChance,
        RuntimePlayerState? erringDefender)
    {
        // Every resolved finish counts as a shot before any roll, including those that end off
        // target.
        attacker.Shots++;
        if (isBigChance)
        {
            attacker.BigChances++;
        }

        // The post-goal multiplier scales conversion here only; penalties and shootouts bypass it.
        var adjustedGoalChance = Math.Clamp(
            goalChance * _postGoalCooldown.GetGoalConversionMultiplier(_balance),
            0.0,
            1.0);

        // At most three _rngResolution draws follow: goal, then on target, then woodwork. Each
        // later draw happens only if the previous one fails.
        if (_rngResolution.NextDouble() < adjustedGoalChance)
        {
            attacker.Goals++;
            goalkeeper.GoalsConceded++;
            attacker.ShotsOnTarget++;
            shooter.Goals++;
            shooter.ShotsOnTarget++;
            // The self-assist check repeats the callers' filter, so no path credits a shooter with
            // his own assist.
            if (assister is not null && assister.Snapshot.PlayerId != shooter.Snapshot.PlayerId)
            {
                assister.Assists++;
            }

            if (erringDefender is not null)
            {
                erringDefender.BuildupErrorsLeadingToGoal++;
            }

            _postGoalCooldown.RegisterGoal();

            EmitEvent(
                attacker.Side,
                MatchEventType.Goal,
                origin,
                shooter.Snapshot.PlayerId,
                assister?.Snapshot.PlayerId,
                _narrator.Goal(origin, attacker.Setup.ClubName, defender.Setup.ClubName, shooter.Snapshot.Name, assister?.Snapshot.Name));
            return;
        }

        // The on-target share applies only to non-goals, so a 0.3 goal chance with 0.48 on target
        // gives about 0.34 saves overall.
        if (_rngResolution.NextDouble() < onTargetWhenNotGoalChance)
        {
            attacker.ShotsOnTarget++;
            shooter.ShotsOnTarget++;
            defender.Saves++;
            goalkeeper.Saves++;

            // Defesa é difícil quando a chance é clara ou quando a finalização
            // tinha pelo menos 0,16 de probabilidade de gol.
            var isHardSave = isBigChance || goalChance >= 0.16;
            if (isHardSave)
            {
                goalkeeper.HardSaves++;
            }

            EmitEvent(
                defender.Side,
                MatchEventType.Save,
                origin,
                goalkeeper.Snapshot.PlayerId,
                shooter.Snapshot.PlayerId,
                _narrator.Save(goalkeeper.Snapshot.Name, shooter.Snapshot.Name, origin, isHardSave));
        }
        else if (_rngResolution.NextBool(_balance.ShotWoodworkChanceOnMiss))
        {
            EmitEvent(
                attacker.Side,
                MatchEventType.ShotWoodwork,
                origin,
                shooter.Snapshot.PlayerId,
                assister?.Snapshot.PlayerId,
                _narrator.Woodwork(shooter.Snapshot.Name, origin));
        }
        else
        {
            EmitEvent(
                attacker.Side,
                MatchEventType.ShotOffTarget,
                origin,
                shooter.Snapshot.PlayerId,
                assister?.Snapshot.PlayerId,
                _narrator.ShotOffTarget(shooter.Snapshot.Name, origin));
        }
    }

    private void ResolvePenaltyShootout()
    {
        // Shootout lists and goalkeepers are fixed at the start from the final active lineup.
        var homeOrder = BuildShootoutOrder(_home);
        var awayOrder = BuildShootoutOrder(_away);
        var homeGoalkeeper = _home.GetActiveGoalkeeper();
        var awayGoalkeeper = _away.GetActiveGoalkeeper();

        // Ratings are rebuilt once without random draws, so the keepers' sector ratings reflect
        // end-of-match energy.
        var (homeApplied, awayApplied) = EvaluateCurrentRatings();
        var homeGoalkeeperRating = homeApplied.Goalkeeper;
        var awayGoalkeeperRating = awayApplied.Goalkeeper;

        var homeScored = 0;
        var awayScored = 0;

        for (var round = 0; round < 5; round++)
        {
            // Takers cycle with modulo, so a side with fewer than five active players repeats its
            // order from the top.
            var homeTaker = homeOrder[round % homeOrder.Count];
            if (ExecuteShootoutKick(_home, homeTaker, awayGoalkeeper, awayGoalkeeperRating))
            {
                homeScored++;
            }

            // After the home kick in round r, home has 4−r kicks left and away 5−r. Home 3, away 0
            // after three rounds is not yet decided, since away still has 3 left.
            var homeRemainingKicks = 4 - round;
            var awayRemainingKicks = 5 - round;
            if (homeScored > awayScored + awayRemainingKicks || awayScored > homeScored + homeRemainingKicks)
            {
                break;
            }

            var awayTaker = awayOrder[round % awayOrder.Count];
            if (ExecuteShootoutKick(_away, awayTaker, homeGoalkeeper, homeGoalkeeperRating))
            {
                awayScored++;
            }

            var awayRemainingAfterKick = 4 - round;
            // After the away kick both have 4−r left. In that example an away miss leaves 2 kicks,
            // so 3 > 0 + 2 ends it.
            if (homeScored > awayScored + awayRemainingAfterKick || awayScored > homeScored + homeRemainingKicks)
            {
                break;
            }
        }

        var sharedRound = 5;
        // Sudden death always plays full pairs and stops after the first pair that leaves the
        // scores unequal.
        while (homeScored == awayScored)
        {
            var homeTaker = homeOrder[sharedRound % homeOrder.Count];
            var awayTaker = awayOrder[sharedRound % awayOrder.Count];

            if (ExecuteShootoutKick(_home, homeTaker, awayGoalkeeper, awayGoalkeeperRating))
            {
                homeScored++;
            }

            if (ExecuteShootoutKick(_away, awayTaker, homeGoalkeeper, homeGoalkeeperRating))
            {
                awayScored++;
            }

            sharedRound++;
        }

        // The tallies are stored separately; the regulation goals and the per-player stats are not
        // changed by shootout kicks.
        HomePenaltyShootoutGoals = homeScored;
        AwayPenaltyShootoutGoals = awayScored;
    }

    /// <summary>
    /// Executa uma cobrança da disputa de pênaltis, com gol, defesa, trave ou
    /// batida para fora.
    /// </summary>
    private bool ExecuteShootoutKick(
        RuntimeTeamState kickingTeam,
        RuntimePlayerState taker,
        RuntimePlayerState goalkeeper,
        double goalkeeperEffectiveRating)
    {
        var probabilities = ComputePenaltyProbabilities(taker, goalkeeper, goalkeeperEffectiveRating);
        var goalThreshold = probabilities.Goal;
        var saveThreshold = probabilities.Save;
        var woodworkThreshold = probabilities.Woodwork;

        // Shootout kicks draw from their own stream and reuse the penalty split, without a rebound
        // branch.
        var roll = _rngShootout.NextDouble();
        if (roll < goalThreshold)
        {
            EmitEvent(
                kickingTeam.Side,
                MatchEventType.PenaltyScored,
                GoalOrigin.Penalty,
                taker.Snapshot.PlayerId,
                goalkeeper.Snapshot.PlayerId,
                _narrator.PenaltyScored(kickingTeam.Setup.ClubName, GetTeam(goalkeeper.Side).Setup.ClubName, taker.Snapshot.Name, isShootout: true));
            return true;
        }

        roll -= goalThreshold;
        if (roll < saveThreshold)
        {
            EmitEvent(
                goalkeeper.Side,
                MatchEventType.PenaltySaved,
                GoalOrigin.Penalty,
                goalkeeper.Snapshot.PlayerId,
                taker.Snapshot.PlayerId,
                _narrator.PenaltySaved(goalkeeper.Snapshot.Name, taker.Snapshot.Name, isShootout: true));
            return false;
        }

        roll -= saveThreshold;
        if (roll < woodworkThreshold)
        {
            EmitEvent(
                kickingTeam.Side,
                MatchEventType.PenaltyWoodwork,
                GoalOrigin.Penalty,
                taker.Snapshot.PlayerId,
                null,
                _narrator.PenaltyWoodwork(taker.Snapshot.Name));
            return false;
        }

        EmitEvent(
            kickingTeam.Side,
            MatchEventType.PenaltyMissed,
            GoalOrigin.Penalty,
            taker.Snapshot.PlayerId,
            null,
            _narrator.PenaltyMissed(taker.Snapshot.Name));
        return false;
    }

    private static List<RuntimePlayerState> BuildShootoutOrder(RuntimeTeamState team)
    {
        var activePlayers = team.GetActivePlayers();
        var designatedTakerId = team.Tactics.EffectiveSetPieceTakers.PenaltyTakerId;
        // The designated penalty taker goes first, goalkeepers last, then the rest by the penalty
        // blend (highest first) and ascending id for equal ratings.
        activePlayers.Sort((a, b) =>
        {
            var aDesignated = designatedTakerId.HasValue && a.Snapshot.PlayerId == designatedTakerId.Value;
            var bDesignated = designatedTakerId.HasValue && b.Snapshot.PlayerId == designatedTakerId.Value;
            if (aDesignated != bDesignated)
            {
                return aDesignated ? -1 : 1;
            }

            var aGoalkeeper = a.SlotPosition == PlayerPosition.GOL;
            var bGoalkeeper = b.SlotPosition == PlayerPosition.GOL;
            if (aGoalkeeper != bGoalkeeper)
            {
                return aGoalkeeper ? 1 : -1;
            }

            var aOvr = 0.5 * a.Snapshot.Attributes.Finalizacao
                + 0.35 * a.Snapshot.Attributes.Tecnica
                + 0.15 * a.Morale;
            var bOvr = 0.5 * b.Snapshot.Attributes.Finalizacao
                + 0.35 * b.Snapshot.Attributes.Tecnica
                + 0.15 * b.Morale;
            var comparison = bOvr.CompareTo(aOvr);
            return comparison == 0 ? a.Snapshot.PlayerId.CompareTo(b.Snapshot.PlayerId) : comparison;
        });
        return activePlayers;
    }

    /// <summary>
    /// Rating aéreo efetivo do goleiro: altura e atributo de goleiro × fator
    /// posicional × energia × moral.
    /// </summary>
    private double CalculateEffectiveGoalkeeperAerial(RuntimePlayerState goalkeeper)
    {
        var heightRating = PlayerPerformanceCalculator.CalculateGoalkeeperAerialRating(
            goalkeeper.Snapshot.HeightCm,
            goalkeeper.Snapshot.Attributes.Goleiro,
            _balance);
        var positionFactor = PlayerPerformanceCalculator.CalculatePositionFactor(
            goalkeeper.Snapshot.PrimaryPosition,
            goalkeeper.Snapshot.SecondaryPosition,
            PlayerPosition.GOL,
            _balance);
        var energyFactor = PlayerPerformanceCalculator.CalculateEnergyFactor(goalkeeper.CurrentEnergy, _balance);
        var moraleFactor = PlayerPerformanceCalculator.CalculateMoraleFactor(goalkeeper.Morale, _balance);
        // Every factor multiplies, so a tired or out-of-position keeper loses aerial rating
        // proportionally.
        return heightRating * positionFactor * energyFactor * moraleFactor;
    }

    /// <summary>
    /// OVR 1x1 do goleiro: goleiro, velocidade e altura normalizada, ponderados
    /// pelo fator posicional, energia e moral.
    /// </summary>
    private double CalculateGoalkeeperOneOnOneRating(RuntimePlayerState goalkeeper)
    {
        var normalizedHeight = PlayerPerformanceCalculator.CalculateNormalizedHeight(goalkeeper.Snapshot.HeightCm, _balance);
        // The one-on-one base weights Goleiro 65%, Velocidade 25% and normalized height 10%, then
        // the same three factors apply.
        var baseRating = 0.65 * goalkeeper.Snapshot.Attributes.Goleiro
            + 0.25 * goalkeeper.Snapshot.Attributes.Velocidade
            + 0.1 * normalizedHeight;
        var positionFactor = PlayerPerformanceCalculator.CalculatePositionFactor(
            goalkeeper.Snapshot.PrimaryPosition,
            goalkeeper.Snapshot.SecondaryPosition,
            PlayerPosition.GOL,
            _balance);
        var energyFactor = PlayerPerformanceCalculator.CalculateEnergyFactor(goalkeeper.CurrentEnergy, _balance);
        var moraleFactor = PlayerPerformanceCalculator.CalculateMoraleFactor(goalkeeper.Morale, _balance);
        return baseRating * positionFactor * energyFactor * moraleFactor;
    }

    /// <summary>
    /// Alcance do goleiro em finalizações: rating setorial (ou desempenho efetivo,
    /// na falta dele) ajustado pela altura normalizada em torno de 50.
    /// </summary>
    private double CalculateGoalkeeperShotStoppingWithReach(
        RuntimePlayerState goalkeeper,
        double sectorGoalkeeperRating)
    {
        // A non-positive sector rating falls back to the keeper's own effective performance, so
        // the reach never starts at zero.
        var baseGoalkeeperRating = sectorGoalkeeperRating > 0
            ? sectorGoalkeeperRating
            : PlayerPerformanceCalculator.CalculateEffectivePerformance(
                goalkeeper.Snapshot,
                PlayerPosition.GOL,
                goalkeeper.CurrentEnergy,
                goalkeeper.Morale,
                _balance);

        var normalizedHeight = PlayerPerformanceCalculator.CalculateNormalizedHeight(goalkeeper.Snapshot.HeightCm, _balance);
        // Height shifts reach around 50: with normalized height 60 and an impact factor of 0.2,
        // the reach gains 2 points. The result is bounded to 5..110.
        var heightOffset = (normalizedHeight - 50.0) * _balance.GoalkeeperReachImpactFactor;
        return Math.Clamp(baseGoalkeeperRating + heightOffset, 5.0, 110.0);
    }

    /// <summary>
    /// Cobrador designado da partida ou, na ausência dele em campo, o melhor
    /// jogador de linha disponível para a cobrança.
    /// </summary>
    private static RuntimePlayerState ResolvePenaltyTaker(
        RuntimeTeamState team)
    {
        // The designated taker is used only while active; otherwise the best active player by the
        // penalty blend takes it.
        var designated = team.FindActivePlayerById(team.Tactics.EffectiveSetPieceTakers.PenaltyTakerId);
        return designated ?? PickBestOutfieldPlayer(
            team,
            player => 0.5 * player.Snapshot.Attributes.Finalizacao
                + 0.35 * player.Snapshot.Attributes.Tecnica
                + 0.15 * player.Morale);
    }

    private static RuntimePlayerState ResolveFreeKickTaker(
        RuntimeTeamState team)
    {
        // Free kicks fall back to an even Tecnica/Finalizacao blend.
        var designated = team.FindActivePlayerById(team.Tactics.EffectiveSetPieceTakers.FreeKickTakerId);
        return designated ?? PickBestOutfieldPlayer(
            team,
            player => 0.5 * player.Snapshot.Attributes.Tecnica
                + 0.5 * player.Snapshot.Attributes.Finalizacao);
    }

    private static RuntimePlayerState ResolveCornerTaker(
        RuntimeTeamState team)
    {
        // Corners fall back to a Passe-leaning blend.
        var designated = team.FindActivePlayerById(team.Tactics.EffectiveSetPieceTakers.CornerTakerId);
        return designated ?? PickBestOutfieldPlayer(
            team,
            player => 0.55 * player.Snapshot.Attributes.Passe
                + 0.45 * player.Snapshot.Attributes.Tecnica);
    }

    /// <summary>
    /// Alvo aéreo da bola parada: sorteio ponderado por posição e rating aéreo,
    /// excluindo o cobrador da jogada.
    /// </summary>
    private RuntimePlayerState PickAerialTarget(
        RuntimeTeamState team,
        int? excludePlayerId)
    {
        // Set-piece targets draw from _rngResolution, consuming the same stream as the aerial play
        // that follows.
        return PickWeightedPlayer(
            team,
            _rngResolution,
            player =>
            {
                var positionWeight = player.SlotPosition switch
                {
                    PlayerPosition.CA => 3.6,
                    PlayerPosition.ZAG => 3.2,
                    PlayerPosition.VOL => 1.5,
                    PlayerPosition.PON => 1.4,
                    PlayerPosition.MEI => 1.0,
                    _ => 0.4
                };
                var aerialRating = PlayerPerformanceCalculator.CalculateOutfieldAerialRating(
                    player.Snapshot.HeightCm,
                    player.Snapshot.Attributes.Forca,
                    _balance);
                return positionWeight * Math.Max(10.0, aerialRating);
            },
            excludePlayerId: excludePlayerId);
    }

    /// <summary>
    /// Jogador ativo com o maior score determinístico: decisão tática, não sorteio.
    /// </summary>
    private static RuntimePlayerState PickBestOutfieldPlayer(
        RuntimeTeamState team,
        Func<RuntimePlayerState, double> scorer)
    {
        // Without an outfield candidate it falls back to all active players, then to everyone in
        // OnPitch, so a list index is always available for a normal lineup.
        var candidates = team.GetActiveOutfieldPlayers();
        if (candidates.Count == 0)
        {
            candidates = team.GetActivePlayers();
        }

        if (candidates.Count == 0)
        {
            candidates = team.OnPitch;
        }

        var best = candidates[0];
        var bestScore = scorer(best);
        for (var i = 1; i < candidates.Count; i++)
        {
            var candidate = candidates[i];
            var score = scorer(candidate);
            // A tie goes to the lower id, so the choice uses no random draw and is the same on
            // every run.
            if (score > bestScore || (score == bestScore && candidate.Snapshot.PlayerId < best.Snapshot.PlayerId))
            {
                best = candidate;
                bestScore = score;
            }
        }
        return best;
    }

    /// <summary>
    /// Sorteio ponderado entre os ativos do time (por padrão, fora do gol),
    /// opcionalmente excluindo um jogador.
    /// </summary>
    private static RuntimePlayerState PickWeightedPlayer(
        RuntimeTeamState team,
        Xoshiro256StarStar rng,
        Func<RuntimePlayerState, double> weightSelector,
        int? excludePlayerId = null,
        bool includeGoalkeeper = false)
    {
        // Same fallback chain as PickBestOutfieldPlayer; includeGoalkeeper widens only the first
        // tier.
        var candidates = includeGoalkeeper ? team.GetActivePlayers() : team.GetActiveOutfieldPlayers();
        if (candidates.Count == 0)
        {
            candidates = team.GetActivePlayers();
        }

        if (candidates.Count == 0)
        {
            candidates = team.OnPitch;
        }

        var pool = new List<RuntimePlayerState>(candidates.Count);
        foreach (var candidate in candidates)
        {
            if (!excludePlayerId.HasValue || candidate.Snapshot.PlayerId != excludePlayerId.Value)
            {
                pool.Add(candidate);
            }
        }

        // If the exclusion empties the pool, the full candidate list is used, which is why callers
        // compare ids before crediting assists.
        if (pool.Count == 0)
        {
            pool = candidates;
        }

        var weights = new double[pool.Count];
        var total = 0.0;
        for (var i = 0; i < pool.Count; i++)
        {
            // Weights are floored at 0.01, so every candidate keeps a small chance and the total
            // is never zero.
            var weight = Math.Max(0.01, weightSelector(pool[i]));
            weights[i] = weight;
            total += weight;
        }

        // A roll over the summed weights is walked by subtraction. Weights 2, 5, 3 and a roll of 6
        // pass 2, then land on the second player (4 < 5).
        var roll = rng.NextDouble() * total;
        for (var i = 0; i < pool.Count; i++)
        {
            if (roll < weights[i])
            {
                return pool[i];
            }

            roll -= weights[i];
        }

        // Reached only when rounding leaves the roll at or above the final weight.
        return pool[^1];
    }

    private MatchEvent EmitEvent(
        TeamSide? side,
        MatchEventType eventType,
        GoalOrigin goalOrigin = GoalOrigin.None,
        int? primaryPlayerId = null,
        int? secondaryPlayerId = null,
        string narrative = "")
    {
        // Minute, stoppage and phase are read at emission time, so any phase change must come
        // before the EmitEvent it should label.
        var evt = new MatchEvent(
            CurrentMinute,
            StoppageMinute,
            Phase,
            side,
            eventType,
            goalOrigin,
            primaryPlayerId,
            secondaryPlayerId,
            narrative);
        _events.Add(evt);
        return evt;
    }

    /// <summary>
    /// Any value other than Home maps to the away team.
    /// </summary>
    private RuntimeTeamState GetTeam(TeamSide side) =>
        side == TeamSide.Home ? _home : _away;

    private RuntimeTeamState GetOpponent(TeamSide side) =>
        side == TeamSide.Home ? _away : _home;

    /// <summary>
    /// Alignment is classified from the player's current slot and flank, so a swap or remap changes
    /// these multipliers on the next event.
    /// </summary>
    private double GetWingerCrossWeightMultiplier(RuntimePlayerState player) =>
        ClassifyWingerFootAlignment(player.SlotPosition, player.SlotFlank, player.Snapshot.PreferredFoot) switch
        {
            WingerFootAlignment.Natural => _balance.WingerNaturalFootCrossMultiplier,
            WingerFootAlignment.Inverted => _balance.WingerInvertedFootCrossMultiplier,
            _ => 1.0
        };

    private double GetWingerAssistWeightMultiplier(RuntimePlayerState player) =>
        ClassifyWingerFootAlignment(player.SlotPosition, player.SlotFlank, player.Snapshot.PreferredFoot) switch
        {
            WingerFootAlignment.Natural => _balance.WingerNaturalFootAssistMultiplier,
            WingerFootAlignment.Inverted => _balance.WingerInvertedFootAssistMultiplier,
            _ => 1.0
        };

    private double GetWingerFinishWeightMultiplier(RuntimePlayerState player) =>
        ClassifyWingerFootAlignment(player.SlotPosition, player.SlotFlank, player.Snapshot.PreferredFoot) switch
        {
            WingerFootAlignment.Natural => _balance.WingerNaturalFootFinishMultiplier,
            WingerFootAlignment.Inverted => _balance.WingerInvertedFootFinishMultiplier,
            _ => 1.0
        };

    private static WingerFootAlignment ClassifyWingerFootAlignment(
        PlayerPosition slotPosition,
        FieldFlank slotFlank,
        PreferredFoot preferredFoot)
    {
        // Non-PON slots and two-footed players are always Balanced, giving ×1.0 in every
        // multiplier.
        if (slotPosition != PlayerPosition.PON || preferredFoot == PreferredFoot.Ambidestro)
        {
            return WingerFootAlignment.Balanced;
        }

        // A left-footed PON on Esquerda is Natural and a right-footed one there Inverted, mirrored
        // on Direita; Centro is always Balanced.
        return slotFlank switch
        {
            FieldFlank.Esquerda => preferredFoot switch
            {
                PreferredFoot.Canhoto => WingerFootAlignment.Natural,
                PreferredFoot.Destro => WingerFootAlignment.Inverted,
                _ => WingerFootAlignment.Balanced
            },
            FieldFlank.Direita => preferredFoot switch
            {
                PreferredFoot.Destro => WingerFootAlignment.Natural,
                PreferredFoot.Canhoto => WingerFootAlignment.Inverted,
                _ => WingerFootAlignment.Balanced
            },
            _ => WingerFootAlignment.Balanced
        };
    }
}
