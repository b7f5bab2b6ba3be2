using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.Domain.Config;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    /// <summary>
    /// Defines the <see cref="TransitwareConfigDataContext" />.
    /// </summary>
    public class TransitwareConfigDataContext : PostgreSQLDbContext
    {
        /// <summary>
        /// Gets or sets the ConnectedEquipment.
        /// </summary>
        public DbSet<ConnectedEquipmentDto> ConnectedEquipment { get; set; }

        /// <summary>
        /// Gets or sets the SoftwareProducts.
        /// </summary>
        public DbSet<SoftwareProductDto> SoftwareProducts { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransitwareConfigDataContext"/> class.
        /// </summary>
        /// <param name="dbContextRegistry">The dbContextRegistry<see cref="IDataContextRegistry"/>.</param>
        /// <param name="connectionString">The connectionString<see cref="string"/>.</param>
        /// <param name="dataSource">The dataSource<see cref="NpgsqlDataSource"/>.</param>
        /// <param name="loggerFactory">The loggerFactory<see cref="ILoggerFactory"/>.</param>
        /// <param name="context">The context<see cref="string"/>.</param>
        public TransitwareConfigDataContext(IDataContextRegistry dbContextRegistry, string connectionString,
            NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "")
            : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
        {
            // Every entity of this context lives in the "config" schema. The name is set here,
            // before the model is built, so that OnModelCreating can read it through SchemaName.
            SetSchemaName("config");
        }

        /// <summary>
        /// The OnModelCreating.
        /// </summary>
        /// <param name="modelBuilder">The modelBuilder<see cref="ModelBuilder"/>.</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base model configuration runs first. The default schema and the entity maps
            // below are applied after it.
            base.OnModelCreating(modelBuilder);
            // Tables that are mapped without an explicit schema resolve to SchemaName, which is
            // "config" here.
            modelBuilder.HasDefaultSchema(SchemaName);
            // Each entity is configured by its own map class. An entity left out here gets only
            // the EF Core conventions, not the explicit mapping.
            new ConnectedEquipmentMap().Configure(modelBuilder.Entity<ConnectedEquipmentDto>());
            new SoftwareProductMap().Configure(modelBuilder.Entity<SoftwareProductDto>());
        }
    }
}
