using Prireto.Common.DataAccess;
using Prireto.Common.DataAccess.Domain;
using Prireto.Transitware.DataAccess.Domain.Asset;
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
            // Both timestamps are stored without time zone and hold UTC: written as the UTC clock,
            // read back labelled as UTC.
            builder.Property(x => x.CreateDate).AsUtcWithoutTimeZone();
            builder.Property(x => x.LastUpdate).AsUtcWithoutTimeZone();
            builder.HasKey(b => b.Id);
        }
    }
}
