using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace FenlaNia.Persistence;

/// <summary>
/// Construtor do <see cref="CareerDbContext"/> apontando ao arquivo .db do save em uso.
/// </summary>
public sealed class CareerDbContextFactory : IDesignTimeDbContextFactory<CareerDbContext>
{
    /// <summary>Constrói a connection string SQLite com modo read-write ou read-only explícito.</summary>
    public static string BuildConnectionString(string databaseFilePath, bool readOnly = false)
    {
        // Blank or whitespace paths are rejected here, so every caller gets the same error before
        // any SQLite option is built.
        if (string.IsNullOrWhiteSpace(databaseFilePath))
            throw new ArgumentException("Caminho do banco SQLite é obrigatório.", nameof(databaseFilePath));

        // ReadWriteCreate creates the file if it does not exist, while ReadOnly needs an existing
        // file. With pooling off, closing the connection releases the save file.
        return new SqliteConnectionStringBuilder
        {
            DataSource = databaseFilePath,
            Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
            ForeignKeys = true,
            // Desativa o connection pooling do provedor SQLite.
            Pooling = false
        }.ConnectionString;
    }

    /// <summary>Monta as opções do <see cref="CareerDbContext"/> no arquivo informado.</summary>
    public static DbContextOptions<CareerDbContext> CreateOptions(string databaseFilePath, bool readOnly = false)
    {
        var connectionString = BuildConnectionString(databaseFilePath, readOnly);

        // WAL is turned on only for writable connections, because changing the journal mode needs
        // write access to the file.
        return new DbContextOptionsBuilder<CareerDbContext>()
            .UseSqlite(connectionString)
            .AddInterceptors(new SqlitePragmaConnectionInterceptor(enableWal: !readOnly))
            .Options;
    }

    /// <summary>Constrói o <see cref="CareerDbContext"/> no arquivo informado (read-write por default).</summary>
    public static CareerDbContext Create(string databaseFilePath, bool readOnly = false) =>
        new(CreateOptions(databaseFilePath, readOnly));

    /// <summary>
    /// Cria um <see cref="CareerDbContext"/> sobre uma <see cref="DbConnection"/> já existente.
    /// </summary>
    public static CareerDbContext CreateFromConnection(DbConnection connection, bool enableWal = false)
    {
        // The caller keeps ownership of the connection, and WAL stays off unless requested.
        ArgumentNullException.ThrowIfNull(connection);

        var options = new DbContextOptionsBuilder<CareerDbContext>()
            .UseSqlite(connection)
            .AddInterceptors(new SqlitePragmaConnectionInterceptor(enableWal))
            .Options;

        return new CareerDbContext(options);
    }

    /// <summary>Overload usado pelo toolchain do EF Core em tempo de design (migrations).</summary>
    public CareerDbContext CreateDbContext(string[] args) =>
        new(new DbContextOptionsBuilder<CareerDbContext>()
            .UseSqlite("Data Source=fenlania_design.db")
            .AddInterceptors(new SqlitePragmaConnectionInterceptor(enableWal: true))
            .Options);
}
