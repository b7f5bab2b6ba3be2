/*
 * Maps asset types to the asset_type table, keyed by Id.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Asset;

public class AssetTypeDtoMap : EntityTypeConfiguration<AssetTypeDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<AssetTypeDto> builder)
    {
        builder.ToTable("asset_type");
        builder.HasKey(x => x.Id);
        // The foreign key ConfigId points at the configuration's ConfigId column rather than its
        // primary key, so EF Core makes that column an alternate key.
        builder.HasOne(at => at.Config).WithMany(c => c.AssetTypes).HasForeignKey(at => at.ConfigId)
            .HasPrincipalKey(config => config.ConfigId);
    }
}
