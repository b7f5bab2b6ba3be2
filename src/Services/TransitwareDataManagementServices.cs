/*
 * Administers the Transitware database schemas through system data contexts from the factory.
 * Structures are created by building script files from this assembly, ensuring each schema exists,
 * and then running the scripts. Data and structures are removed schema by schema. Export and
 * import act on a single fixed schema. Static asset data is loaded by turning each CSV file in a
 * folder into a COPY script. A stored-procedure call is appended after those scripts, and all of
 * them run in one batch.
 */
using System.Reflection;
using Prireto.Common.Core.Extensions;
using Prireto.Common.DataAccess.Utils;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;
using NpgsqlTypes;
using Prireto.Common.Core.Utils;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

public class TransitwareDataManagementServices : ITransitwareDataManagementServices
{
    private ITransitwareDataContextFactory _dataContextFactory;
    private readonly ILogger<TransitwareDataManagementServices> _logger;
    /// <summary>
    /// These are the schemas, in this order, that the all-schema create and remove methods walk
    /// through. Because this is a public field, the set can be changed from outside before those
    /// calls.
    /// </summary>
    public IList<string> SchemaNames;
    public TransitwareDataManagementServices(ITransitwareDataContextFactory dataContextFactory,
        ILoggerFactory loggerFactory)
    {
        _dataContextFactory = dataContextFactory;
        _logger = loggerFactory.CreateLogger<TransitwareDataManagementServices>();
        SchemaNames = new List<string> { "cctv", "config", "asset", "portal", "analytic", "public" };
    }

    /// <summary>
    /// Fixed to config. ExportAllData and ImportAllData use only this schema, not the SchemaNames
    /// list.
    /// </summary>
    public string SchemaName
    {
        get { return "config"; }
    }

    public void RemoveAllData()
    {
        using var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(RemoveAllData));
        // One context handles every schema in turn. An exception on one schema ends the loop, and
        // the schemas after it are left as they were.
        foreach (string schemaName in SchemaNames)
        {
            dataContext.RemoveAllData(schemaName, false);
        }
    }

    public void RemoveAllStructures()
    {
        // The context is disposed also when a schema removal throws.
        using var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(RemoveAllStructures));
        foreach (var schemaName in SchemaNames)
        {
            dataContext.RemoveAllStructures(schemaName);
        }
    }

    public void RemoveStructure(string schemaName)
    {
        using var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(RemoveStructure));
        dataContext.RemoveAllStructures(schemaName);
    }

    public void CreateAllStructures()
    {
        string schemaNames = SchemaNames.ToCsvString();
        _logger.LogInformation("TransitwareDataManagementServices.CreateAllStructures - SchemaNames = [{schemaNames}] - Begin ", schemaNames);
        Assembly assembly = this.GetType().Assembly;
        var builder = new DatabaseScriptBuilder(assembly);
        // Scripts are built from this whole assembly, not filtered by schema. They run once, after
        // every schema has been ensured.
        var scriptFiles = builder.Build();
        using var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(CreateAllStructures));
        foreach (string schemaName in SchemaNames)
        {
            // All schemas are ensured before any script runs, so a script can refer to objects in
            // a schema other than its own.
            dataContext.EnsureSchemaExists(schemaName);
        }
        dataContext.RunDatabaseScripts(scriptFiles, false);
        _logger.LogInformation("TransitwareDataManagementServices.CreateAllStructures - SchemaNames = [{schemaNames}] - Finished ", schemaNames);
    }

    public void CreateStructure(string schemaName)
    {
        _logger.LogInformation("TransitwareDataManagementServices.CreateStructure - SchemaName = [{schemaName}] - Begin ", schemaName);
        Assembly assembly = this.GetType().Assembly;
        var builder = new DatabaseScriptBuilder(assembly);
        // Only the scripts selected for this schema are built. They run after the schema is
        // ensured.
        var scriptFiles = builder.BuildBasedOnSchema(schemaName);
        using var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(CreateStructure));
        dataContext.EnsureSchemaExists(schemaName);
        dataContext.RunDatabaseScripts(scriptFiles, false);
        _logger.LogInformation("TransitwareDataManagementServices.CreateStructure - SchemaName = [{schemaName}] - Finished ", schemaName);
    }

    public void ExportAllData(string outputDir)
    {
        using var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(ExportAllData));
        // Only the config schema given by SchemaName is exported, written to outputDir.
        dataContext.ExportAllData(SchemaName, outputDir);
    }

    public void ImportAllData(string outputDir)
    {
        using var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(ImportAllData));
        dataContext.ImportAllData(SchemaName, outputDir);
    }

    public void PopulateStaticAssetData(string workingDirectory)
    {
        _logger.LogInformation("TransitwareDataManagementServices.PopulateStaticAssetData - Begin ");
        var scriptFiles = new List<Common.DataAccess.Domain.DatabaseScriptFile>();
        // Files are read from the static subfolder. Each file name without its extension becomes
        // the target table in the asset schema, so products.csv loads into asset.products.
        var staticAssetDir = workingDirectory + "/static";
        foreach (var file in Directory.EnumerateFiles(staticAssetDir))
        {
            // The CSV header line is reused as the column list for COPY. An empty file makes First
            // throw, which stops the method before any script runs.
            var firstLine = File.ReadLines(file).First();
            var absolutePath = Path.GetFullPath(file);
            var tableName = FileHelper.GetShortFileNameWithoutExtension(file);
            // Single quotes in the path are doubled so it stays a valid SQL literal; for example,
            // /data/o'k.csv becomes '/data/o''k.csv'. COPY FROM a file path is read by the
            // PostgreSQL server, so the path has to exist on the server. HEADER true skips the
            // header row that was already used for the column list.
            var sql = $"COPY asset.{tableName}({firstLine}) FROM '{absolutePath.Replace("'", "''")}' (FORMAT CSV, HEADER true, QUOTE '\"', ESCAPE '\\');";

            var script = new Common.DataAccess.Domain.DatabaseScriptFile
            {
                Name = tableName,
                ResourceName = "asset." + tableName + ".Copy",
                Content = sql,
                ContentType = Common.DataAccess.Enums.DatabaseObjectType.SchemaScript,
            };

            scriptFiles.Add(script);
        }

        // The context is created before the try block, and the finally disposes it even if
        // building the procedure script or running the scripts throws.
        var dataContext = _dataContextFactory.CreateSystemDataContext(nameof(PopulateStaticAssetData));
        try
        {
            // The procedure call is added after all the COPY scripts in the list.
            scriptFiles.Add(GetAssetProcedureScript("asset"));

            // Every COPY script targets the asset schema, so it is ensured first.
            dataContext.EnsureSchemaExists("asset");
            dataContext.RunDatabaseScripts(scriptFiles, false);
            _logger.LogInformation("TransitwareDataManagementServices.PopulateStaticAssetData - Finished ");
        }
        finally
        {
            dataContext?.Dispose();
        }
    }

    /// <summary>
    /// Builds a script whose content calls populate_product_properties in the given schema. The
    /// predicate selects the entry whose name contains that text, compared without regard to case.
    /// </summary>
    private Common.DataAccess.Domain.DatabaseScriptFile GetAssetProcedureScript(string schemaName)
    {
        Assembly assembly = this.GetType().Assembly;
        var builder = new DatabaseScriptBuilder(assembly);
        string procScript = $"call {schemaName}.populate_product_properties()";

        return builder.BuildProcedure(x => x.Contains("populate_product_properties", StringComparison.InvariantCultureIgnoreCase), procScript);
    }
}
