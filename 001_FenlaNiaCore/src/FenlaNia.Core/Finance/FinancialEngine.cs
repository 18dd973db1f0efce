using System.Globalization;

namespace FenlaNia.Core.Finance;

/// <summary>
/// Motor Financeiro puro.
/// Centraliza cálculos auditáveis de folha, receitas contínuas, bilheteria,
/// premiações e formatação de valores monetários sem persistência.
/// </summary>
public static class FinancialEngine
{
    /// <summary>
    /// Four rounds make one month. A 38-round season closes nine full months plus a half month on
    /// round 38.
    /// </summary>
    public const int MonthlyClosingIntervalRounds = 4;
    public const int StandardSeasonRounds = 38;
    /// <summary>
    /// Besides the derby ticket bonus, this value is the Easy revenue and initial-cash multiplier
    /// for the player's club.
    /// </summary>
    public const double DerbyTicketBonusMultiplier = 1.25;
    public const double TvFixedReputationWeight = 0.6;
    /// <summary>
    /// The fixed and variable TV weights add up to 1.0, so each component is weighted against the
    /// same scale.
    /// </summary>
    public const double TvVariablePositionWeight = 0.4;

    /// <summary>
    /// Gives "." as the thousands separator in FormatCurrency whatever the machine's culture is.
    /// </summary>
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    /// <summary>
    /// Premiação de liga exata para 20 clubes, do 1º ao 20º lugar, em R$ BRL.
    /// </summary>
    private static readonly long[] PrizeTable20Clubs =
    {
        45_000_000L,
        38_000_000L,
        33_000_000L,
        29_000_000L,
        25_500_000L,
        23_000_000L,
        20_500_000L,
        18_500_000L,
        16_500_000L,
        15_000_000L,
        13_500_000L,
        12_500_000L,
        11_500_000L,
        10_500_000L,
         9_800_000L,
         9_000_000L,
         8_200_000L,
         7_500_000L,
         6_800_000L,
         6_000_000L
    };

    public static DifficultyModifiers GetDifficultyModifiers(
        DifficultyLevel difficulty,
        bool isPlayerControlled)
    {
        // Clubs the player doesn't control always get neutral multipliers, whatever the
        // difficulty.
        if (!isPlayerControlled)
        {
            return new DifficultyModifiers(1.0, 1.0, 1.0);
        }

        return difficulty switch
        {
            DifficultyLevel.Easy => new DifficultyModifiers(
                RevenueMultiplier: DerbyTicketBonusMultiplier,
                WageMultiplier: 1.0,
                InitialCashMultiplier: DerbyTicketBonusMultiplier),

            DifficultyLevel.Normal => new DifficultyModifiers(1.0, 1.0, 1.0),

            DifficultyLevel.Hard => new DifficultyModifiers(
                RevenueMultiplier: 1.0,
                WageMultiplier: 1.10,
                InitialCashMultiplier: 0.85),

            _ => throw new ArgumentOutOfRangeException(nameof(difficulty), difficulty, "Dificuldade inválida.")
        };
    }

    public static long CalculateInitialCash(
        long baseInitialCash,
        bool isPlayerControlled,
        DifficultyLevel difficulty)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(baseInitialCash);

        var modifiers = GetDifficultyModifiers(difficulty, isPlayerControlled);
        // For example, 10_000_000 on Hard becomes 10_000_000 * 0.85 = 8_500_000.
        return RoundToNearestThousand(baseInitialCash * modifiers.InitialCashMultiplier);
    }

    /// <summary>
    /// Calcula o valor de mercado auditável de um jogador.
    /// Regra: interpolação por OVR + curvas por idade/potencial/contrato.
    /// </summary>
    public static long CalculateMarketValue(
        int overall,
        int age,
        int potential,
        int remainingContractSeasons = 2)
    {
        // Overall is clamped to 40..99, so overall 99 gives the top curve value of 220_000_000.
        var baseValue = InterpolateMarketValueByOverall(Math.Clamp(overall, 40, 99));

        double ageFactor;
        if (age <= 22)
        {
            // A potential below overall counts as zero gap. The 1.50 cap is reached at a gap of
            // 12, since 1.10 + 12 * 0.035 = 1.52.
            var gap = Math.Max(0, potential - overall);
            ageFactor = Math.Min(1.50, 1.10 + (gap * 0.035));
        }
        else if (age <= 27)
        {
            ageFactor = 1.00;
        }
        else if (age <= 29)
        {
            // Age 28 gives 0.94 and age 29 gives 0.88, which is where the over-29 curve starts.
            ageFactor = 1.00 - ((age - 27) * 0.06);
        }
        else
        {
            // Age 30 gives 0.79. The 0.35 floor applies from age 35 on, where the formula would
            // give 0.34.
            ageFactor = Math.Max(0.35, 0.88 - ((age - 29) * 0.09));
        }

        var contractFactor = remainingContractSeasons <= 1 ? 0.75 : 1.00;
        // For example, overall 70, age 22, potential 80 and one contract season left give
        // 6_000_000 * 1.45 * 0.75 = 6_525_000, which rounds to 6_530_000.
        var total = baseValue * ageFactor * contractFactor;

        // No player is ever valued below 100_000.
        return Math.Max(100_000L, RoundToNearestTenThousand(total));
    }

    /// <summary>
    /// Calcula o salário mensal do jogador com base em OVR, idade e dificuldade para o clube controlado.
    /// Regras conservadoras para que folha + manutenção de um clube de Série A
    /// fique dentro de uma faixa controlada (dezenas de milhões de R$/mês para um elenco
    /// completo). O teto de R$ 3,5M é de uma estrela de elite, não uma regra do elenco inteiro.
    /// </summary>
    public static long CalculateMonthlySalary(
        int overall,
        int age,
        bool isPlayerControlled = false,
        DifficultyLevel difficulty = DifficultyLevel.Normal)
    {
        var baseWage = InterpolateMonthlySalaryByOverall(Math.Clamp(overall, 40, 99));

        double ageFactor;
        if (age <= 20)
        {
            ageFactor = 0.85;
        }
        else if (age is >= 21 and <= 23)
        {
            ageFactor = 0.94;
        }
        else if (age is >= 24 and <= 31)
        {
            ageFactor = 1.00;
        }
        else if (age is >= 32 and <= 34)
        {
            ageFactor = 0.92;
        }
        else
        {
            ageFactor = 0.82;
        }

        var difficultyModifiers = GetDifficultyModifiers(difficulty, isPlayerControlled);
        // For example, overall 80 at age 33 gives 724_000 * 0.92 = 666_080, which rounds to
        // 666_000. Hard adds 10% only for the player's club.
        var total = baseWage * ageFactor * difficultyModifiers.WageMultiplier;

        return Math.Max(15_000L, RoundToNearestThousand(total));
    }

    /// <summary>
    /// Patrocínio mensal contínuo do clube. Normalização linear: reputação 55 => 0.0 e 90 => 1.0.
    /// </summary>
    public static long CalculateMonthlySponsor(int reputation)
    {
        var normalized = NormalizeReputation(reputation);
        // Runs from 1_200_000 at reputation 55 or below to 9_000_000 at 90 or above. Reputation
        // 72.5 gives 0.5^1.6 * 7_800_000 + 1_200_000 = 3_773_064, which rounds to 3_770_000.
        var raw = 1_200_000d + (Math.Pow(normalized, 1.6) * 7_800_000d);
        return RoundToNearestTenThousand(raw);
    }

    /// <summary>
    /// Direitos de TV mensais por temporada (fallback de compatibilidade, 1ª divisão).
    /// </summary>
    public static long CalculateMonthlyTvRights(int reputation, int previousSeasonPosition, int totalClubs = 20)
    {
        return CalculateMonthlyTvRights(reputation, previousSeasonPosition, totalClubs, divisionLevel: 1);
    }

    /// <summary>
    /// Direitos de TV mensais por temporada, composto por componente fixo de reputação e variável por posição anterior.
    /// Divisões inferiores recebem 45% do valor da 1ª divisão.
    /// </summary>
    public static long CalculateMonthlyTvRights(
        int reputation,
        int previousSeasonPosition,
        int totalClubs,
        int divisionLevel)
    {
        // At least two clubs are required so that the divisor (totalClubs - 1) is never zero.
        ArgumentOutOfRangeException.ThrowIfLessThan(totalClubs, 2);

        var normalizedReputation = NormalizeReputation(reputation);
        var safePosition = Math.Clamp(previousSeasonPosition, 1, totalClubs);
        // A position outside the table is clamped. 1st place gives 1.0 and last place gives 0.0.
        var positionFactor = (double)(totalClubs - safePosition) / (totalClubs - 1);

        var fixedComponent = (2_000_000d + (Math.Pow(normalizedReputation, 1.4) * 9_000_000d)) * TvFixedReputationWeight;
        var variableComponent = (2_000_000d + (positionFactor * 9_000_000d)) * TvVariablePositionWeight;
        // Any division level of 1 or lower counts as the top division.
        var divisionMultiplier = divisionLevel <= 1 ? 1.0 : 0.45;

        // This ranges from 2_000_000 (reputation 55 or below, last place) to 11_000_000
        // (reputation 90 or above, 1st place). Lower divisions get 45% of that.
        var raw = (fixedComponent + variableComponent) * divisionMultiplier;
        return RoundToNearestTenThousand(raw);
    }

    /// <summary>
    /// Manutenção estrutural do clube mensal, aumenta com reputação/prestígio.
    /// </summary>
    public static long CalculateMonthlyMaintenance(int reputation)
    {
        var normalized = NormalizeReputation(reputation);
        // Runs from 600_000 at reputation 55 or below to 3_000_000 at 90 or above.
        var raw = 600_000d + (Math.Pow(normalized, 1.5) * 2_400_000d);
        return RoundToNearestTenThousand(raw);
    }

    /// <summary>
    /// Venda de ingressos por partida.
    /// </summary>
    public static TicketSalesResult CalculateTicketSales(TicketSalesInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentOutOfRangeException.ThrowIfLessThan(input.StadiumCapacity, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(input.TotalClubs, 2);

        var normalizedHomeReputation = NormalizeReputation(input.HomeReputation);
        var normalizedAwayReputation = NormalizeReputation(input.AwayReputation);

        var safeHomePosition = Math.Clamp(input.HomePosition, 1, input.TotalClubs);
        var positionFactor = (double)(input.TotalClubs - safeHomePosition) / (input.TotalClubs - 1);

        var baseAttendanceRatio = 0.40
            + (normalizedHomeReputation * 0.24)
            + (positionFactor * 0.14)
            + (normalizedAwayReputation * 0.10);

        // A derby adds to attendance here and multiplies the revenue again further down.
        if (input.IsDerby)
        {
            baseAttendanceRatio += 0.10;
        }

        baseAttendanceRatio = Math.Clamp(baseAttendanceRatio, 0.25, 0.98);

        // With fewer than 1000 seats the floor drops to the capacity, which keeps Math.Clamp's min
        // at or below its max. Math.Clamp throws otherwise.
        var minAttendance = Math.Min(1000, input.StadiumCapacity);
        var attendance = Math.Clamp(
            (int)Math.Round(input.StadiumCapacity * baseAttendanceRatio, MidpointRounding.AwayFromZero),
            minAttendance,
            input.StadiumCapacity);

        // The ticket price runs from 22 to 46. For example, 40_000 seats at a ratio of 0.6 and
        // reputation 72.5 give 24_000 * 34 = 816_000.
        var ticketPrice = (long)Math.Round(22.0 + (normalizedHomeReputation * 24.0), MidpointRounding.AwayFromZero);
        var grossRevenue = attendance * (double)ticketPrice;

        if (input.IsDerby)
        {
            grossRevenue *= DerbyTicketBonusMultiplier;
        }

        var modifiers = GetDifficultyModifiers(input.Difficulty, input.IsPlayerControlled);
        var adjustedRevenue = RoundToNearestThousand(grossRevenue * modifiers.RevenueMultiplier);

        return new TicketSalesResult(attendance, baseAttendanceRatio, ticketPrice, adjustedRevenue);
    }

    /// <summary>
    /// Determina se a rodada representa um fechamento mensal e quanto de mês ele contempla.
    /// Fator cheio (1.0) a cada 4 rodadas; a última rodada, quando não múltiplo de 4,
    /// recebe fator proporcional (resto / 4).
    /// </summary>
    public static bool TryGetMonthlyClosingFactor(int roundNumber, int totalRounds, out double periodFactor)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(roundNumber, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(totalRounds, 1);

        // Multiples of 4 are checked first, so a season length that is itself a multiple of 4 gets
        // a full factor on its last round.
        if (roundNumber % MonthlyClosingIntervalRounds == 0)
        {
            periodFactor = 1.0;
            return true;
        }

        if (roundNumber == totalRounds)
        {
            var remainder = totalRounds % MonthlyClosingIntervalRounds;
            if (remainder > 0)
            {
                // remainder / 4 (menos de um mês cheio, ex.: 2/4 = 0.5 para totalRounds=38).
                periodFactor = remainder / (double)MonthlyClosingIntervalRounds;
                return true;
            }
        }

        periodFactor = 0.0;
        return false;
    }

    /// <summary>
    /// Fechamento mensal puro. Custos mensais de referência são escalados
    /// pelo fator de período recebido (fator cheio = 1.0 para o mês completo).
    /// </summary>
    public static MonthlyClosingResult CalculateMonthlyClosing(MonthlyClosingInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        // A zero factor is rejected, so every closing covers some part of a month.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(input.PeriodFactor);

        var modifiers = GetDifficultyModifiers(input.Difficulty, input.IsPlayerControlled);

        // Only revenue lines take the difficulty revenue multiplier. Wages and maintenance are
        // scaled by the period alone.
        var sponsor = RoundToNearestThousand(input.MonthlySponsorAmount * input.PeriodFactor * modifiers.RevenueMultiplier);
        var tvRights = RoundToNearestThousand(input.MonthlyTvRightsAmount * input.PeriodFactor * modifiers.RevenueMultiplier);
        var wages = RoundToNearestThousand(input.TotalMonthlyWages * input.PeriodFactor);
        // Maintenance is recomputed from reputation and rounded to 10_000, then scaled and rounded
        // to 1_000. For example, 600_000 * 0.5 = 300_000.
        var maintenance = RoundToNearestThousand(CalculateMonthlyMaintenance(input.Reputation) * input.PeriodFactor);

        return new MonthlyClosingResult(
            ClubId: input.ClubId,
            PeriodFactor: input.PeriodFactor,
            SponsorshipRevenue: sponsor,
            TvRightsRevenue: tvRights,
            WagesExpense: wages,
            MaintenanceExpense: maintenance);
    }

    /// <summary>
    /// Premiação de liga por classificação final usando tabela exata para 20 clubes.
    /// </summary>
    public static long CalculateLeaguePrize(
        int finalPosition,
        int totalClubs,
        bool isPlayerControlled,
        DifficultyLevel difficulty)
    {
        return CalculateLeaguePrize(finalPosition, totalClubs, isPlayerControlled, difficulty, divisionLevel: 1);
    }

    /// <summary>
    /// Premiação de liga por classificação final usando tabela exata para 20 clubes,
    /// com multiplicador por divisão. Divisões inferiores recebem 40% da 1ª divisão.
    /// </summary>
    public static long CalculateLeaguePrize(
        int finalPosition,
        int totalClubs,
        bool isPlayerControlled,
        DifficultyLevel difficulty,
        int divisionLevel)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(totalClubs, 2);

        // Positions outside 1..totalClubs are treated as first or last.
        var safePosition = Math.Clamp(finalPosition, 1, totalClubs);

        long baseAmount;
        // Only a 20-club league uses the exact table. Any other size uses a curve from 6_000_000
        // for last place to 45_000_000 for 1st, the same endpoints as the table.
        if (totalClubs == PrizeTable20Clubs.Length)
        {
            baseAmount = PrizeTable20Clubs[safePosition - 1];
        }
        else
        {
            var positionFactor = (double)(totalClubs - safePosition) / (totalClubs - 1);
            // For example, 10 clubs with 5th place give 6_000_000 + (5/9)^1.35 * 39_000_000, about
            // 23_640_000.
            var interpolated = 6_000_000d + (Math.Pow(positionFactor, 1.35) * 39_000_000d);
            baseAmount = RoundToNearestTenThousand(interpolated);
        }

        // The 0.4 used here is the 40% lower-division share given in the summary.
        var divisionMultiplier = divisionLevel <= 1 ? 1.0 : TvVariablePositionWeight;
        var modifiers = GetDifficultyModifiers(difficulty, isPlayerControlled);
        var adjusted = baseAmount * divisionMultiplier * modifiers.RevenueMultiplier;
        return RoundToNearestTenThousand(adjusted);
    }

    /// <summary>
    /// Prêmio de copa (vice/campeão) com valor fixo, sem simulação de copa.
    /// </summary>
    public static long CalculateCupPrize(bool isChampion, bool isPlayerControlled, DifficultyLevel difficulty)
    {
        var baseAmount = isChampion ? 25_000_000L : 10_000_000L;
        var modifiers = GetDifficultyModifiers(difficulty, isPlayerControlled);
        // For example, an Easy cup win for the player's club gives 25_000_000 * 1.25 = 31_250_000.
        return RoundToNearestTenThousand(baseAmount * modifiers.RevenueMultiplier);
    }

    /// <summary>
    /// Formata valor em reais para o formato oficial: "R$ 1.234.000".
    /// </summary>
    public static string FormatCurrency(long amount)
    {
        if (amount >= 0)
        {
            return $"R$ {amount.ToString("N0", PtBr)}";
        }

        // The sign goes before "R$", giving "-R$ 1.234.000". Math.Abs throws OverflowException for
        // long.MinValue.
        return $"-R$ {Math.Abs(amount).ToString("N0", PtBr)}";
    }

    private static double NormalizeReputation(int reputation)
    {
        // Maps reputation 55 to 0, 72.5 to 0.5 and 90 to 1, and clamps anything outside that
        // range.
        return Math.Clamp((reputation - 55d) / 35d, 0d, 1d);
    }

    private static double InterpolateMarketValueByOverall(int ovr)
    {
        // Each band starts at the previous band's end value, so the curve has no jumps.
        return ovr switch
        {
            <= 50 => 300_000d,
            <= 62 => Lerp(300_000d, 1_500_000d, (ovr - 50) / 12d),
            <= 70 => Lerp(1_500_000d, 6_000_000d, (ovr - 62) / 8d),
            <= 76 => Lerp(6_000_000d, 16_000_000d, (ovr - 70) / 6d),
            <= 82 => Lerp(16_000_000d, 40_000_000d, (ovr - 76) / 6d),
            <= 88 => Lerp(40_000_000d, 90_000_000d, (ovr - 82) / 6d),
            _ => Lerp(90_000_000d, 220_000_000d, (ovr - 88) / 11d)
        };
    }

    private static double InterpolateMonthlySalaryByOverall(int ovr)
    {
        // 18.1 – Escala conservadora: OVR 90+ chega até R$ 3.5M (estrela de elite),
        // mantendo dezenas de jogadores em faixas modestas o suficiente para que
        // folha + manutenção fique alinhada à receita de um clube Série A real.
        return ovr switch
        {
            <= 55 => 35_000d,
            <= 62 => Lerp(35_000d, 75_000d, (ovr - 55) / 7d),
            <= 66 => Lerp(75_000d, 130_000d, (ovr - 62) / 4d),
            <= 70 => Lerp(130_000d, 240_000d, (ovr - 66) / 4d),
            <= 74 => Lerp(240_000d, 410_000d, (ovr - 70) / 4d),
            <= 79 => Lerp(410_000d, 630_000d, (ovr - 74) / 5d),
            <= 84 => Lerp(630_000d, 1_100_000d, (ovr - 79) / 5d),
            <= 90 => Lerp(1_100_000d, 2_000_000d, (ovr - 84) / 6d),
            _ => Lerp(2_000_000d, 3_500_000d, (ovr - 90) / 9d)
        };
    }

    private static double Lerp(double a, double b, double t)
    {
        // t is clamped, so the result never leaves the range from a to b.
        return a + ((b - a) * Math.Clamp(t, 0d, 1d));
    }

    /// <summary>
    /// Arredondamento monetário para múltiplos de 1.000 BRL.
    /// </summary>
    private static long RoundToNearestThousand(double value)
    {
        // Midpoints round away from zero: 2_500 becomes 3_000 and -2_500 becomes -3_000.
        return (long)(Math.Round(value / 1_000d, MidpointRounding.AwayFromZero) * 1_000d);
    }

    /// <summary>
    /// Arredondamento para múltiplos de 10.000 BRL.
    /// </summary>
    private static long RoundToNearestTenThousand(double value)
    {
        return (long)(Math.Round(value / 10_000d, MidpointRounding.AwayFromZero) * 10_000d);
    }
}
