/*
 * Validates the player's custom club choices against a pack and builds the club by rewriting the
 * pack's starting slot. GetStartingSlot picks that slot. Prepare normalizes the inputs and
 * computes one error per field. It then returns either a draft with the errors and no club, or a
 * draft with the new club and no errors.
 */
namespace FenlaNia.Core.Packs;

/// <summary>
/// Valida o clube criado pelo jogador e o encaixa no slot inicial do pack.
/// </summary>
public sealed record CustomClubOptions(
    string Name,
    string Abbreviation,
    string PrimaryColor,
    string SecondaryColor)
{
    public const string DefaultStadiumName = "Estádio Municipal";
    public const int StadiumNameMaxLength = 120;

    public string StadiumName { get; init; } = DefaultStadiumName;

    public CrestModel CrestModel { get; init; } = CrestModel.Classico;

    /// <summary>
    /// Picks the club with the highest DivisionLevel, then breaks ties by lowest reputation, then
    /// lowest squad level, then lowest Id. First throws when the pack has no clubs.
    /// </summary>
    public static ClubDefinition GetStartingSlot(ClubPack pack) =>
        pack.Clubs
            .OrderByDescending(c => c.DivisionLevel)
            .ThenBy(c => c.InitialReputation)
            .ThenBy(c => c.TargetSquadLevel)
            .ThenBy(c => c.Id)
            .First();

    public CustomClubDraft Prepare(ClubPack pack)
    {
        ClubDefinition slot = GetStartingSlot(pack);
        string name = Name.Trim();
        string abbreviation = Abbreviation.Trim().ToUpperInvariant();
        string stadiumName = string.IsNullOrWhiteSpace(StadiumName)
            ? DefaultStadiumName
            : StadiumName.Trim();
        // Leaving out the slot lets the player reuse the name or abbreviation of the club being
        // replaced.
        IEnumerable<ClubDefinition> others = pack.Clubs.Where(c => c.Id != slot.Id);
        // Checks run on the trimmed name. Length and control characters are checked first, and a
        // duplicate counts against both the Name and the ShortName of other clubs, ignoring case.
        string? nameError = name.Length is < 2 or > 40
            || name.Any(char.IsControl)
            ? "Use de 2 a 40 caracteres no nome do clube."
            : others.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(c.ShortName, name, StringComparison.OrdinalIgnoreCase))
                ? "Esse nome já é usado por outro clube. Escolha outro."
                : null;
        // The abbreviation is already uppercased, so "fla" passes as "FLA", while a letter outside
        // A–Z such as "Ç" fails.
        string? abbreviationError =
            abbreviation.Length is not 3 || abbreviation.Any(ch => !char.IsAsciiLetterUpper(ch))
                ? "Use exatamente 3 letras de A a Z na sigla."
                : others.Any(c => string.Equals(
                    c.Abbreviation,
                    abbreviation,
                    StringComparison.OrdinalIgnoreCase))
                    ? "Essa sigla já é usada por outro clube. Escolha outra."
                    : null;
        // Colors are compared ignoring case, so "#1a2b3c" and "#1A2B3C" count as the same color
        // and are rejected.
        string? colorError = !IsHexColor(PrimaryColor)
            || !IsHexColor(SecondaryColor)
            || string.Equals(PrimaryColor, SecondaryColor, StringComparison.OrdinalIgnoreCase)
            ? "Escolha duas cores diferentes para o escudo."
            : null;
        string? stadiumNameError = stadiumName.Length > StadiumNameMaxLength
            ? $"Use até {StadiumNameMaxLength} caracteres no nome do estádio."
            : null;

        // Every field is validated before this return, so all errors can be shown at once.
        if (nameError is not null
            || abbreviationError is not null
            || colorError is not null
            || stadiumNameError is not null)
        {
            return new CustomClubDraft(
                null,
                nameError,
                abbreviationError,
                colorError)
            {
                StadiumNameError = stadiumNameError,
            };
        }

        // The new club keeps the slot's Id, division and other values and gets an empty rival
        // list. Its colors are stored in uppercase, and an undefined CrestModel falls back to
        // Classico.
        return new CustomClubDraft(
            slot with
            {
                Name = name,
                ShortName = name,
                Abbreviation = abbreviation,
                PrimaryColor = PrimaryColor.ToUpperInvariant(),
                SecondaryColor = SecondaryColor.ToUpperInvariant(),
                CrestFile = CrestModelCodec.ToCrestFile(
                    Enum.IsDefined(CrestModel) ? CrestModel : CrestModel.Classico),
                StadiumName = stadiumName,
                RivalIds = Array.Empty<int>(),
            },
            null,
            null,
            null);
    }

    /// <summary>
    /// Requires "#" followed by six hex digits, so short forms like "#FFF" fail.
    /// </summary>
    private static bool IsHexColor(string color) =>
        color.Length == 7
        && color[0] == '#'
        && color.Skip(1).All(char.IsAsciiHexDigit);
}

public sealed record CustomClubDraft(
    ClubDefinition? Club,
    string? NameError,
    string? AbbreviationError,
    string? ColorError)
{
    public string? StadiumNameError { get; init; }
}
