/*
 * Maps media properties to the media_property table, keyed on Id. Each row has two separate
 * references, for its icon and its image, each with its own column and named constraint.
 */
using Prireto.Common.DataAccess;
using Prireto.Common.DataAccess.Domain;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Public
{
    public class MediaPropertyMap : EntityTypeConfiguration<MediaProperty>
    {
        protected override void BaseConfigure(EntityTypeBuilder<MediaProperty> builder)
        {
            builder.ToTable("media_property");
            builder.HasKey(b => b.Id);
            // The two foreign key columns get explicit names so each navigation pairs with its own
            // column.
            builder.Property(p => p.IconMediaId).HasColumnName("icon_media_id");
            builder.Property(p => p.ImageMediaId).HasColumnName("image_media_id");
            // Timestamps are stored without time zone and hold UTC, matching the media table.
            builder.Property(x => x.CreateDate).AsUtcWithoutTimeZone();
            builder.Property(x => x.LastUpdate).AsUtcWithoutTimeZone();
            // Icon and image are separate one-to-many relationships without inverse collections.
            // Naming the foreign key for each keeps them on icon_media_id and image_media_id, so
            // neither falls back to a convention-created key column.
            builder.HasOne(p => p.IconMedia)
                .WithMany()
                .HasForeignKey(p => p.IconMediaId)
                .HasConstraintName("fk_media_property_icon_media");
            builder.HasOne(p => p.ImageMedia)
                .WithMany()
                .HasForeignKey(p => p.ImageMediaId)
                .HasConstraintName("fk_media_property_image_media");
        }
    }
}
