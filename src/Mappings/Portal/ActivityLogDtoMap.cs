/*
 * Maps activity log entries to the activity_log table with Id as primary key; other columns follow
 * the base configuration and conventions.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Portal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Portal
{
    public class ActivityLogDtoMap : EntityTypeConfiguration<ActivityLogDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<ActivityLogDto> builder)
        {
            builder.ToTable("activity_log");
            builder.HasKey(x => x.Id);
        }
    }
}
