/*
 * Builds the list of news stories for one league round from a RoundNewsContext and returns them as
 * NewsDraft values in a fixed order. The stories cover the player's match, derbies, one thrashing,
 * hat-tricks, injuries, the monthly finance close, the title, AI sackings, records and the
 * player's own sacking. A single Xoshiro256StarStar instance, seeded from the career seed, season
 * and round, is passed through every template pick, so the same context always yields the same
 * headlines. Adding, removing or reordering a Pick call changes which template every later story
 * receives.
 */
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Finance;
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.News;

public static class NewsGenerator
{
    /// <summary>
    /// Mixed with the career seed and the season/round value when deriving the sub-seed, so news
    /// draws come from their own seeded stream.
    /// </summary>
    private const ulong NewsDomainTag = 5640010123541040689UL;

    /// <summary>
    /// Placeholders: {0} winner, {1} loser, {2} winner goals, {3} loser goals, {4} round number; a
    /// template may leave some unused.
    /// </summary>
    private static readonly string[] WinHeadlines =
    [
        "{0} vence {1} por {2} a {3} na rodada {4}",
        "Vitória importante: {0} supera {1} ({2}x{3})",
        "{0} faz a festa da torcida e bate {1} por {2} a {3}"
    ];

    /// <summary>
    /// Placeholders: {0} home club, {1} away club, {2} home goals, {3} away goals, {4} round
    /// number.
    /// </summary>
    private static readonly string[] DrawHeadlines =
    [
        "Tudo igual: {0} e {1} empatam em {2} a {3}",
        "{0} {2}x{3} {1}: duelo equilibrado na rodada {4}",
        "Empate movimentado entre {0} e {1} ({2} a {3})"
    ];

    private static readonly string[] DerbyWinHeadlines =
    [
        "Clássico quente! {0} derrota o rival {1} por {2} a {3}",
        "{0} leva a melhor no clássico contra {1} ({2}x{3})",
        "Festa no clássico: {0} bate {1} por {2} a {3}",
        "Rivalidade em alta: {0} supera {1} por {2} a {3} e embala na tabela",
        "Supremacia no clássico! {0} vence {1} ({2}x{3}) diante da torcida"
    ];

    private static readonly string[] DerbyDrawHeadlines =
    [
        "Clássico equilibrado: {0} e {1} ficam no {2} a {3}",
        "Ninguém cedeu no clássico: {0} {2}x{3} {1}",
        "Duelo tenso na rivalidade: {0} e {1} empatam em {2} a {3}"
    ];

    /// <summary>
    /// Placeholders: {0} club name, {1} current position, {2} round number; the third template uses
    /// only {0}.
    /// </summary>
    private static readonly string[] AiSackingHeadlines =
    [
        "Mudança no comando: {0} demite treinador após queda para o {1}º lugar",
        "Pressão vence no {0}: diretoria anuncia saída do técnico na rodada {2}",
        "Crise no {0}! Diretoria troca o comando técnico buscando reação"
    ];

    /// <summary>
    /// Shared by BuildMatchNews for non-derby wins by three or more goals and by
    /// BuildThrashingNews, with the same placeholder layout as WinHeadlines.
    /// </summary>
    private static readonly string[] ThrashingHeadlines =
    [
        "Goleada na rodada {4}! {0} atropela {1} por {2} a {3}",
        "Show em campo: {0} aplica {2} a {3} sobre {1}"
    ];

    /// <summary>
    /// Different layout: {0} player, {1} goals, {2} home club, {3} home goals, {4} away goals, {5}
    /// away club.
    /// </summary>
    private static readonly string[] HatTrickHeadlines =
    [
        "Noite mágica! {0} marca {1} gols em {2} {3}x{4} {5}",
        "Hat-trick de {0} comanda o duelo {2} {3}x{4} {5}"
    ];

    /// <summary>
    /// Appends stories in a fixed order: player match, up to two derbies, one thrashing,
    /// hat-tricks, up to two injuries, finance, title, AI sackings, records, then the player's
    /// sacking. Each Pick advances the shared rng, so this order also fixes which template each
    /// story gets.
    /// </summary>
    public static IReadOnlyList<NewsDraft> GenerateRoundNews(RoundNewsContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Season goes above bit 16 and round below it, so rounds up to 65535 never overlap the
        // season bits; season 3, round 5 gives (3 << 16) | 5 = 196613.
        var domainSeed = ((ulong)context.SeasonNumber << 16) | (uint)context.RoundNumber;
        var rng = new Xoshiro256StarStar(SeedDerivation.DeriveSubSeed(context.CareerSeed, NewsDomainTag, domainSeed));

        var drafts = new List<NewsDraft>();

        // Only the first match involving the player's club is used; it is later excluded from the
        // derby and thrashing picks so it is never reported twice.
        var playerMatch = context.Matches.FirstOrDefault(m =>
            m.HomeClubId == context.PlayerClubId || m.AwayClubId == context.PlayerClubId);

        if (playerMatch is not null)
        {
            // Passing the player's club id makes that club the related club even when it lost or
            // drew.
            drafts.Add(BuildMatchNews(playerMatch, context.RoundNumber, context.PlayerClubId, rng));
        }

        // Clássicos da rodada ganham destaque próprio
        // (não competem com a "goleada do fim de semana").
        foreach (var derby in context.Matches
            .Where(m => m.IsDerby && (playerMatch is null || m.FixtureId != playerMatch.FixtureId))
            .OrderByDescending(m => m.HomeGoals + m.AwayGoals)
            .ThenBy(m => m.FixtureId)
            .Take(2))
        {
            // Derbies are ranked by total goals, then FixtureId, so a 3x2 derby is chosen over a
            // 1x0 one. Passing null makes the winner, or the home club on a draw, the related
            // club.
            drafts.Add(BuildMatchNews(derby, context.RoundNumber, null, rng));
        }

        // Derbies are left out here because they already have their own stories. Candidates are
        // ranked by margin, then total goals, then FixtureId: 5x0 beats 4x1 (margin 5 vs 3), and
        // 5x1 beats 4x0 (equal margin, 6 goals vs 4).
        var otherThrashing = context.Matches
            .Where(m => Math.Abs(m.HomeGoals - m.AwayGoals) >= 3
                        && (playerMatch is null || m.FixtureId != playerMatch.FixtureId)
                        && !m.IsDerby)
            .OrderByDescending(m => Math.Abs(m.HomeGoals - m.AwayGoals))
            .ThenByDescending(m => m.HomeGoals + m.AwayGoals)
            .ThenBy(m => m.FixtureId)
            .FirstOrDefault();

        if (otherThrashing is not null)
        {
            drafts.Add(BuildThrashingNews(otherThrashing, context.RoundNumber, rng));
        }

        // Matches go in FixtureId order and, within a match, scorers by goals then PlayerId, so
        // the rng draws for hat-trick templates stay in a stable sequence.
        foreach (var match in context.Matches.OrderBy(m => m.FixtureId))
        {
            foreach (var highlight in match.Highlights
                         .Where(h => h.Goals >= 3)
                         .OrderByDescending(h => h.Goals)
                         .ThenBy(h => h.PlayerId))
            {
                // Reported under Milestone with both club and player ids so the story links to the
                // scorer.
                drafts.Add(new NewsDraft(
                    NewsCategory.Milestone,
                    Truncate(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        Pick(HatTrickHeadlines, rng),
                        highlight.PlayerName, highlight.Goals, match.HomeClubName, match.HomeGoals, match.AwayGoals,
                        match.AwayClubName), 160),
                    Truncate($"{highlight.PlayerName} brilhou na rodada {context.RoundNumber} ao marcar {highlight.Goals} gols na partida entre {match.HomeClubName} e {match.AwayClubName} ({match.HomeGoals}x{match.AwayGoals}).", 2000),
                    highlight.ClubId,
                    highlight.PlayerId));
            }
        }

        // Afastamentos confirmados de partida. A notícia cita jogador do clube do
        // usuário, com prioridade, ou afastamento longo de qualquer clube.
        foreach (var highlight in context.Matches
                     .SelectMany(m => m.Highlights)
                     .Where(h => (h.ClubId == context.PlayerClubId && h.InjuryRounds >= 1) || h.InjuryRounds >= 3)
                     .OrderByDescending(h => h.ClubId == context.PlayerClubId)
                     .ThenByDescending(h => h.InjuryRounds)
                     .ThenBy(h => h.PlayerId)
                     .Take(2))
        {
            // Singular for exactly one round, otherwise the number with the plural word.
            var roundsText = highlight.InjuryRounds == 1
                ? "1 rodada"
                : $"{highlight.InjuryRounds} rodadas";

            drafts.Add(new NewsDraft(
                NewsCategory.Injury,
                Truncate($"Departamento médico: {highlight.PlayerName} desfalca o elenco por {roundsText}", 160),
                Truncate($"Após a rodada {context.RoundNumber}, exames confirmaram lesão em {highlight.PlayerName}, com previsão de afastamento de {roundsText}.", 2000),
                highlight.ClubId,
                highlight.PlayerId));
        }

        // Summarise the player's monthly cash flow whenever a close has been booked this round.
        var monthlyClosing = context.PlayerMonthlyClosing;
        // A null closing means no close was booked this round, so no finance story is added.
        if (monthlyClosing is not null)
        {
            // A PeriodFactor below 0.999 selects the end-of-season settlement label; a full period
            // of 1.0 selects the monthly label.
            var periodLabel = monthlyClosing.PeriodFactor < 0.999
                ? "Acerto financeiro final da temporada"
                : "Fechamento mensal das contas";
            // Zero counts as a surplus. The headline shows the absolute amount with the surplus or
            // deficit word, while the body keeps the sign.
            var resultLabel = monthlyClosing.NetResult >= 0 ? "superávit" : "déficit";

            drafts.Add(new NewsDraft(
                NewsCategory.Finance,
                Truncate($"{periodLabel}: {context.PlayerClubName} fecha com {resultLabel} de {FinancialEngine.FormatCurrency(Math.Abs(monthlyClosing.NetResult))}", 160),
                Truncate($"Na rodada {context.RoundNumber}, o {context.PlayerClubName} registrou {FinancialEngine.FormatCurrency(monthlyClosing.SponsorshipRevenue)} em patrocínio e {FinancialEngine.FormatCurrency(monthlyClosing.TvRightsRevenue)} em direitos de TV, frente a {FinancialEngine.FormatCurrency(monthlyClosing.WagesExpense)} de folha salarial e {FinancialEngine.FormatCurrency(monthlyClosing.MaintenanceExpense)} de manutenção " +
                    $"(resultado líquido: {FinancialEngine.FormatCurrency(monthlyClosing.NetResult)}).", 2000),
                context.PlayerClubId,
                null));
        }

        // The title story appears only on the last round and only if standings exist.
        if (context.RoundNumber == context.TotalRounds && context.Standings.Count > 0)
        {
            // The first standings entry is taken as the champion, so Standings must arrive ordered
            // by position.
            var champion = context.Standings[0];
            // The "+#;-#;0" format in the body below shows a goal difference of 7 as "+7", -3 as
            // "-3" and 0 as "0".
            var championHeadline = $"{champion.ClubName} conquista o título com {champion.Points} pontos!";

            // The player's season prize is reported alongside the title story.
            var championBody = $"Ao final das {context.TotalRounds} rodadas, o {champion.ClubName} terminou na liderança com {champion.Points} pontos ({champion.Wins}V, {champion.Draws}E, {champion.Losses}D, saldo {champion.GoalDifference:+#;-#;0}) " +
                               $"e levantou a taça da temporada {context.SeasonNumber}.";
            // The prize sentence is added only when a prize amount is present and the player's
            // club appears in the standings.
            if (context.PlayerPrizeAmount is { } playerPrize)
            {
                var playerStanding = context.Standings.FirstOrDefault(s => s.ClubId == context.PlayerClubId);
                if (playerStanding is not null)
                {
                    championBody += $" O {context.PlayerClubName} encerrou em {playerStanding.Position}º lugar e " +
                                    $"recebeu {FinancialEngine.FormatCurrency(playerPrize)} em premiação.";
                }
            }

            drafts.Add(new NewsDraft(
                NewsCategory.Title,
                Truncate(championHeadline, 160),
                Truncate(championBody, 2000),
                champion.ClubId,
                null));
        }

        // Each sacking draws its own template, so each extra sacking advances the rng once.
        if (context.AiSackings is { Count: > 0 })
        {
            foreach (var firing in context.AiSackings)
            {
                var headline = Pick(AiSackingHeadlines, rng);
                drafts.Add(new NewsDraft(
                    NewsCategory.General,
                    Truncate(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        headline, firing.ClubName, firing.CurrentPosition, context.RoundNumber), 160),
                    Truncate($"Na rodada {context.RoundNumber}, a diretoria do {firing.ClubName} decidiu encerrar o ciclo da comissão técnica ({firing.Reason}). O clube ocupa atualmente a {firing.CurrentPosition}ª colocação e busca um novo comandante.", 2000),
                    firing.ClubId,
                    null));
            }
        }

        if (context.RecordsBroken is { Count: > 0 })
        {
            foreach (var record in context.RecordsBroken)
            {
                // Record stories are passed through as given, apart from length limits.
                drafts.Add(new NewsDraft(
                    NewsCategory.Milestone,
                    Truncate(record.Headline, 160),
                    Truncate(record.Body, 2000),
                    record.RelatedClubId,
                    record.RelatedPlayerId));
            }
        }

        // Added last, so it is the final draft in the list.
        if (context.PlayerSacked)
        {
            drafts.Add(new NewsDraft(
                NewsCategory.General,
                Truncate($"Fim de ciclo: diretoria do {context.PlayerClubName} decide pela demissão", 160),
                Truncate($"Após os resultados recentes até a rodada {context.RoundNumber}, a diretoria do {context.PlayerClubName} optou pela troca no comando técnico. Novas propostas de clubes já estão disponíveis para você continuar sua carreira.", 2000),
                context.PlayerClubId,
                null));
        }

        return drafts;
    }

    /// <summary>
    /// Picks draw or win templates, using the derby sets when IsDerby is set and the thrashing set
    /// for non-derby wins by three or more goals. relatedClubId, when given, overrides the default
    /// related club (the home club on a draw, the winner otherwise).
    /// </summary>
    private static NewsDraft BuildMatchNews(
        RoundMatchSummary match,
        int roundNumber,
        int? relatedClubId,
        Xoshiro256StarStar rng)
    {
        var isDraw = match.HomeGoals == match.AwayGoals;
        var category = match.IsDerby ? NewsCategory.Derby : NewsCategory.MatchResult;

        string headline;
        int relatedForNews;

        if (isDraw)
        {
            var drawTemplate = match.IsDerby ? DerbyDrawHeadlines : DrawHeadlines;
            headline = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                Pick(drawTemplate, rng),
                match.HomeClubName, match.AwayClubName, match.HomeGoals, match.AwayGoals, roundNumber);
            relatedForNews = relatedClubId ?? match.HomeClubId;
        }
        else
        {
            var homeWins = match.HomeGoals > match.AwayGoals;
            var winner = homeWins ? match.HomeClubName : match.AwayClubName;
            var loser = homeWins ? match.AwayClubName : match.HomeClubName;
            var winnerGoals = homeWins ? match.HomeGoals : match.AwayGoals;
            var loserGoals = homeWins ? match.AwayGoals : match.HomeGoals;
            relatedForNews = relatedClubId ?? (homeWins ? match.HomeClubId : match.AwayClubId);

            var template = match.IsDerby
                ? DerbyWinHeadlines
                : (winnerGoals - loserGoals >= 3 ? ThrashingHeadlines : WinHeadlines);

            // Winner and loser are swapped into the template by result, so an away 1x3 win reads
            // with the away club first and goals 3 then 1.
            headline = string.Format(System.Globalization.CultureInfo.InvariantCulture, Pick(template, rng), winner, loser, winnerGoals, loserGoals, roundNumber);
        }

        var body = $"Placar final na rodada {roundNumber}: {match.HomeClubName} {match.HomeGoals} x {match.AwayGoals} {match.AwayClubName}.";
        // The man-of-the-match sentence is skipped for a null, empty or whitespace name. The
        // rating uses the pt-BR culture with one decimal, so 7.5 renders as "7,5", while headlines
        // use the invariant culture.
        if (!string.IsNullOrWhiteSpace(match.ManOfTheMatchPlayerName))
        {
            var ratingText = match.ManOfTheMatchRating.HasValue
                ? " (nota " + match.ManOfTheMatchRating.Value.ToString("0.0", System.Globalization.CultureInfo.GetCultureInfo("pt-BR")) + ")"
                : string.Empty;
            body += $" Craque da Partida: {match.ManOfTheMatchPlayerName}{ratingText}.";
        }

        // The man of the match id becomes the related player, even when no name was printed.
        return new NewsDraft(
            category,
            Truncate(headline, 160),
            Truncate(body, 2000),
            relatedForNews,
            match.ManOfTheMatchPlayerId);
    }

    /// <summary>
    /// Used only for the round's chosen non-player, non-derby thrashing; the winner is always the
    /// related club and the category is MatchResult.
    /// </summary>
    private static NewsDraft BuildThrashingNews(
        RoundMatchSummary match,
        int roundNumber,
        Xoshiro256StarStar rng)
    {
        var homeWins = match.HomeGoals > match.AwayGoals;
        var winner = homeWins ? match.HomeClubName : match.AwayClubName;
        var loser = homeWins ? match.AwayClubName : match.HomeClubName;
        var winnerGoals = homeWins ? match.HomeGoals : match.AwayGoals;
        var loserGoals = homeWins ? match.AwayGoals : match.HomeGoals;
        var relatedClubId = homeWins ? match.HomeClubId : match.AwayClubId;

        var headline = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            Pick(ThrashingHeadlines, rng), winner, loser, winnerGoals, loserGoals, roundNumber);
        var body = $"Vitória contundente pela rodada {roundNumber}: {match.HomeClubName} {match.HomeGoals} x {match.AwayGoals} {match.AwayClubName}.";

        return new NewsDraft(
            NewsCategory.MatchResult,
            Truncate(headline, 160),
            Truncate(body, 2000),
            relatedClubId,
            match.ManOfTheMatchPlayerId);
    }

    /// <summary>
    /// Indexes templates with a value drawn from rng between 0 and the array length; every call
    /// consumes one draw from the shared generator.
    /// </summary>
    private static string Pick(string[] templates, Xoshiro256StarStar rng)
    {
        return templates[rng.NextInt(0, templates.Length)];
    }

    /// <summary>
    /// Text longer than maxLength is cut so the result, ellipsis included, is exactly maxLength
    /// characters: a 165-character headline with maxLength 160 keeps 159 characters plus "…".
    /// </summary>
    private static string Truncate(string text, int maxLength)
    {
        if (text.Length <= maxLength)
        {
            return text;
        }

        const string ellipsis = "…";
        return text[..(maxLength - ellipsis.Length)] + ellipsis;
    }
}
