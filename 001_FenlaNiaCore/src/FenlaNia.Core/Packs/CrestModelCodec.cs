/*
 * Stores a crest model as a CrestFile string by adding a prefix to its lowercase enum name, and
 * reads such strings back. Reading returns null for null input, a missing prefix, an unknown name
 * or an undefined value.
 */
namespace FenlaNia.Core.Packs;

/// <summary>
/// Codifica modelos no formato único e retrocompatível de CrestFile.
/// </summary>
public static class CrestModelCodec
{
    public const string Prefix = "modelo:";

    public static string ToCrestFile(CrestModel model) =>
        Prefix + model.ToString().ToLowerInvariant();

    public static CrestModel? FromCrestFile(string? crestFile)
    {
        if (crestFile is null || !crestFile.StartsWith(
                Prefix,
                StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Enum.TryParse also accepts numeric text such as "7", so IsDefined rejects numbers that
        // match no declared member.
        return Enum.TryParse(
            crestFile[Prefix.Length..],
            ignoreCase: true,
            out CrestModel model)
            && Enum.IsDefined(model)
                ? model
                : null;
    }

    /// <summary>
    /// Any model not matched here falls back to the generic label.
    /// </summary>
    public static string DisplayName(CrestModel model) =>
        model switch
        {
            CrestModel.Classico => "Clássico",
            CrestModel.Listrado => "Listrado",
            CrestModel.Redondo => "Redondo",
            _ => "Brasão",
        };
}
