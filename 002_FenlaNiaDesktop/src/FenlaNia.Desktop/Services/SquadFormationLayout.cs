/*
 * Presentation helpers for the squad and tactics screens. GetSlotCoordinates turns a formation's
 * slot definitions into points on a unit pitch. It chooses x from the slot's flank and y from its
 * position, and spreads central slots of the same position evenly around the middle. The remaining
 * static methods map enums to Portuguese labels and sector colours, turn calculator ratings into
 * 0-100 integers and stars, and build a contract-end label. They share no state beyond a cached
 * pt-BR culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FenlaNia.Core;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Slot de uma formação desenhado no campo: índice na formação, slot da escalação (1-11),
/// posição do slot e coordenadas normalizadas (0-1; ataque no topo, defesa embaixo).
/// </summary>
public sealed record PitchSlotCoordinate(
    int SlotIndex,
    int LineupSlot,
    PlayerPosition SlotPosition,
    double NormalizedX,
    double NormalizedY);

/// <summary>
/// Tamanho do campo (canvas) em que os slots das táticas são desenhados.
/// </summary>
public static class TacticsLayout
{
    public const double PitchWidth = 520d;
    public const double PitchHeight = 560d;
}

/// <summary>
/// Disposição das formações no campo e rótulos/cores de posição usados pelas telas de elenco e táticas.
/// </summary>
public static class SquadFormationLayout
{
    /// <summary>
    /// Cached once and used to format the contract year.
    /// </summary>
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    /// <summary>Posturas da mais defensiva à mais ofensiva.</summary>
    public static IReadOnlyList<TacticalPosture> OrderedPostures { get; } =
    [
        TacticalPosture.RetrancaMaxima,
        TacticalPosture.Defensiva,
        TacticalPosture.Equilibrada,
        TacticalPosture.Ofensiva,
        TacticalPosture.TudoOuNada,
    ];

    /// <summary>
    /// Coordenadas dos 11 slots da formação, na ordem de <see cref="FormationDefinition.GetSlotDefinitions"/>.
    /// </summary>
    public static IReadOnlyList<PitchSlotCoordinate> GetSlotCoordinates(Formation formation)
    {
        var slots = FormationDefinition.GetSlotDefinitions(formation);
        // Three or more central ZAG slots mark a back three, which moves the full-backs forward to
        // wing-back height.
        bool backThree = CountCentral(slots, PlayerPosition.ZAG) >= 3;
        var coordinates = new List<PitchSlotCoordinate>(slots.Length);
        for (int index = 0; index < slots.Length; index++)
        {
            var slot = slots[index];
            // Flank slots get fixed x values; only centre slots go through CentralX.
            double x = slot.Flank switch
            {
                FieldFlank.Esquerda => 0.14,
                FieldFlank.Direita => 0.86,
                _ => CentralX(slots, index),
            };
            // y falls from 0.89 for the keeper to 0.12 for the default case, which covers CA and
            // any position not listed. Full-backs sit at 0.66 beside a back four but at 0.50
            // beside a back three.
            double y = slot.Position switch
            {
                PlayerPosition.GOL => 0.89,
                PlayerPosition.ZAG => 0.72,
                PlayerPosition.LD or PlayerPosition.LE => backThree ? 0.50 : 0.66,
                PlayerPosition.VOL => 0.56,
                PlayerPosition.MEI => 0.40,
                PlayerPosition.PON => 0.25,
                _ => 0.12,
            };
            // LineupSlot is the 1-based twin of SlotIndex, so slot index 0 maps to lineup slot 1.
            coordinates.Add(new PitchSlotCoordinate(index, index + 1, slot.Position, x, y));
        }

        return coordinates;
    }

    /// <summary>
    /// Counts slots of the given position in the centre lane only; flank slots of that position are
    /// ignored.
    /// </summary>
    private static int CountCentral(IReadOnlyList<FormationSlot> slots, PlayerPosition position)
    {
        int count = 0;
        foreach (var slot in slots)
        {
            if (slot.Position == position && slot.Flank == FieldFlank.Centro)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// A central slot's x comes from its rank among the earlier central slots of the same position,
    /// spread evenly across a band around 0.5. Two central ZAG give order 0 → 0.5 - 0.14 = 0.36 and
    /// order 1 → 0.36 + 0.28 = 0.64. Three give 0.28, 0.50 and 0.72.
    /// </summary>
    private static double CentralX(IReadOnlyList<FormationSlot> slots, int index)
    {
        var position = slots[index].Position;
        int count = CountCentral(slots, position);
        int order = 0;
        for (int i = 0; i < index; i++)
        {
            if (slots[i].Position == position && slots[i].Flank == FieldFlank.Centro)
            {
                order++;
            }
        }

        // A lone central slot stays at 0.5; returning here also keeps count - 1 from being zero in
        // the division below.
        if (count <= 1)
        {
            return 0.5;
        }

        // Three or more slots get the wider band of 0.22 on each side of the centre; two get 0.14.
        double spread = count >= 3 ? 0.22 : 0.14;
        return 0.5 - spread + (2 * spread * order / (count - 1));
    }

    /// <summary>"Carlos Eduardo Silva" → "C. Silva"; nomes de uma palavra ficam inteiros.</summary>
    public static string FormatShortPlayerName(string name)
    {
        // RemoveEmptyEntries ignores repeated and edge spaces, so "  Ana   Souza " still gives "A.
        // Souza". Null or blank input returns an empty string.
        var parts = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length <= 1
            ? (name ?? string.Empty).Trim()
            : $"{parts[0][0]}. {parts[^1]}";
    }

    /// <summary>
    /// Each label switch in this class falls back to the enum member's name for values it doesn't
    /// list.
    /// </summary>
    public static string GetPostureLabel(TacticalPosture posture) => posture switch
    {
        TacticalPosture.RetrancaMaxima => "Retranca Máxima",
        TacticalPosture.Defensiva => "Defensiva",
        TacticalPosture.Equilibrada => "Equilibrada",
        TacticalPosture.Ofensiva => "Ofensiva",
        TacticalPosture.TudoOuNada => "Tudo ou Nada",
        _ => posture.ToString(),
    };

    public static string GetStyleLabel(TacticalStyle style) => style switch
    {
        TacticalStyle.Equilibrado => "Equilibrado",
        TacticalStyle.PosseDeBola => "Posse de Bola",
        TacticalStyle.ContraAtaque => "Contra-ataque",
        TacticalStyle.PressaoAlta => "Pressão Alta",
        _ => style.ToString(),
    };

    public static string GetIntensityLabel(TacticalIntensity intensity) => intensity switch
    {
        TacticalIntensity.Conservadora => "Conservadora",
        TacticalIntensity.Normal => "Normal",
        TacticalIntensity.Intensa => "Intensa",
        _ => intensity.ToString(),
    };

    public static string GetPreferredFootLabel(PreferredFoot foot) => foot switch
    {
        PreferredFoot.Destro => "Destro",
        PreferredFoot.Canhoto => "Canhoto",
        PreferredFoot.Ambidestro => "Ambidestro",
        _ => foot.ToString(),
    };

    public static string GetPositionFullName(Position position) => position switch
    {
        Position.GOL => "Goleiro",
        Position.ZAG => "Zagueiro",
        Position.LD => "Lateral Direito",
        Position.LE => "Lateral Esquerdo",
        Position.VOL => "Volante",
        Position.MEI => "Meia",
        Position.PON => "Ponta",
        Position.CA => "Centroavante",
        _ => position.ToString(),
    };

    /// <summary>Cor do setor (GOL, DEF, MEI, ATA) da posição.</summary>
    public static string GetSectorColorHex(Position position) => GetSector(position) switch
    {
        0 => "#F59E0B",
        1 => "#3B82F6",
        2 => "#10B981",
        _ => "#EF4444",
    };

    /// <summary>
    /// Reuses the Position overload by casting on the underlying enum value; the two badge
    /// overloads below do the same.
    /// </summary>
    public static string GetSectorColorHex(PlayerPosition position) => GetSectorColorHex((Position)position);

    /// <summary>Fundo escuro do selo de posição, no tom do setor.</summary>
    public static string GetSectorBadgeBackgroundHex(Position position) => GetSector(position) switch
    {
        0 => "#3A280A",
        1 => "#172A4A",
        2 => "#11382D",
        _ => "#3B1822",
    };

    public static string GetSectorBadgeBackgroundHex(PlayerPosition position) => GetSectorBadgeBackgroundHex((Position)position);

    /// <summary>Texto claro do selo de posição, no tom do setor.</summary>
    public static string GetSectorBadgeTextHex(Position position) => GetSector(position) switch
    {
        0 => "#FCD34D",
        1 => "#93C5FD",
        2 => "#6EE7B7",
        _ => "#FCA5A5",
    };

    public static string GetSectorBadgeTextHex(PlayerPosition position) => GetSectorBadgeTextHex((Position)position);

    /// <summary>
    /// Sector index used by the three colour lookups: 0 for the keeper, 1 for ZAG, LD and LE, 2 for
    /// VOL and MEI, and 3 for everything else, including PON and CA.
    /// </summary>
    private static int GetSector(Position position) => position switch
    {
        Position.GOL => 0,
        Position.ZAG or Position.LD or Position.LE => 1,
        Position.VOL or Position.MEI => 2,
        _ => 3,
    };

    /// <summary>Jogo aéreo: goleiros pela altura e goleiro; os demais pela altura e força.</summary>
    public static int CalculateAerialRating(Position position, int heightCm, int strength, int goalkeeping)
    {
        // Keepers use the goalkeeping attribute in place of strength.
        double rating = position == Position.GOL
            ? PlayerPerformanceCalculator.CalculateGoalkeeperAerialRating(heightCm, goalkeeping)
            : PlayerPerformanceCalculator.CalculateOutfieldAerialRating(heightCm, strength);
        // The rating is clamped to 0-100 and rounded half away from zero, so 72.5 becomes 73 and a
        // raw 104.2 becomes 100.
        return (int)Math.Round(Math.Clamp(rating, 0d, 100d), MidpointRounding.AwayFromZero);
    }

    /// <summary>Estrelas (1-5) do potencial.</summary>
    public static int CalculatePotentialStars(int potential) => potential switch
    {
        >= 85 => 5,
        >= 78 => 4,
        >= 70 => 3,
        >= 62 => 2,
        _ => 1,
    };

    /// <summary>Fim do contrato pelo ano da temporada: "Até 2028".</summary>
    public static string FormatContractLabel(int contractEndSeason, int currentSeasonNumber, string seasonYearLabel)
    {
        // With a numeric year label, the offset in seasons is added to it: label "2025", current
        // season 1 and contract end 3 give "Até 2027". A non-numeric label falls back to the
        // season number, giving "Até Temp. 3".
        return int.TryParse(seasonYearLabel, NumberStyles.Integer, CultureInfo.InvariantCulture, out int year)
            ? $"Até {(year + contractEndSeason - currentSeasonNumber).ToString(PtBr)}"
            : $"Até Temp. {contractEndSeason}";
    }
}
