/*
 * Maps MCU system settings to the device_mcu_system_settings table, keyed on Id. Four properties
 * get explicit column names, and identity values start at 100.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class DeviceMcuSystemSettingsDtoMap : EntityTypeConfiguration<DeviceMcuSystemSettingsDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<DeviceMcuSystemSettingsDto> builder)
        {
            builder.ToTable("device_mcu_system_settings");
            builder.HasKey(b => b.Id);
            // These four properties get their exact column names here rather than names derived
            // from the property names. Renaming any of these properties therefore leaves its
            // column unchanged.
            builder.Property(p => p.McuFWVwersion).HasColumnName("mcu_fw_version");
            builder.Property(p => p.CpuSWversion).HasColumnName("cpu_sw_version");
            builder.Property(p => p.FpgaFWversion).HasColumnName("fpga_fw_version");
            builder.Property(p => p.IBeacon).HasColumnName("ibeacon");

            // The first generated settings row gets Id 100.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
        }
    }
}
