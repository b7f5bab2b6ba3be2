/*
 * Maps CPU health status records to the device_cpu_health_status table, keyed on Id. It starts
 * identity values at 100 and stores the JSON content as jsonb.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class DeviceCpuHealthStatusDtoMap : EntityTypeConfiguration<DeviceCpuHealthStatusDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<DeviceCpuHealthStatusDto> builder)
        {
            builder.ToTable("device_cpu_health_status");
            builder.HasKey(b => b.Id);
            // Identity numbering starts at 100, so the first inserted row gets Id 100.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
            
            // The jsonb type makes PostgreSQL parse the value on write, so text that is not valid
            // JSON is rejected by the database.
            builder.Property(p => p.ContentJson).HasColumnType("jsonb");
        }
    }
}
