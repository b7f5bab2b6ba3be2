/*
 * Maps the AssetEnumDto entity to the "enum" table with Id as its primary key, by overriding
 * BaseConfigure from EntityTypeConfiguration.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class AssetEnumDtoMap : EntityTypeConfiguration<AssetEnumDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<AssetEnumDto> builder)
        {
            builder.ToTable("enum");
            builder.HasKey(x => x.Id);
        }
    }
}
