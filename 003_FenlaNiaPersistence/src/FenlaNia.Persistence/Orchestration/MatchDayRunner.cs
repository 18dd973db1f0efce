using FenlaNia.Engine;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// Entrada da variante "jogo pre-simulado": o usuario ajustou o lineup,
/// visualizou o resultado fora de qualquer transacao, e agora o desfecho eh aplicado
/// como se tivesse acontecido dentro de <see cref="MatchDayRunner.RunMatchDayAsync"/>.
/// </summary>
/// <param name="FixtureId">Fixture do usuario; precisa ser da temporada e rodada corrente.</param>
/// <param name="Result">Resultado ja gerado via <see cref="MatchService.Generate"/>
/// (mantendo o invariant "pre-roll -> commit" do spec).</param>
/// <param name="Setup">Override de lineup usado na geracao; pode ser null se nao houve ajuste.</param>
public sealed record PrePlayedMatchInput(
    int FixtureId,
    MatchResult Result,
    MatchSetup? Setup = null);

/// <summary>
/// Opcoes do ciclo completo de fim de semana: partida do usuario e clock.
/// </summary>
/// <param name="PlayerMatch">
/// Quando nao-null, jogo do usuario vira "pre-played" (engine nao roda; aplica o resultado
/// dentro da mesma transacao e dispara o feedback pos-jogo).
/// </param>
/// <param name="UtcNow">Relogio determinístico (testes). Quando null, usa UtcNow do sistema.</param>
/// <param name="BeforeCommitHook">
/// Hook executado entre os efeitos do dia e o commit. Probe de atomicidade; nao exposto pela UI.
/// </param>
public sealed record MatchDayExecutionOptions(
    PrePlayedMatchInput? PlayerMatch = null,
    DateTime? UtcNow = null,
    Action<CareerDbContext>? BeforeCommitHook = null,
    /// <summary>
    /// Em fim de temporada executa a AI da janela entre temporadas antes de rollar.
    /// Mantido em <see langword="true"/> no fluxo de producao e separado do probe de atomicidade.
    /// </summary>
    bool RunAiTransferMarket = true);

/// <summary>
/// Payload opcional que a UI passa à PERSISTÊNCIA com o desfecho de uma partida.
/// Não afeta a simulação — só decora o <c>MatchResult</c> persistido com o que a
/// UI calcula por cima do resultado bruto (ex.: estatísticas de time).
/// </summary>
/// <param name="Home">MatchTeamStats calculado por MatchStatsCalculator para
/// o time MANDANTE a partir de HomeEvents/HomeReplayControls do resultado.</param>
/// <param name="Away">MatchTeamStats calculado analogamente para o time VISITANTE.</param>
/// <param name="HomeLineup">Lineup usado pelo mandante na escalação do torcedor (Formação,
/// pressão territorial, linha com nomes e OVRs). Persistido como snapshot no Fixture.</param>
/// <param name="AwayLineup">Idem para o visitante.</param>
public sealed record FixtureStatsPayload(
    TeamMatchStats Home,
    TeamMatchStats Away,
    FixtureLineup? HomeLineup = null,
    FixtureLineup? AwayLineup = null);
