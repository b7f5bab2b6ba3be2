/*
 * Maps MCU system status records to the device_mcu_system_status table, keyed on Id. Its generated
 * identity values start at 100 rather than 1.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class DeviceMcuSystemStatusDtoMap : EntityTypeConfiguration<DeviceMcuSystemStatusDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<DeviceMcuSystemStatusDto> builder)
        {
            builder.ToTable("device_mcu_system_status");
            builder.HasKey(b => b.Id);
            // Sets the Npgsql identity start value, so the first status row is numbered 100.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
        }
    }
}
