/*
 * Maps DisplayConfigurationDto to the display table, keyed by Id.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class DisplayConfigurationDtoMap : EntityTypeConfiguration<DisplayConfigurationDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<DisplayConfigurationDto> builder)
    {
        builder.ToTable("display");
        
        builder.HasKey(x => x.Id);
        
        // This reference to Vehicle has no inverse navigation and no explicit foreign key, so EF
        // Core picks the foreign key by convention.
        builder.HasOne(x => x.Vehicle);
    }
}
