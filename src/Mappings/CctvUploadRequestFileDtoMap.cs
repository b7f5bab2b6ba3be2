/*
 * Maps the CCTV upload-request file entity to the cctv_upload_request_file table with Id as its
 * primary key; its other columns are left to the base configuration and EF Core conventions.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class CctvUploadRequestFileDtoMap : EntityTypeConfiguration<CctvUploadRequestFileDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<CctvUploadRequestFileDto> builder)
        {
            builder.ToTable("cctv_upload_request_file");
            builder.HasKey(b => b.Id);
        }
    }
}
