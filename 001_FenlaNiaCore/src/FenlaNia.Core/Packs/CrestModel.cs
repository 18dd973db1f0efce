namespace FenlaNia.Core.Packs;

/// <summary>Fixed set of crest artwork slots clubs may choose from. Ids persist in the schema.</summary>
public enum CrestModel
{
    /// Traditional shield in bold team colors.
    Classico = 1,

    /// Two horizontal bands — evokes vertical/horizontal stripes use.
    Listrado = 2,

    /// Rounded crest with optional ring detail.
    Redondo = 3,

    /// Taller shield silhouette.
    Brasao = 4,
}
