/*
 * Maps software products to the software_product table with Id as primary key; other columns
 * follow the base configuration and conventions.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class SoftwareProductMap : EntityTypeConfiguration<SoftwareProductDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<SoftwareProductDto> builder)
        {
            builder.ToTable("software_product");
            builder.HasKey(b => b.Id);
        }
    }
}
