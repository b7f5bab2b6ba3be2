/*
 * Maps device update command results to the device_update_command_result table, keyed on Id. Its
 * identity sequence starts at 100, with no other column settings.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class DeviceUpdateCommandResultDtoMap : EntityTypeConfiguration<DeviceUpdateCommandResultDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<DeviceUpdateCommandResultDto> builder)
        {
            builder.ToTable("device_update_command_result");
            builder.HasKey(b => b.Id);
            // The sequence start of 100 means generated Ids run 100, 101 and onward.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
        }
    }
}
