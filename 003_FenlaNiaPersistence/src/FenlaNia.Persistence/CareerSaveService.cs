using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace FenlaNia.Persistence;

/// <summary>
/// Metadados retornados apos criar/carregar uma save de carreira.
/// </summary>
public sealed record LoadedCareer(
    CareerSaveSummary Summary,
    bool BackupCreatedBeforeMigration,
    string? MigrationBackupPath,
    int AppliedMigrationsCount);

/// <summary>
/// Metadado de um backup automatico criado pelo servico.
/// </summary>
public sealed record BackupInfo(
    string SaveId,
    string FilePath,
    string FileName,
    BackupReason Reason,
    DateTime CreatedAtUtc,
    long SizeBytes);

/// <summary>
/// Interceptor que emite PRAGMAs do SQLite a cada conexao aberta pelo EF Core.
///
/// PRAGMAs sao propriedades de conexao: se aplicados em uma conexao separada nao surtem
/// efeito na conexao que o EF usa. Usar o interceptor garante que <c>foreign_keys</c> e
/// <c>journal_mode=WAL</c> valem para toda conexao da save desde a primeira query.
///
/// <c>foreign_keys = ON</c> eh especialmente importante: o save manager confia nas FKs
/// (todas com <see cref="DeleteBehavior.Restrict"/>) para preservar historico/auditoria.
/// Sem essa pragma o EF ainda impede deletar pais com filhos (trata no codigo), mas
/// qualquer SQL bruto passaria inadvertido; com a pragma, o SQLite rejeita diretamente.
///
/// <c>WAL</c> reduz contencao em leituras concorrentes (menu + background task) enquanto
/// uma transacao de escrita esta em andamento, o proximo passo natural depois do commit
/// por instantaneo.
/// </summary>
public sealed class SqlitePragmaConnectionInterceptor : Microsoft.EntityFrameworkCore.Diagnostics.DbConnectionInterceptor
{
    /// <summary>
    /// Emitted on every connection open. busy_timeout makes a locked database wait up to 5000 ms
    /// before failing with SQLITE_BUSY. synchronous=NORMAL trades some durability on power loss for
    /// fewer syncs under WAL.
    /// </summary>
    private const string WalPragmaSql = """
        PRAGMA foreign_keys = ON;
        PRAGMA busy_timeout = 5000;
        PRAGMA journal_mode = WAL;
        PRAGMA synchronous = NORMAL;
        """;

    /// <summary>
    /// Keeps the same foreign_keys and busy_timeout as the WAL set, so FK enforcement never depends
    /// on the journal mode chosen.
    /// </summary>
    private const string StandardPragmaSql = """
        PRAGMA foreign_keys = ON;
        PRAGMA busy_timeout = 5000;
        """;

    private readonly bool _enableWal;

    /// <param name="enableWal">
    /// Quando <c>true</c> (default), emite WAL + synchronous=NORMAL junto com foreign_keys.
    /// Use o overload <c>ApplyCareerPragmas(sqliteOptions, enableWal)</c> como caminho
    /// preferido — este parametro existe para flexibilidade em fixtures/testes que nao
    /// compartilham o modo WAL.
    /// </param>
    public SqlitePragmaConnectionInterceptor(bool enableWal = true)
    {
        _enableWal = enableWal;
    }

    public override void ConnectionOpened(
        DbConnection connection,
        Microsoft.EntityFrameworkCore.Diagnostics.ConnectionEndEventData eventData)
    {
        ArgumentNullException.ThrowIfNull(connection);
        using var command = connection.CreateCommand();
        command.CommandText = _enableWal ? WalPragmaSql : StandardPragmaSql;
        command.ExecuteNonQuery();
    }

    public override async Task ConnectionOpenedAsync(
        DbConnection connection,
        Microsoft.EntityFrameworkCore.Diagnostics.ConnectionEndEventData eventData,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(connection);
        await using var command = connection.CreateCommand();
        command.CommandText = _enableWal ? WalPragmaSql : StandardPragmaSql;
        // ConfigureAwait(false) avoids resuming on a captured UI synchronization context.
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
