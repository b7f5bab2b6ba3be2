// Stand-in for the maker's shared data-access library: the data-context interfaces.
using Microsoft.EntityFrameworkCore;
using Prireto.Common.DataAccess.Domain;

namespace Prireto.Common.DataAccess.Interfaces;

/// <summary>Handed to every data context by its factory; the host supplies one instance.</summary>
public interface IDataContextRegistry
{
}

/// <summary>Supplies the PostgreSQL connection string; the library's caller implements it.</summary>
public interface IConnectionStringProvider
{
    string GetConnectionString();
}

/// <summary>Supplies the connection string of the analytic database.</summary>
public interface IConnectionStringAnalyticProvider : IConnectionStringProvider
{
}

/// <summary>Creates data contexts of one type, each owned and disposed by its caller.</summary>
public interface IDataContextFactory<out TDataContext> where TDataContext : DbContext
{
    TDataContext Create(string callerMemberName = "");

    ISystemDataContext CreateSystemDataContext(string callerMemberName = "");
}

/// <summary>Schema-level work: create, run scripts, clear, drop, export and import.</summary>
public interface ISystemDataContext : IDisposable
{
    void EnsureSchemaExists(string schemaName);

    void RunDatabaseScripts(IEnumerable<DatabaseScriptFile> scriptFiles, bool continueOnError);

    void RemoveAllData(string schemaName, bool restartIdentity);

    void RemoveAllStructures(string schemaName);

    void ExportAllData(string schemaName, string outputDir);

    void ImportAllData(string schemaName, string inputDir);
}
