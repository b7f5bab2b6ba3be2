/*
 * Defines the EF Core context for device configuration data in the "config" schema. Its DbSets
 * fall into three groups. The first holds connected equipment and software products. The second
 * holds device information request results with their items and the CPU health, MCU status and MCU
 * settings records. The third holds device update command results with their items.
 * OnModelCreating runs the base setup, sets the default schema and then applies one mapping class
 * per entity, in the same grouping.
 */
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.Domain.Config;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    public class DeviceConfigDataContext : PostgreSQLDbContext
    {
        public DbSet<ConnectedEquipmentDto> ConnectedEquipment { get; set; }
        public DbSet<SoftwareProductDto> SoftwareProducts { get; set; }

        public DbSet<DeviceInfoRequestResultDto> DeviceInfoRequestResults { get; set; }
        public DbSet<DeviceInfoRequestResultItemDto> DeviceInfoRequestResultItems { get; set; }
        public DbSet<DeviceCpuHealthStatusDto> DeviceCpuHealthStatuses { get; set; }
        public DbSet<DeviceMcuSystemStatusDto> DeviceMcuSystemStatuses { get; set; }
        public DbSet<DeviceMcuSystemSettingsDto> DeviceMcuSystemSettings { get; set; }

        public DbSet<DeviceUpdateCommandResultDto> DeviceUpdateCommandResults { get; set; }
        public DbSet<DeviceUpdateCommandResultItemDto> DeviceUpdateCommandResultItems { get; set; }

        /// <summary>
        /// The schema name set here is what OnModelCreating later passes to HasDefaultSchema; the
        /// optional context string goes to the base constructor unchanged.
        /// </summary>
        public DeviceConfigDataContext(IDataContextRegistry dbContextRegistry, string connectionString,
            NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "")
            : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context) => SetSchemaName("config");

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Tables whose mappings name no schema of their own go into this schema rather than
            // the database default.
            modelBuilder.HasDefaultSchema(SchemaName);

            // Every DbSet type has a matching map here; an entity added as a DbSet without a map
            // gets no configuration from this method beyond EF Core's conventions.
            new ConnectedEquipmentMap().Configure(modelBuilder.Entity<ConnectedEquipmentDto>());
            new SoftwareProductMap().Configure(modelBuilder.Entity<SoftwareProductDto>());

            new DeviceInfoRequestResultDtoMap().Configure(modelBuilder.Entity<DeviceInfoRequestResultDto>());
            new DeviceInfoRequestResultItemDtoMap().Configure(modelBuilder.Entity<DeviceInfoRequestResultItemDto>());
            new DeviceCpuHealthStatusDtoMap().Configure(modelBuilder.Entity<DeviceCpuHealthStatusDto>());
            new DeviceMcuSystemStatusDtoMap().Configure(modelBuilder.Entity<DeviceMcuSystemStatusDto>());
            new DeviceMcuSystemSettingsDtoMap().Configure(modelBuilder.Entity<DeviceMcuSystemSettingsDto>());

            new DeviceUpdateCommandResultDtoMap().Configure(modelBuilder.Entity<DeviceUpdateCommandResultDto>());
            new DeviceUpdateCommandResultItemDtoMap().Configure(modelBuilder.Entity<DeviceUpdateCommandResultItemDto>());
        }
    }
}
