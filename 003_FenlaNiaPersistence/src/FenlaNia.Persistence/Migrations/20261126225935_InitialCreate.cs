/*
 * Creates the initial schema of fourteen independent tables when the migration is applied, then
 * adds their indexes, and drops the same tables when it is rolled back. Up declares tables before
 * indexes because each index needs its table to exist. Every table gets a Guid primary key named
 * Id and no foreign key constraints. Columns that point at other rows, such as PlantaRapidaId or
 * RotaViraBeliscumId, are plain values that the database does not check. Column types use TEXT and
 * INTEGER throughout, so Guid and DateTime values are stored as text and bool values as integers.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace FenlaNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CareerDbContext))]
    [Migration("20261126225935_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row of Combates is keyed to its tournament route by TorneioRotaId, and its
            // place in the bracket is given by Bracket, RodadaIndex, SlotIndex and Indice. The
            // per-side columns come in pairs ending in 1 and 2, one for each participant.
            // Tripulante1, Tripulante2, Vencedor and PerdedorEliminado are nullable, so a row can
            // be saved before its sides or result are known. IsBye is a separate flag, and nothing
            // in the schema ties it to a null side.
            migrationBuilder.CreateTable(
                name: "Combates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TorneioRotaId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Indice = table.Column<int>(type: "INTEGER", nullable: false),
                    Bracket = table.Column<int>(type: "INTEGER", nullable: false),
                    RodadaIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    SlotIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    Tripulante1 = table.Column<int>(type: "INTEGER", nullable: true),
                    Tripulante2 = table.Column<int>(type: "INTEGER", nullable: true),
                    ClasseBenefTrip1 = table.Column<int>(type: "INTEGER", nullable: false),
                    ClasseBenefTrip2 = table.Column<int>(type: "INTEGER", nullable: false),
                    StatusPersonalidadeTrip1 = table.Column<int>(type: "INTEGER", nullable: false),
                    StatusPersonalidadeTrip2 = table.Column<int>(type: "INTEGER", nullable: false),
                    EstadoEspiritualOrigTrip1 = table.Column<int>(type: "INTEGER", nullable: false),
                    EstadoEspiritualOrigTrip2 = table.Column<int>(type: "INTEGER", nullable: false),
                    IsBye = table.Column<bool>(type: "INTEGER", nullable: false),
                    Vencedor = table.Column<int>(type: "INTEGER", nullable: true),
                    PerdedorEliminado = table.Column<int>(type: "INTEGER", nullable: true),
                    Narrativa = table.Column<string>(type: "TEXT", maxLength: 8000, nullable: true),
                    TieBreak = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key column has no database default here, so each inserted row must
                    // already carry its Guid Id.
                    table.PrimaryKey("PK_Combates", x => x.Id);
                });

            // ConfrontosNavePar holds one row per pair of ship indices within one route. The
            // unique index created further down enforces that. EnrolAId, EnrolBId, Vencedor, Turno
            // and TurnoAte are nullable, while ToqueInicial and TipoVencedor always need a value.
            // Narrativa is capped at 5000 characters.
            migrationBuilder.CreateTable(
                name: "ConfrontosNavePar",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaViraBeliscumId = table.Column<Guid>(type: "TEXT", nullable: false),
                    NaveAIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    NaveBIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    EnrolAId = table.Column<int>(type: "INTEGER", nullable: true),
                    EnrolBId = table.Column<int>(type: "INTEGER", nullable: true),
                    Vencedor = table.Column<int>(type: "INTEGER", nullable: true),
                    Turno = table.Column<int>(type: "INTEGER", nullable: true),
                    TurnoAte = table.Column<int>(type: "INTEGER", nullable: true),
                    ToqueInicial = table.Column<bool>(type: "INTEGER", nullable: false),
                    Narrativa = table.Column<string>(type: "TEXT", maxLength: 5000, nullable: true),
                    TipoVencedor = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Like every other table here, this one has a primary key as its only
                    // constraint.
                    table.PrimaryKey("PK_ConfrontosNavePar", x => x.Id);
                });

            // EnrolamentosVBNaves stores one row per ship index within a route; the unique index
            // on RotaViraBeliscumId and NaveIndex enforces this. All of its columns are
            // non-nullable, so EnrolA, EnrolB, Dado2d6 and DechadoPorDemerito must be filled in
            // before the row is saved.
            migrationBuilder.CreateTable(
                name: "EnrolamentosVBNaves",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaViraBeliscumId = table.Column<Guid>(type: "TEXT", nullable: false),
                    NaveIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    EnrolA = table.Column<int>(type: "INTEGER", nullable: false),
                    EnrolB = table.Column<int>(type: "INTEGER", nullable: false),
                    Dado2d6 = table.Column<int>(type: "INTEGER", nullable: false),
                    DechadoPorDemerito = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // A second row with the same route and ship index fails on the unique index,
                    // not on this key.
                    table.PrimaryKey("PK_EnrolamentosVBNaves", x => x.Id);
                });

            // PlantasRapidas is the parent row that the three PlantasRapidas child tables point to
            // through PlantaRapidaId. JogadorId has a non-unique index, so one player can own many
            // rows. Nome is required and limited to 100 characters. Criado and Atualizado are
            // stored as TEXT, like every DateTime here.
            migrationBuilder.CreateTable(
                name: "PlantasRapidas",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    JogadorId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    ClassePadrao = table.Column<int>(type: "INTEGER", nullable: false),
                    Criado = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Atualizado = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Without a foreign key, deleting a row here leaves its child rows in place
                    // unless the application deletes them too.
                    table.PrimaryKey("PK_PlantasRapidas", x => x.Id);
                });

            // PlantasRapidasBatalhoes is a child table whose rows are ordered within one parent by
            // Ordem. Its index on PlantaRapidaId and Ordem is not unique, so two rows may share
            // the same Ordem. Nome is required and limited to 80 characters.
            migrationBuilder.CreateTable(
                name: "PlantasRapidasBatalhoes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PlantaRapidaId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Ordem = table.Column<int>(type: "INTEGER", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                    ClasseBufo = table.Column<int>(type: "INTEGER", nullable: false),
                    QtdFinal = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // A row can exist even if no PlantasRapidas row with its PlantaRapidaId is
                    // present, because no foreign key is declared.
                    table.PrimaryKey("PK_PlantasRapidasBatalhoes", x => x.Id);
                });

            // PlantasRapidasNaves has the same layout as the batalhoes table plus a required
            // TipoBase integer. It is indexed the same non-unique way on PlantaRapidaId and Ordem.
            migrationBuilder.CreateTable(
                name: "PlantasRapidasNaves",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PlantaRapidaId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Ordem = table.Column<int>(type: "INTEGER", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                    ClasseBufo = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoBase = table.Column<int>(type: "INTEGER", nullable: false),
                    QtdFinal = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Lookups by parent go through the composite index declared below, whose
                    // leading column is PlantaRapidaId.
                    table.PrimaryKey("PK_PlantasRapidasNaves", x => x.Id);
                });

            // PlantasRapidasTripulacoes is the third child of PlantasRapidas and follows the same
            // Ordem pattern. It has six required integer columns. ClasseBneef is the real column
            // name, so model mappings must use that spelling exactly.
            migrationBuilder.CreateTable(
                name: "PlantasRapidasTripulacoes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PlantaRapidaId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Ordem = table.Column<int>(type: "INTEGER", nullable: false),
                    Nome = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                    Profissao = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    Conhecimento = table.Column<int>(type: "INTEGER", nullable: false),
                    ClasseBneef = table.Column<int>(type: "INTEGER", nullable: false),
                    EstadoEspiritualOrig = table.Column<int>(type: "INTEGER", nullable: false),
                    StatusPersonalidade = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // As with its two sibling child tables, only the Id key is enforced.
                    table.PrimaryKey("PK_PlantasRapidasTripulacoes", x => x.Id);
                });

            // RodadasBatalhao holds one row per round index within a tournament route, enforced by
            // a unique index. Intervalo has its own index for lookups on that value alone.
            // Narrativa is optional and allows up to 10000 characters.
            migrationBuilder.CreateTable(
                name: "RodadasBatalhao",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TorneioRotaId = table.Column<Guid>(type: "TEXT", nullable: false),
                    RodadaIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    Intervalo = table.Column<int>(type: "INTEGER", nullable: false),
                    Narrativa = table.Column<string>(type: "TEXT", maxLength: 10000, nullable: true)
                },
                constraints: table =>
                {
                    // The unique pair of TorneioRotaId and RodadaIndex acts as the natural key
                    // alongside this Guid key.
                    table.PrimaryKey("PK_RodadasBatalhao", x => x.Id);
                });

            // RodadasViraBeliscum keys its rows by RotaId rather than RotaViraBeliscumId. Its
            // index on RotaId and TipoRodadaFase is not unique, so a route may hold several rows
            // of the same phase type. RotaNaveNumero is optional, and Narrativa has the largest
            // limit in the schema at 30000 characters.
            migrationBuilder.CreateTable(
                name: "RodadasViraBeliscum",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TipoRodadaFase = table.Column<int>(type: "INTEGER", nullable: false),
                    RotaNaveNumero = table.Column<int>(type: "INTEGER", nullable: true),
                    Narrativa = table.Column<string>(type: "TEXT", maxLength: 30000, nullable: true)
                },
                constraints: table =>
                {
                    // No constraint links this table to the other RodadasViraBeliscum tables,
                    // whose rows refer to a route by RotaViraBeliscumId.
                    table.PrimaryKey("PK_RodadasViraBeliscum", x => x.Id);
                });

            // RodadasViraBeliscumClassificacaoLocal allows at most one row per route and ship
            // index. Dado2d6OpsRn and RnConverted are required. The classification values before
            // and after, the computed final value and StatusApos are nullable, so a row can be
            // stored before those values are filled in.
            migrationBuilder.CreateTable(
                name: "RodadasViraBeliscumClassificacaoLocal",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaViraBeliscumId = table.Column<Guid>(type: "TEXT", nullable: false),
                    NaveIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    Dado2d6OpsRn = table.Column<int>(type: "INTEGER", nullable: false),
                    ClassAntesXenos = table.Column<int>(type: "INTEGER", nullable: true),
                    ClassAposXenos = table.Column<int>(type: "INTEGER", nullable: true),
                    RnConverted = table.Column<bool>(type: "INTEGER", nullable: false),
                    ClassFinalCalculada = table.Column<int>(type: "INTEGER", nullable: true),
                    Narrativa = table.Column<string>(type: "TEXT", maxLength: 5000, nullable: true),
                    StatusApos = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // A second classification row for the same ship in the same route fails on the
                    // unique index, not on this key.
                    table.PrimaryKey("PK_RodadasViraBeliscumClassificacaoLocal", x => x.Id);
                });

            // RodadasViraBeliscumEscolhas stores choices per route, ship index and column index.
            // Its three-column index is not unique, so the same ship and column may hold more than
            // one row.
            migrationBuilder.CreateTable(
                name: "RodadasViraBeliscumEscolhas",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaViraBeliscumId = table.Column<Guid>(type: "TEXT", nullable: false),
                    NaveIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    ColunaIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoEscolha = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Queries that filter by route, then ship, then column can use the composite
                    // index in that order.
                    table.PrimaryKey("PK_RodadasViraBeliscumEscolhas", x => x.Id);
                });

            // RodadasViraBeliscumExploracaoLocal allows one row per route and ship index. Dado2d6
            // is required, and its text column is named ResultadoNarrativo rather than Narrativa.
            // That column is limited to 8000 characters.
            migrationBuilder.CreateTable(
                name: "RodadasViraBeliscumExploracaoLocal",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaViraBeliscumId = table.Column<Guid>(type: "TEXT", nullable: false),
                    NaveIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    Dado2d6 = table.Column<int>(type: "INTEGER", nullable: false),
                    ResultadoNarrativo = table.Column<string>(type: "TEXT", maxLength: 8000, nullable: true)
                },
                constraints: table =>
                {
                    // The unique index on route and ship index gives each ship at most one
                    // exploration row per route.
                    table.PrimaryKey("PK_RodadasViraBeliscumExploracaoLocal", x => x.Id);
                });

            // RodadasViraBeliscumI2IConfrontos has the same ship-pair key as ConfrontosNavePar,
            // but it stores a single required Dado2d6 instead of enrolment and turn columns. The
            // pair is ordered, so rows for A=1,B=2 and A=2,B=1 are distinct and both satisfy the
            // unique index.
            migrationBuilder.CreateTable(
                name: "RodadasViraBeliscumI2IConfrontos",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaViraBeliscumId = table.Column<Guid>(type: "TEXT", nullable: false),
                    NaveAIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    NaveBIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    Dado2d6 = table.Column<int>(type: "INTEGER", nullable: false),
                    Narrativa = table.Column<string>(type: "TEXT", maxLength: 5000, nullable: true),
                    TipoVencedor = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Each route can hold each ordered ship pair at most once in this table.
                    table.PrimaryKey("PK_RodadasViraBeliscumI2IConfrontos", x => x.Id);
                });

            // RodadasViraBeliscumI2IEncontros allows one row per route and acting ship.
            // AlvosNaveIndices packs several ship indices into a single nullable TEXT column with
            // no max length. That means the database cannot index or check the individual targets.
            migrationBuilder.CreateTable(
                name: "RodadasViraBeliscumI2IEncontros",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RotaViraBeliscumId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AtorNaveIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    AlvosNaveIndices = table.Column<string>(type: "TEXT", nullable: true),
                    Acao = table.Column<int>(type: "INTEGER", nullable: false),
                    Narrativa = table.Column<string>(type: "TEXT", maxLength: 8000, nullable: true)
                },
                constraints: table =>
                {
                    // Acao is a required integer, while both text columns may be null.
                    table.PrimaryKey("PK_RodadasViraBeliscumI2IEncontros", x => x.Id);
                });

            // The two single-column indexes on Tripulante1 and Tripulante2 let a participant be
            // found on either side of a combat. Rows where the column is null are still stored in
            // the index.
            migrationBuilder.CreateIndex(
                name: "IX_Combates_Tripulante1",
                table: "Combates",
                column: "Tripulante1");

            migrationBuilder.CreateIndex(
                name: "IX_Combates_Tripulante2",
                table: "Combates",
                column: "Tripulante2");

            // This combat index is not unique, so repeated TorneioRotaId, Bracket and Indice
            // combinations are allowed. Its column order means it serves filters on the route
            // alone, or the route plus bracket.
            migrationBuilder.CreateIndex(
                name: "IX_Combates_TorneioRotaId_Bracket_Indice",
                table: "Combates",
                columns: new[] { "TorneioRotaId", "Bracket", "Indice" });

            // These single-column indexes cover the nullable enrolment columns, and they are not
            // unique.
            migrationBuilder.CreateIndex(
                name: "IX_ConfrontosNavePar_EnrolAId",
                table: "ConfrontosNavePar",
                column: "EnrolAId");

            migrationBuilder.CreateIndex(
                name: "IX_ConfrontosNavePar_EnrolBId",
                table: "ConfrontosNavePar",
                column: "EnrolBId");

            // Unique, so inserting a second ConfrontosNavePar row for the same route and ordered
            // ship pair raises a constraint error.
            migrationBuilder.CreateIndex(
                name: "IX_ConfrontosNavePar_RotaViraBeliscumId_NaveAIndex_NaveBIndex",
                table: "ConfrontosNavePar",
                columns: new[] { "RotaViraBeliscumId", "NaveAIndex", "NaveBIndex" },
                unique: true);

            // Unique per route and ship index; saving a duplicate enrolment fails at this index.
            migrationBuilder.CreateIndex(
                name: "IX_EnrolamentosVBNaves_RotaViraBeliscumId_NaveIndex",
                table: "EnrolamentosVBNaves",
                columns: new[] { "RotaViraBeliscumId", "NaveIndex" },
                unique: true);

            // Non-unique index supporting queries for all PlantasRapidas rows of one player.
            migrationBuilder.CreateIndex(
                name: "IX_PlantasRapidas_JogadorId",
                table: "PlantasRapidas",
                column: "JogadorId");

            // The three child tables get matching non-unique indexes led by PlantaRapidaId, which
            // fits reading one parent's rows sorted by Ordem.
            migrationBuilder.CreateIndex(
                name: "IX_PlantasRapidasBatalhoes_PlantaRapidaId_Ordem",
                table: "PlantasRapidasBatalhoes",
                columns: new[] { "PlantaRapidaId", "Ordem" });

            migrationBuilder.CreateIndex(
                name: "IX_PlantasRapidasNaves_PlantaRapidaId_Ordem",
                table: "PlantasRapidasNaves",
                columns: new[] { "PlantaRapidaId", "Ordem" });

            migrationBuilder.CreateIndex(
                name: "IX_PlantasRapidasTripulacoes_PlantaRapidaId_Ordem",
                table: "PlantasRapidasTripulacoes",
                columns: new[] { "PlantaRapidaId", "Ordem" });

            // Standalone non-unique index on Intervalo, used separately from the route-based
            // unique index below.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasBatalhao_Intervalo",
                table: "RodadasBatalhao",
                column: "Intervalo");

            // Unique, so each tournament route can hold each RodadaIndex only once.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasBatalhao_TorneioRotaId_RodadaIndex",
                table: "RodadasBatalhao",
                columns: new[] { "TorneioRotaId", "RodadaIndex" },
                unique: true);

            // Non-unique index led by RotaId, so phase rows for one route can be fetched together
            // even when phase types repeat.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasViraBeliscum_RotaId_TipoRodadaFase",
                table: "RodadasViraBeliscum",
                columns: new[] { "RotaId", "TipoRodadaFase" });

            // Unique per route and ship index, which enforces the one-classification-per-ship rule
            // described for this table.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasViraBeliscumClassificacaoLocal_RotaViraBeliscumId_NaveIndex",
                table: "RodadasViraBeliscumClassificacaoLocal",
                columns: new[] { "RotaViraBeliscumId", "NaveIndex" },
                unique: true);

            // Not unique, unlike its sibling per-ship indexes, so repeated choices for the same
            // column are kept.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasViraBeliscumEscolhas_RotaViraBeliscumId_NaveIndex_ColunaIndex",
                table: "RodadasViraBeliscumEscolhas",
                columns: new[] { "RotaViraBeliscumId", "NaveIndex", "ColunaIndex" });

            // Unique per route and ship index, which limits each ship to one exploration row per
            // route.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasViraBeliscumExploracaoLocal_RotaViraBeliscumId_NaveIndex",
                table: "RodadasViraBeliscumExploracaoLocal",
                columns: new[] { "RotaViraBeliscumId", "NaveIndex" },
                unique: true);

            // Unique on the ordered ship pair within a route, the same rule as ConfrontosNavePar.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasViraBeliscumI2IConfrontos_RotaViraBeliscumId_NaveAIndex_NaveBIndex",
                table: "RodadasViraBeliscumI2IConfrontos",
                columns: new[] { "RotaViraBeliscumId", "NaveAIndex", "NaveBIndex" },
                unique: true);

            // Unique per route and acting ship, so each ship records at most one encounter row as
            // the actor in each route.
            migrationBuilder.CreateIndex(
                name: "IX_RodadasViraBeliscumI2IEncontros_RotaViraBeliscumId_AtorNaveIndex",
                table: "RodadasViraBeliscumI2IEncontros",
                columns: new[] { "RotaViraBeliscumId", "AtorNaveIndex" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops each table created in Up, and dropping a table also removes its indexes.
            // Because no foreign keys exist, this order carries no dependency, and all stored data
            // is lost on rollback.
            migrationBuilder.DropTable(
                name: "Combates");

            migrationBuilder.DropTable(
                name: "ConfrontosNavePar");

            migrationBuilder.DropTable(
                name: "EnrolamentosVBNaves");

            // The parent PlantasRapidas table is dropped before its child tables, which works only
            // because no foreign key links them.
            migrationBuilder.DropTable(
                name: "PlantasRapidas");

            migrationBuilder.DropTable(
                name: "PlantasRapidasBatalhoes");

            migrationBuilder.DropTable(
                name: "PlantasRapidasNaves");

            migrationBuilder.DropTable(
                name: "PlantasRapidasTripulacoes");

            migrationBuilder.DropTable(
                name: "RodadasBatalhao");

            migrationBuilder.DropTable(
                name: "RodadasViraBeliscum");

            migrationBuilder.DropTable(
                name: "RodadasViraBeliscumClassificacaoLocal");

            migrationBuilder.DropTable(
                name: "RodadasViraBeliscumEscolhas");

            migrationBuilder.DropTable(
                name: "RodadasViraBeliscumExploracaoLocal");

            migrationBuilder.DropTable(
                name: "RodadasViraBeliscumI2IConfrontos");

            migrationBuilder.DropTable(
                name: "RodadasViraBeliscumI2IEncontros");
        }
    }
}
