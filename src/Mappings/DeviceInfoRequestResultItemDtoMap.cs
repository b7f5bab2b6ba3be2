/*
 * Maps the item rows of a device info request result to the device_info_request_result_item table,
 * keyed on Id, with identity values beginning at 100.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class DeviceInfoRequestResultItemDtoMap : EntityTypeConfiguration<DeviceInfoRequestResultItemDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<DeviceInfoRequestResultItemDto> builder)
        {
            builder.ToTable("device_info_request_result_item");
            builder.HasKey(b => b.Id);
            // The sequence start of 100 means the first item inserted receives Id 100, not 1.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
        }
    }
}
