// Stand-in for the maker's shared data-access library: the schema-level system context.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using Prireto.Common.DataAccess.Domain;
using Prireto.Common.DataAccess.Interfaces;

namespace Prireto.Common.DataAccess.PostgreSQL;

/// <summary>
/// A context without mappings or schema: creates and drops schemas, runs scripts, clears tables
/// and exports/imports every table of a schema as one CSV file per table (with header).
/// </summary>
public class SystemDataContext : PostgreSQLDbContext, ISystemDataContext
{
    private readonly ILogger _logger;

    public SystemDataContext(IDataContextRegistry dbContextRegistry, string connectionString,
        NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "")
        : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
    {
        _logger = loggerFactory?.CreateLogger<SystemDataContext>() ?? NullLogger<SystemDataContext>.Instance;
    }

    public void EnsureSchemaExists(string schemaName)
    {
        using var connection = GetOpenNpgsqlConnection();
        Execute(connection, $"CREATE SCHEMA IF NOT EXISTS {Quote(schemaName)}");
    }

    /// <summary>
    /// Runs each file's content as one command, in order (a script may hold several statements and
    /// $$-quoted bodies). With <paramref name="continueOnError"/> a failing script is logged and
    /// the next one runs; otherwise the error stops the run.
    /// </summary>
    public void RunDatabaseScripts(IEnumerable<DatabaseScriptFile> scriptFiles, bool continueOnError)
    {
        using var connection = GetOpenNpgsqlConnection();
        foreach (var script in scriptFiles)
        {
            _logger.LogInformation("Running database script [{ResourceName}]", script.ResourceName ?? script.Name);
            try
            {
                Execute(connection, script.Content);
            }
            catch (PostgresException exception) when (continueOnError)
            {
                _logger.LogError(exception, "Database script [{ResourceName}] failed", script.ResourceName ?? script.Name);
            }
        }
    }

    /// <summary>
    /// Truncates every table of the schema in one statement. CASCADE also empties tables of other
    /// schemas that reference them.
    /// </summary>
    public void RemoveAllData(string schemaName, bool restartIdentity)
    {
        using var connection = GetOpenNpgsqlConnection();
        var tables = LoadTables(connection, schemaName);
        if (tables.Count == 0)
        {
            return;
        }

        var tableList = string.Join(", ", tables.Select(table => Qualify(schemaName, table)));
        Execute(connection, $"TRUNCATE TABLE {tableList} {(restartIdentity ? "RESTART" : "CONTINUE")} IDENTITY CASCADE");
    }

    public void RemoveAllStructures(string schemaName)
    {
        using var connection = GetOpenNpgsqlConnection();
        Execute(connection, $"DROP SCHEMA IF EXISTS {Quote(schemaName)} CASCADE");
    }

    /// <summary>Writes every table of the schema to "&lt;outputDir&gt;/&lt;table&gt;.csv" (generated columns left out).</summary>
    public void ExportAllData(string schemaName, string outputDir)
    {
        Directory.CreateDirectory(outputDir);
        using var connection = GetOpenNpgsqlConnection();
        foreach (var table in LoadTables(connection, schemaName))
        {
            var columns = string.Join(", ", LoadInsertableColumns(connection, schemaName, table).Select(Quote));
            using var reader = connection.BeginTextExport(
                $"COPY {Qualify(schemaName, table)} ({columns}) TO STDOUT (FORMAT CSV, HEADER true)");
            using var file = new StreamWriter(Path.Combine(outputDir, table + ".csv"));
            CopyText(reader, file);
        }
    }

    /// <summary>
    /// Loads every "&lt;inputDir&gt;/&lt;table&gt;.csv" into its table of the schema (the header names the
    /// columns), referenced tables first, in one transaction; then moves each column sequence past
    /// the highest imported value. Tables without a file are left alone.
    /// </summary>
    public void ImportAllData(string schemaName, string inputDir)
    {
        using var connection = GetOpenNpgsqlConnection();
        using var transaction = connection.BeginTransaction();
        foreach (var table in OrderByDependencies(connection, schemaName, LoadTables(connection, schemaName)))
        {
            var path = Path.Combine(inputDir, table + ".csv");
            if (!File.Exists(path))
            {
                continue;
            }

            using var file = new StreamReader(path);
            var header = file.ReadLine();
            if (string.IsNullOrWhiteSpace(header))
            {
                continue;
            }

            var columns = string.Join(", ", header.Split(',').Select(column => Quote(column.Trim().Trim('"'))));
            using (var writer = connection.BeginTextImport(
                       $"COPY {Qualify(schemaName, table)} ({columns}) FROM STDIN (FORMAT CSV)"))
            {
                CopyText(file, writer);
            }

            ResetSequences(connection, schemaName, table);
        }

        transaction.Commit();
    }

    private static void Execute(NpgsqlConnection connection, string sql)
    {
        using var command = new NpgsqlCommand(sql, connection) { CommandTimeout = 0 };
        command.ExecuteNonQuery();
    }

    private static List<string> LoadTables(NpgsqlConnection connection, string schemaName)
    {
        return Query(connection,
            "SELECT c.relname FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace " +
            "WHERE n.nspname = $1 AND c.relkind IN ('r', 'p') AND NOT c.relispartition ORDER BY c.relname",
            schemaName);
    }

    private static List<string> LoadInsertableColumns(NpgsqlConnection connection, string schemaName, string table)
    {
        return Query(connection,
            "SELECT attname FROM pg_attribute WHERE attrelid = $1::regclass AND attnum > 0 " +
            "AND NOT attisdropped AND attgenerated = '' ORDER BY attnum",
            Qualify(schemaName, table));
    }

    /// <summary>Orders the tables so that a table comes after the tables of the schema it references.</summary>
    private static List<string> OrderByDependencies(NpgsqlConnection connection, string schemaName, List<string> tables)
    {
        var references = tables.ToDictionary(table => table, _ => new List<string>());
        using (var command = new NpgsqlCommand(
                   "SELECT c.relname, r.relname FROM pg_constraint k " +
                   "JOIN pg_class c ON c.oid = k.conrelid JOIN pg_class r ON r.oid = k.confrelid " +
                   "JOIN pg_namespace n ON n.oid = c.relnamespace JOIN pg_namespace rn ON rn.oid = r.relnamespace " +
                   "WHERE k.contype = 'f' AND n.nspname = $1 AND rn.nspname = $1 AND c.oid <> r.oid", connection))
        {
            command.Parameters.Add(new NpgsqlParameter { Value = schemaName });
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (references.TryGetValue(reader.GetString(0), out var list))
                {
                    list.Add(reader.GetString(1));
                }
            }
        }

        var ordered = new List<string>();
        var visited = new HashSet<string>();
        void Visit(string table)
        {
            if (!visited.Add(table))
            {
                return;
            }

            foreach (var referenced in references.GetValueOrDefault(table, []))
            {
                Visit(referenced);
            }

            ordered.Add(table);
        }

        tables.ForEach(Visit);
        return ordered;
    }

    private static void ResetSequences(NpgsqlConnection connection, string schemaName, string table)
    {
        var qualified = Qualify(schemaName, table);
        foreach (var column in LoadInsertableColumns(connection, schemaName, table))
        {
            // A table with no rows keeps its sequence, so an identity that starts at 100 still does.
            var sequence = Query(connection, "SELECT pg_get_serial_sequence($1, $2)", qualified, column).FirstOrDefault();
            if (sequence != null)
            {
                Query(connection, $"SELECT setval($1, MAX({Quote(column)}))::text FROM {qualified} HAVING MAX({Quote(column)}) IS NOT NULL", sequence);
            }
        }
    }

    private static List<string> Query(NpgsqlConnection connection, string sql, params object[] values)
    {
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var value in values)
        {
            command.Parameters.Add(new NpgsqlParameter { Value = value });
        }

        var result = new List<string>();
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            if (!reader.IsDBNull(0))
            {
                result.Add(reader.GetString(0));
            }
        }

        return result;
    }

    private static void CopyText(TextReader reader, TextWriter writer)
    {
        var buffer = new char[81920];
        int count;
        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
        {
            writer.Write(buffer, 0, count);
        }
    }

    private static string Qualify(string schemaName, string table) => Quote(schemaName) + "." + Quote(table);

    private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
}
