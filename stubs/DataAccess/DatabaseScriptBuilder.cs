// Stand-in for the maker's shared data-access library: reads the SQL scripts embedded in an assembly.
using System.Reflection;
using Prireto.Common.DataAccess.Domain;
using Prireto.Common.DataAccess.Enums;

namespace Prireto.Common.DataAccess.Utils;

/// <summary>
/// Builds script files from the assembly's embedded ".sql" resources, in ordinal order of resource
/// name. A script embedded from Scripts/&lt;schema&gt;/&lt;NN&gt;_&lt;name&gt;.sql is named
/// "&lt;root namespace&gt;.Scripts.&lt;schema&gt;.&lt;NN&gt;_&lt;name&gt;.sql"; its schema is the segment after "Scripts.".
/// </summary>
public class DatabaseScriptBuilder
{
    private const string ScriptsSegment = ".Scripts.";
    private readonly Assembly _assembly;

    public DatabaseScriptBuilder(Assembly assembly)
    {
        _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
    }

    public IList<DatabaseScriptFile> Build() => ResourceNames().Select(Load).ToList();

    public IList<DatabaseScriptFile> BuildBasedOnSchema(string schemaName)
    {
        return ResourceNames()
            .Where(name => string.Equals(GetSchemaName(name), schemaName, StringComparison.OrdinalIgnoreCase))
            .Select(Load)
            .ToList();
    }

    /// <summary>The first script whose resource name passes <paramref name="filter"/>, followed by <paramref name="call"/>.</summary>
    public DatabaseScriptFile BuildProcedure(Func<string, bool> filter, string call)
    {
        var resourceName = ResourceNames().FirstOrDefault(filter)
            ?? throw new InvalidOperationException($"No embedded script of {_assembly.GetName().Name} matches the filter.");
        var script = Load(resourceName);
        var content = script.Content.TrimEnd();
        script.Content = content + (content.EndsWith(';') ? "" : ";") + Environment.NewLine + call;
        return script;
    }

    private IEnumerable<string> ResourceNames()
    {
        return _assembly.GetManifestResourceNames()
            .Where(name => name.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            .OrderBy(name => name, StringComparer.Ordinal);
    }

    private DatabaseScriptFile Load(string resourceName)
    {
        using var stream = _assembly.GetManifestResourceStream(resourceName);
        using var reader = new StreamReader(stream);
        var withoutExtension = resourceName[..^".sql".Length];
        return new DatabaseScriptFile
        {
            Name = withoutExtension[(withoutExtension.LastIndexOf('.') + 1)..],
            ResourceName = resourceName,
            Content = reader.ReadToEnd(),
            ContentType = DatabaseObjectType.SchemaScript,
        };
    }

    private static string GetSchemaName(string resourceName)
    {
        var start = resourceName.IndexOf(ScriptsSegment, StringComparison.Ordinal);
        if (start < 0)
        {
            return null;
        }

        start += ScriptsSegment.Length;
        var end = resourceName.IndexOf('.', start);
        return end < 0 ? null : resourceName[start..end];
    }
}
