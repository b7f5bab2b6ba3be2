/*
 * Maps device info request results to the device_info_request_result table, keyed on Id, with
 * identity values beginning at 100.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class DeviceInfoRequestResultDtoMap : EntityTypeConfiguration<DeviceInfoRequestResultDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<DeviceInfoRequestResultDto> builder)
        {
            builder.ToTable("device_info_request_result");
            builder.HasKey(b => b.Id);
            // The Npgsql identity option sets the sequence start to 100, so generated Ids run 100,
            // 101, 102 and onward.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
        }
    }
}
