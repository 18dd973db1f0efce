/*
 * Holds a player's eight ratings and checks that each lies within 0 to 100 inclusive. Validate
 * throws on the first rating that is out of range.
 */
namespace FenlaNia.Engine.Contracts;

public sealed record PlayerAttributes(
    int Velocidade,
    int Finalizacao,
    int Passe,
    int Tecnica,
    int Defesa,
    int Forca,
    int Resistencia,
    int Goleiro)
{
    public void Validate()
    {
        // The checks run in declaration order, so only the first bad rating is reported.
        ValidateRange(Velocidade, nameof(Velocidade));
        ValidateRange(Finalizacao, nameof(Finalizacao));
        ValidateRange(Passe, nameof(Passe));
        ValidateRange(Tecnica, nameof(Tecnica));
        ValidateRange(Defesa, nameof(Defesa));
        ValidateRange(Forca, nameof(Forca));
        ValidateRange(Resistencia, nameof(Resistencia));
        ValidateRange(Goleiro, nameof(Goleiro));
    }

    private static void ValidateRange(int value, string name)
    {
        // Both ends are allowed: 0 and 100 pass, while -1 or 101 throws with the field's name and
        // the value that failed.
        if (value is < 0 or > 100)
        {
            throw new ArgumentOutOfRangeException(name, value, $"{name} deve estar entre 0 e 100.");
        }
    }
}
