// Stand-in for the maker's shared data-access library: one SQL script to run and its kind.
using Prireto.Common.DataAccess.Enums;

namespace Prireto.Common.DataAccess.Domain
{
    public class DatabaseScriptFile
    {
        /// <summary>Short name, e.g. "01_tables" for an embedded script or the table a COPY loads.</summary>
        public string Name { get; set; }

        /// <summary>Manifest resource name of an embedded script, or a made-up one for a built script.</summary>
        public string ResourceName { get; set; }

        /// <summary>The SQL, run as one command.</summary>
        public string Content { get; set; }

        public DatabaseObjectType ContentType { get; set; }
    }
}

namespace Prireto.Common.DataAccess.Enums
{
    public enum DatabaseObjectType
    {
        SchemaScript,
    }
}
