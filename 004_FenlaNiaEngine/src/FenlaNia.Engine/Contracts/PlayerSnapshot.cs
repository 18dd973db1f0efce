/*
 * Describes one player entering a match, with defaults of full energy, morale 50 and Destro foot.
 * Validate checks the name, height, energy, morale and foot, then hands the rating checks to
 * PlayerAttributes.
 */
namespace FenlaNia.Engine.Contracts;

public sealed record PlayerSnapshot(
    int PlayerId,
    string Name,
    PlayerPosition PrimaryPosition,
    PlayerPosition? SecondaryPosition,
    PlayerPosition AssignedSlotPosition,
    int HeightCm,
    PlayerAttributes Attributes,
    double InitialEnergy = 100,
    double Morale = 50,
    PreferredFoot PreferredFoot = PreferredFoot.Destro)
{
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            throw new ArgumentException("Nome do jogador é obrigatório.", nameof(Name));
        }

        // Both ends are allowed: 140 and 230 pass, and 139 throws.
        if (HeightCm is < 140 or > 230)
        {
            throw new ArgumentOutOfRangeException(nameof(HeightCm), HeightCm, "Altura deve estar entre 140 e 230 cm.");
        }

        if (InitialEnergy is < 0 or > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(InitialEnergy), InitialEnergy, "Energia inicial deve estar entre 0 e 100.");
        }

        if (Morale is < 0 or > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(Morale), Morale, "Moral deve estar entre 0 e 100.");
        }

        // This catches cast values such as (PreferredFoot)99, which the type system accepts.
        if (!Enum.IsDefined(PreferredFoot))
        {
            throw new ArgumentOutOfRangeException(nameof(PreferredFoot), PreferredFoot, "Pé preferido inválido.");
        }

        // The null check comes before Attributes.Validate, so a missing set gives
        // ArgumentNullException instead of NullReferenceException.
        ArgumentNullException.ThrowIfNull(Attributes);
        Attributes.Validate();
    }
}
