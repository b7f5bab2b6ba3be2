/*
 * Defines the EF Core context for CCTV upload requests. It exposes three DbSets: requests, their
 * files and their updates. When the model is built, it sets the default schema from the name given
 * in the constructor and applies one mapping class per entity.
 */
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    public class CctvUploadRequestDataContext : PostgreSQLDbContext
    {
        public DbSet<CctvUploadRequestDto> UploadRequests { get; set; }
        public DbSet<CctvUploadRequestFileDto> UploadRequestFiles { get; set; }
        public DbSet<CctvUploadRequestUpdateDto> UploadRequestUpdates { get; set; }

        /// <summary>
        /// Passes everything to the base context, then names the schema "cctv", which
        /// OnModelCreating later reads through SchemaName.
        /// </summary>
        public CctvUploadRequestDataContext(IDataContextRegistry dbContextRegistry, string connectionString,
            NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "")
            : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context) => SetSchemaName("cctv");

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Tables whose mappings name no schema of their own are placed in this schema.
            modelBuilder.HasDefaultSchema(SchemaName);

            new CctvUploadRequestDtoMap().Configure(modelBuilder.Entity<CctvUploadRequestDto>());
            new CctvUploadRequestFileDtoMap().Configure(modelBuilder.Entity<CctvUploadRequestFileDto>());
            new CctvUploadRequestUpdateDtoMap().Configure(modelBuilder.Entity<CctvUploadRequestUpdateDto>());
        }
    }
}
