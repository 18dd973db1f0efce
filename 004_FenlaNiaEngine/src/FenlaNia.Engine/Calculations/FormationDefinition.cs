/*
 * Holds, for each supported formation, a fixed list of eleven slots, each pairing a position with
 * a field flank, and answers lookups on those lists by formation. Every list starts with GOL at
 * index 0, and a slot's index is the same in the position-only view and in the flanked view, so
 * the two can be read side by side. The position-only arrays are built once from the flanked lists
 * when the class is first used, so no call allocates. Any Formation value without a case in the
 * switches throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Immutable;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Retorna os slots de posição de cada formação tática.
/// Fonte de verdade para a ordem dos slots na formação.
/// </summary>
public static class FormationDefinition
{
    /// <summary>
    /// The order of entries is the slot order: index i here is the slot index accepted by
    /// GetSlotFlank and the position at index i of GetSlots. Reordering entries changes which slot
    /// a given index refers to.
    /// </summary>
    private static readonly ImmutableArray<FormationSlot> SlotDefinitions442 =
        [
            new FormationSlot(PlayerPosition.GOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.LE,  FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.LD,  FieldFlank.Direita),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
        ];

    /// <summary>
    /// In every formation that uses PON, the Esquerda entry comes before the Direita entry, just as
    /// LE comes before LD.
    /// </summary>
    private static readonly ImmutableArray<FormationSlot> SlotDefinitions433 =
        [
            new FormationSlot(PlayerPosition.GOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.LE,  FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.LD,  FieldFlank.Direita),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Direita),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
        ];

    private static readonly ImmutableArray<FormationSlot> SlotDefinitions4231 =
        [
            new FormationSlot(PlayerPosition.GOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.LE,  FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.LD,  FieldFlank.Direita),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Direita),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
        ];

    /// <summary>
    /// This is the only list with three ZAG entries, so its LE, LD and later slots sit one index
    /// further along than in the other formations.
    /// </summary>
    private static readonly ImmutableArray<FormationSlot> SlotDefinitions352 =
        [
            new FormationSlot(PlayerPosition.GOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.LE,  FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.LD,  FieldFlank.Direita),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
        ];

    private static readonly ImmutableArray<FormationSlot> SlotDefinitions451 =
        [
            new FormationSlot(PlayerPosition.GOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.LE,  FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.LD,  FieldFlank.Direita),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Direita),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
        ];

    /// <summary>
    /// Two PON and two CA entries fit because this list has a single VOL and a single MEI.
    /// </summary>
    private static readonly ImmutableArray<FormationSlot> SlotDefinitions424 =
        [
            new FormationSlot(PlayerPosition.GOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.ZAG, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.LE,  FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.LD,  FieldFlank.Direita),
            new FormationSlot(PlayerPosition.VOL, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.MEI, FieldFlank.Centro),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Esquerda),
            new FormationSlot(PlayerPosition.PON, FieldFlank.Direita),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
            new FormationSlot(PlayerPosition.CA,  FieldFlank.Centro),
        ];

    /// <summary>
    /// Static field initializers run in textual order, so these must stay below the slot lists they
    /// read; placed above them, ExtractPositions would receive default arrays and fail.
    /// </summary>
    private static readonly ImmutableArray<PlayerPosition> Slots442 = ExtractPositions(SlotDefinitions442);
    private static readonly ImmutableArray<PlayerPosition> Slots433 = ExtractPositions(SlotDefinitions433);
    private static readonly ImmutableArray<PlayerPosition> Slots4231 = ExtractPositions(SlotDefinitions4231);
    private static readonly ImmutableArray<PlayerPosition> Slots352 = ExtractPositions(SlotDefinitions352);
    private static readonly ImmutableArray<PlayerPosition> Slots451 = ExtractPositions(SlotDefinitions451);
    private static readonly ImmutableArray<PlayerPosition> Slots424 = ExtractPositions(SlotDefinitions424);

    /// <summary>
    /// Returns the shared cached array rather than a copy.
    /// </summary>
    public static ImmutableArray<PlayerPosition> GetSlots(Formation formation) =>
        formation switch
        {
            Formation.F442 => Slots442,
            Formation.F433 => Slots433,
            Formation.F4231 => Slots4231,
            Formation.F352 => Slots352,
            Formation.F451 => Slots451,
            Formation.F424 => Slots424,
            _ => throw new ArgumentOutOfRangeException(nameof(formation), formation, "Formação inválida.")
        };

    /// <summary>
    /// Retorna os slots de posição com flanco de cada formação tática.
    /// </summary>
    public static ImmutableArray<FormationSlot> GetSlotDefinitions(Formation formation) =>
        formation switch
        {
            Formation.F442 => SlotDefinitions442,
            Formation.F433 => SlotDefinitions433,
            Formation.F4231 => SlotDefinitions4231,
            Formation.F352 => SlotDefinitions352,
            Formation.F451 => SlotDefinitions451,
            Formation.F424 => SlotDefinitions424,
            _ => throw new ArgumentOutOfRangeException(nameof(formation), formation, "Formação inválida.")
        };

    /// <summary>
    /// Retorna o flanco (Esquerda / Direita / Centro) de um slot numa formação.
    /// </summary>
    public static FieldFlank GetSlotFlank(Formation formation, int slotIndex)
    {
        // An unknown formation throws here, before the index is checked.
        var definitions = GetSlotDefinitions(formation);
        // Casting to uint turns a negative index into a very large value, so one comparison
        // rejects both negative and too-large indices; for example, -1 becomes 4294967295, which
        // is not below 11.
        if ((uint)slotIndex >= (uint)definitions.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(slotIndex), slotIndex,
                $"Índice de slot deve estar entre 0 e {definitions.Length - 1}.");
        }

        // Example: F433 with index 8 reads the first PON entry and returns Esquerda, and index 9
        // returns Direita.
        return definitions[slotIndex].Flank;
    }

    /// <summary>
    /// Gives the human-readable label for a formation and throws on an unknown value, like the slot
    /// lookups.
    /// </summary>
    public static string GetDisplayName(Formation formation) =>
        formation switch
        {
            Formation.F442 => "4-4-2",
            Formation.F433 => "4-3-3",
            Formation.F4231 => "4-2-3-1",
            Formation.F352 => "3-5-2",
            Formation.F451 => "4-5-1",
            Formation.F424 => "4-2-4",
            _ => throw new ArgumentOutOfRangeException(nameof(formation), formation, "Formação inválida.")
        };

    /// <summary>
    /// Projects each flanked slot to its position while keeping order, so index i in the result
    /// matches index i in the input.
    /// </summary>
    private static ImmutableArray<PlayerPosition> ExtractPositions(ImmutableArray<FormationSlot> definitions)
    {
        // The capacity is set to the exact length because MoveToImmutable requires the count to
        // equal the capacity.
        var builder = ImmutableArray.CreateBuilder<PlayerPosition>(definitions.Length);
        foreach (var slot in definitions)
        {
            builder.Add(slot.Position);
        }
        // MoveToImmutable hands over the builder's storage without copying; it throws
        // InvalidOperationException if fewer items were added than the capacity.
        return builder.MoveToImmutable();
    }
}
