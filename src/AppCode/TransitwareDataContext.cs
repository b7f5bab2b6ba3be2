/*
 * Entity Framework context on the shared PostgreSQL base that targets the config schema but
 * registers no DbSets or entity maps, so its model holds only what the base OnModelCreating adds.
 */
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    public class TransitwareDataContext : PostgreSQLDbContext
    {
        public TransitwareDataContext(IDataContextRegistry dbContextRegistry, string connectionString, NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "")
            : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
        {
            // SchemaName set here is read later by OnModelCreating as the model's default schema.
            SetSchemaName("config");
        }

        /// <summary>
        /// The OnModelCreating.
        /// </summary>
        /// <param name="modelBuilder">The modelBuilder<see cref="ModelBuilder"/>.</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.HasDefaultSchema(SchemaName);
        }
    }
}
