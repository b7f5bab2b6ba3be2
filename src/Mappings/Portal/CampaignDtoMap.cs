/*
 * Maps campaigns to the nc_campaigns table, naming every persisted column explicitly. It keeps the
 * computed schedule and flag properties out of the model, so only the raw date and time text and
 * the timestamps are read from and written to the database.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Campaign;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Portal
{
    public class CampaignDtoMap : EntityTypeConfiguration<CampaignDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<CampaignDto> builder)
        {
            builder.ToTable("nc_campaigns");
            builder.HasKey(x => x.Id);

            builder.Property(x => x.Id).HasColumnName("id");
            builder.Property(x => x.CampaignId).HasColumnName("campaign_id");
            builder.Property(x => x.CampaignName).HasColumnName("campaign_name");
            builder.Property(x => x.CampaignCategory).HasColumnName("campaign_category");
            // The raw date and time values live in the date and time columns. The Start and End
            // members ignored below are not stored.
            builder.Property(x => x.DateRaw).HasColumnName("date");
            builder.Property(x => x.TimeRaw).HasColumnName("time");

            builder.Property(x => x.CreateDate).HasColumnName("created_at");
            builder.Property(x => x.LastUpdate).HasColumnName("updated_at");

            // Ignored members have no column, so EF Core never loads or saves them. A LINQ query
            // that filters or orders by one of them cannot be translated to SQL.
            builder.Ignore(x => x.StartDate);
            builder.Ignore(x => x.EndDate);
            builder.Ignore(x => x.StartTime);
            builder.Ignore(x => x.EndTime);
            builder.Ignore(x => x.IsActiveCampaign);
            builder.Ignore(x => x.IsAdvertisement);
            builder.Ignore(x => x.IsInternal);
        }
    }
}
