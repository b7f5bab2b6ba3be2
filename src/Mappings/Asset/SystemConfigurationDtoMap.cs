/*
 * Maps SystemConfigurationDto to system_configuration, keyed by Id, each row belonging to one
 * product type.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class SystemConfigurationDtoMap : EntityTypeConfiguration<SystemConfigurationDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<SystemConfigurationDto> builder)
    {
        builder.ToTable("system_configuration");
        builder.HasKey(x => x.Id);
        // ProductTypeId is the foreign key; ProductTypeDto.Configs lists the configurations for a
        // type.
        builder.HasOne(x => x.ProductType).WithMany(x => x.Configs)
            .HasForeignKey(x => x.ProductTypeId);
    }
}
