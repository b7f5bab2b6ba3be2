/*
 * Maps the CCTV upload-request update entity to the cctv_upload_request_update table, keyed on Id.
 * It sets no column names or types, so every other column follows the base configuration and EF
 * Core conventions.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class CctvUploadRequestUpdateDtoMap : EntityTypeConfiguration<CctvUploadRequestUpdateDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<CctvUploadRequestUpdateDto> builder)
        {
            builder.ToTable("cctv_upload_request_update");
            builder.HasKey(b => b.Id);
        }
    }
}
