/*
 * Maps media object mappings to the media_object_mapping table and links each row to one media
 * property through media_property_id.
 */
using Prireto.Common.DataAccess;
using Prireto.Common.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Public
{
    public class MediaObjectMappingMap : EntityTypeConfiguration<MediaObjectMapping>
    {
        protected override void BaseConfigure(EntityTypeBuilder<MediaObjectMapping> builder)
        {
            builder.ToTable("media_object_mapping");
            builder
                .HasKey(b => b.Id);
            builder
                .Property(m => m.MediaPropertyId)
                .HasColumnName("media_property_id");

            // Many mapping rows can point at one media property. WithMany has no argument, so the
            // media property has no collection back to them. The foreign key constraint gets a
            // fixed name.
            builder
                .HasOne(m => m.MediaProperty)
                .WithMany()
                .HasForeignKey(m => m.MediaPropertyId)
                .HasConstraintName("fk_media_object_mapping_media_property_id");
        }
    }
}
