/*
 * Maps CctvRecordingDownloadDto to cctv_recording_download, keyed by Id alone, and configures no
 * relationships to other entities.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Portal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Portal
{
    public class CctvRecordingDownloadDtoMap : EntityTypeConfiguration<CctvRecordingDownloadDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<CctvRecordingDownloadDto> builder)
        {
            builder.ToTable("cctv_recording_download");
            builder.HasKey(x => x.Id);
        }
    }
}
