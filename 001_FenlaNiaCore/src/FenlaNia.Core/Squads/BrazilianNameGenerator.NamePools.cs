/*
 * Holds the fixed pools of Brazilian names and nicknames that the generator draws from, as static
 * readonly arrays plus one dictionary. The two filtered arrays are computed from FirstNames when
 * the type initializes, so they depend on FirstNames being assigned first. Static initializers in
 * one file run in textual order, so FirstNames must stay above the filters that read it. The rest
 * are independent literal lists, and some of them overlap on purpose-free terms without being
 * linked to each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.Squads;

public static partial class BrazilianNameGenerator
{
    /// <summary>
    /// One given name with its optional variant forms; null marks a form the name lacks. As a
    /// positional sealed record it has value equality, and its properties are init-only. An entry
    /// may repeat the same string in two slots, as "Carlos" does with "Cacá" for both Abbreviation
    /// and DerivedNickname.
    /// </summary>
    private sealed record FirstNameEntry(
        string Name,
        string? Diminutive,
        string? Augmentative,
        string? Abbreviation,
        string? DerivedNickname);

    /// <summary>
    /// Master list of given names that both filtered pools below are derived from. Adding or
    /// editing an entry here changes those pools too, because they are built from this array at
    /// type initialization and are not refreshed afterwards.
    /// </summary>
    private static readonly FirstNameEntry[] FirstNames =
    {
        new("Adriano", "Adrianinho", "Adrianão", "Adri", "Didi"),
        new("Alexandre", "Alexandrinho", "Xandão", "Xande", "Alê"),
        new("Anderson", "Andersinho", "Andersão", null, "Derson"),
        new("Antônio", "Toninho", "Tonhão", "Tonho", "Tonho"),
        new("Arthur", "Arthurzinho", "Arthurzão", null, null),
        new("Augusto", "Augustinho", "Augustão", null, "Guto"),
        new("Bernardo", "Bernardinho", "Bernardão", null, "Bê"),
        new("Breno", "Breninho", "Brenão", null, null),
        new("Bruno", "Bruninho", "Brunão", null, null),
        new("Caio", "Caiozinho", "Caião", null, null),
        new("Carlos", "Carlinhos", "Carlão", "Cacá", "Cacá"),
        new("Cássio", "Cassinho", "Cassião", null, null),
        new("César", "Cesinha", "Cesão", null, null),
        new("Cláudio", "Claudinho", "Claudião", null, "Cacau"),
        new("Cristiano", "Cristianinho", "Cristianão", "Cris", "Cris"),
        new("Daniel", "Danielzinho", "Danielzão", "Dani", "Dani"),
        new("Danilo", "Danilinho", "Danilão", null, "Nilo"),
        new("Davi", "Davizinho", "Davizão", null, null),
        new("Diego", "Dieguinho", "Diegão", "Di", "Di"),
        new("Douglas", "Douglinhas", "Douglão", null, null),
        new("Eduardo", "Duduzinho", "Dudão", "Edu", "Dudu"),
        new("Erick", "Erickinho", "Erickão", null, null),
        new("Evandro", "Evandrinho", "Evandrão", null, "Vando"),
        new("Fábio", "Fabinho", "Fabião", null, null),
        new("Felipe", "Felipinho", "Felipão", "Lipe", "Lipe"),
        new("Fernando", "Fernandinho", "Fernandão", "Nando", "Nando"),
        new("Flávio", "Flavinho", "Flavião", null, null),
        new("Francisco", "Chiquinho", "Chicão", "Chico", "Chico"),
        new("Gabriel", "Gabrielzinho", "Gabrielzão", "Gabi", "Biel"),
        new("Gilberto", "Gilbertinho", "Gilbertão", null, "Giba"),
        new("Guilherme", "Guilherminho", "Guilhermão", "Gui", "Gui"),
        new("Gustavo", "Gustavinho", "Gustavão", "Gu", "Guga"),
        new("Henrique", "Henriquinho", "Henricão", "Rique", "Rique"),
        new("Hugo", "Huguinho", "Hugão", null, null),
        new("Igor", "Igorzinho", "Igorão", null, null),
        new("Jair", "Jairzinho", "Jairzão", null, null),
        new("João", "Joãozinho", "Joãozão", null, null),
        new("Jorge", "Jorginho", "Jorgão", null, null),
        new("José", "Zezinho", "Zezão", "Zé", "Zeca"),
        new("Júlio", "Julinho", "Julião", "Jú", "Juju"),
        new("Leandro", "Leandrinho", "Leandrão", "Lê", "Lê"),
        new("Leonardo", "Leozinho", "Leozão", "Léo", "Léo"),
        new("Luan", "Luanzinho", "Luanzão", null, null),
        new("Lucas", "Luquinhas", "Lucão", null, null),
        new("Luciano", "Lucianinho", "Lucianão", "Lu", "Luci"),
        new("Luiz", "Luizinho", "Luizão", null, null),
        new("Manoel", "Manelzinho", "Manelão", "Mané", "Mané"),
        new("Marcelo", "Marcelinho", "Marcelão", "Celo", "Tchelo"),
        new("Márcio", "Marcinho", "Marcião", null, null),
        new("Marcos", "Marquinhos", "Marcão", null, null),
        new("Matheus", "Mateuzinho", "Mateuzão", "Teteu", "Teteu"),
        new("Maurício", "Mauricinho", "Mauricião", "Mau", "Mau"),
        new("Miguel", "Miguelzinho", "Miguelzão", null, null),
        new("Murilo", "Murilinho", "Murilão", null, "Mumu"),
        new("Otávio", "Otavinho", "Otavião", null, "Tatá"),
        new("Paulo", "Paulinho", "Paulão", null, "Popó"),
        new("Pedro", "Pedrinho", "Pedrão", null, "Pepê"),
        new("Rafael", "Rafinha", "Rafão", "Rafa", "Rafa"),
        new("Ramon", "Ramonzinho", "Ramonzão", null, null),
        new("Renan", "Renanzinho", "Renanzão", null, null),
        new("Renato", "Renatinho", "Renatão", null, null),
        new("Ricardo", "Ricardinho", "Ricardão", "Rica", "Rica"),
        new("Roberto", "Robertinho", "Robertão", "Beto", "Beto"),
        new("Robson", "Robinho", "Robsonzão", null, null),
        new("Rodrigo", "Rodriguinho", "Rodrigão", "Digo", "Digo"),
        new("Rogério", "Rogerinho", "Rogerão", null, "Róger"),
        new("Samuel", "Samuelzinho", "Samuelzão", null, null),
        new("Sandro", "Sandrinho", "Sandrão", null, null),
        new("Sebastião", "Tiãozinho", "Tiãozão", "Tião", "Tião"),
        new("Sérgio", "Serginho", "Serjão", null, null),
        new("Thiago", "Thiaguinho", "Thiagão", "Thi", "Thi"),
        new("Vinícius", "Vinicinho", "Vinizão", "Vini", "Vini"),
        new("Vitor", "Vitinho", "Vitão", null, null),
        new("Wesley", "Weslinho", "Weslão", null, null),
        new("Yuri", "Yurizinho", "Yurizão", null, null),
    };

    /// <summary>
    /// Subset of FirstNames with a non-null, non-empty Abbreviation, in the same order. "Adriano"
    /// ("Adri") is kept and "Arthur" (null) is dropped. This must stay below FirstNames: if it ran
    /// first, Where would receive null and throw, and the type initializer would fail.
    /// </summary>
    private static readonly FirstNameEntry[] AbbreviatedFirstNames =
        FirstNames.Where(f => !string.IsNullOrEmpty(f.Abbreviation)).ToArray();

    /// <summary>
    /// Subset with a usable DerivedNickname, filtered independently of Abbreviation. The two
    /// subsets therefore differ: "Anderson" has no Abbreviation but has "Derson", so it appears
    /// here and not in AbbreviatedFirstNames.
    /// </summary>
    private static readonly FirstNameEntry[] DerivedNicknameFirstNames =
        FirstNames.Where(f => !string.IsNullOrEmpty(f.DerivedNickname)).ToArray();

    /// <summary>
    /// Plain strings for a second given name. They are not FirstNameEntry records, so no diminutive
    /// or nickname data comes with them.
    /// </summary>
    private static readonly string[] SecondPrenames =
    {
        "Henrique", "Eduardo", "César", "Roberto", "Carlos", "Felipe", "Gabriel", "Augusto", "Fernando", "Vinícius",
    };

    /// <summary>
    /// Fixed pairs of given names kept together as units. A first half can repeat across pairs,
    /// with "Luiz" appearing in four of them. The halves are bare strings with no link to
    /// FirstNames, so a half such as "Victor" has no variant forms anywhere in this data.
    /// </summary>
    private static readonly (string First, string Second)[] CompoundFirstNames =
    {
        ("Luiz", "Fernando"),
        ("João", "Pedro"),
        ("Pedro", "Henrique"),
        ("Carlos", "Eduardo"),
        ("Marcos", "Vinícius"),
        ("Paulo", "Henrique"),
        ("Luiz", "Gustavo"),
        ("João", "Victor"),
        ("João", "Paulo"),
        ("João", "Gabriel"),
        ("José", "Carlos"),
        ("José", "Roberto"),
        ("Paulo", "Roberto"),
        ("Antônio", "Carlos"),
        ("Júlio", "César"),
        ("Vitor", "Hugo"),
        ("Caio", "César"),
        ("Luiz", "Felipe"),
        ("Lucas", "Gabriel"),
        ("Matheus", "Henrique"),
        ("Pedro", "Lucas"),
        ("Davi", "Luiz"),
        ("Marcos", "Antônio"),
        ("Paulo", "César"),
        ("Rafael", "Henrique"),
        ("Bruno", "Henrique"),
        ("Gabriel", "Henrique"),
        ("Lucas", "Eduardo"),
        ("Carlos", "Henrique"),
        ("Luiz", "Henrique"),
    };

    /// <summary>
    /// Surname pool. Only some of these names have an entry in LastNameConnectors; the rest, such
    /// as "Pereira", have none.
    /// </summary>
    private static readonly string[] LastNames =
    {
        "Silva", "Santos", "Oliveira", "Souza", "Pereira", "Costa",
        "Rodrigues", "Almeida", "Nascimento", "Lima", "Araújo", "Ribeiro",
        "Carvalho", "Gomes", "Martins", "Barbosa", "Ferreira", "Rocha",
        "Dias", "Moreira", "Cardoso", "Teixeira", "Moura", "Cavalcanti",
        "Freitas", "Batista", "Nunes", "Mendes", "Campos", "Vieira",
        "Pires", "Monteiro", "Machado", "Andrade", "Ramos", "Reis",
        "Correia", "Farias", "Lopes", "Soares", "Duarte", "Borges",
        "Azevedo", "Cunha", "Viana", "Siqueira", "Nogueira", "Macedo",
        "Barros", "Pinheiro", "Medeiros", "Pacheco", "Tavares", "Amaral",
        "Guimarães", "Coutinho", "Bastos", "Aguiar", "Xavier", "Miranda",
    };

    /// <summary>
    /// Maps a surname to the particle that goes before it ("da", "dos", "de" or "do"). The ordinal
    /// comparer matches exact case and accents, so "Araújo" is found and "Araujo" is not. A name
    /// missing from the map fails TryGetValue and throws KeyNotFoundException through the indexer.
    /// The initializer uses indexer assignment, so a repeated key would overwrite the earlier value
    /// instead of throwing.
    /// </summary>
    private static readonly Dictionary<string, string> LastNameConnectors = new(StringComparer.Ordinal)
    {
        ["Silva"] = "da",
        ["Costa"] = "da",
        ["Rocha"] = "da",
        ["Cunha"] = "da",
        ["Santos"] = "dos",
        ["Reis"] = "dos",
        ["Oliveira"] = "de",
        ["Souza"] = "de",
        ["Almeida"] = "de",
        ["Lima"] = "de",
        ["Araújo"] = "de",
        ["Carvalho"] = "de",
        ["Freitas"] = "de",
        ["Moura"] = "de",
        ["Andrade"] = "de",
        ["Nascimento"] = "do",
    };

    /// <summary>
    /// Standalone nicknames. Many also appear in CompoundNicknames, but the arrays are separate, so
    /// editing one does not change the other.
    /// </summary>
    private static readonly string[] OtherNicknames =
    {
        "Fumaça", "Tigre", "Flecha", "Foguete", "Muralha", "Pantera",
        "Falcão", "Gavião", "Maestro", "Xerife", "Tanque", "Bala", "Canhão",
        "Raio", "Pimenta", "Pingo", "Coringa", "Bomba", "Sombra", "Trator",
        "Relâmpago", "Escorpião", "Mosquito", "Formiga", "Esquilo", "Touro",
        "Bruxo", "Mago", "Cometa", "Torpedo",
    };

    /// <summary>
    /// Nickname pool that shares many terms with OtherNicknames and adds some of its own, such as
    /// "Lobo", "Urso" and "Zico".
    /// </summary>
    private static readonly string[] CompoundNicknames =
    {
        "Tigre", "Falcão", "Pantera", "Flecha", "Fumaça", "Bala", "Raio",
        "Gavião", "Pimenta", "Xerife", "Maestro", "Touro", "Coringa",
        "Sombra", "Canhão", "Lobo", "Urso", "Pingo", "Nino", "Dico",
        "Tico", "Zico", "Bomba", "Cometa",
    };

    /// <summary>
    /// Regional demonyms and state names used as nicknames.
    /// </summary>
    private static readonly string[] GeographicNicknames =
    {
        "Capixaba", "Paulista", "Carioca", "Mineiro", "Gaúcho", "Baiano",
        "Goiano", "Cearense", "Paraense", "Paranaense", "Catarinense",
        "Pernambucano", "Potiguar", "Paraibano", "Alagoano", "Sergipano",
        "Maranhense", "Piauiense", "Amazonense", "Ceará", "Bahia", "Pará",
        "Sergipe", "Goiás", "Piauí",
    };

    /// <summary>
    /// Place names that mix demonyms and state names shared with GeographicNicknames with city
    /// names that appear only here, such as "Recife" and "Niterói". Both arrays are literals, so
    /// overlapping terms must be edited in each one separately.
    /// </summary>
    private static readonly string[] Localities =
    {
        "Paulista", "Carioca", "Mineiro", "Gaúcho", "Baiano", "Capixaba",
        "Goiano", "Cearense", "Paraense", "Paranaense", "Pernambucano",
        "Ceará", "Bahia", "Pará", "Goiás",
        "Recife", "Curitiba", "Fortaleza", "Manaus", "Campinas",
        "Londrina", "Maringá", "Sorocaba", "Bauru", "Uberaba", "Belém",
        "Pelotas", "Niterói",
    };
}
