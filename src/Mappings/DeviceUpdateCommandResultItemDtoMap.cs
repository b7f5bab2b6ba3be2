/*
 * Maps the per-item rows of a device update command result to the
 * device_update_command_result_item table, keyed on Id. Its identity numbering starts at 100.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class DeviceUpdateCommandResultItemDtoMap : EntityTypeConfiguration<DeviceUpdateCommandResultItemDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<DeviceUpdateCommandResultItemDto> builder)
        {
            builder.ToTable("device_update_command_result_item");
            builder.HasKey(b => b.Id);
            // The first inserted item receives Id 100 from the identity sequence.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
        }
    }
}
