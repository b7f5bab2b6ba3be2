using Prireto.Common.DataAccess;
using Prireto.Common.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Public
{
    /// <summary>
    /// Maps Media onto the media table, keyed by Id.
    /// </summary>
    public class MediaMap : EntityTypeConfiguration<Media>
    {
        protected override void BaseConfigure(EntityTypeBuilder<Media> builder)
        {
            builder.ToTable("media");
            // Both timestamps are stored without time zone, so values are written and read back
            // with no offset applied.
            builder.Property(x => x.CreateDate).HasColumnType("timestamp without time zone");
            builder.Property(x => x.LastUpdate).HasColumnType("timestamp without time zone");
            builder.HasKey(b => b.Id);
        }
    }
}
