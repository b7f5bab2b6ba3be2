using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    /// <summary>
    /// Entity configuration for the CctvUploadRequestDto class.
    /// </summary>
    public class CctvUploadRequestDtoMap : EntityTypeConfiguration<CctvUploadRequestDto>
    {
        /// <inheritdoc />
        /// <summary>
        /// Configures the table and primary key details for the CCTV upload request entity.
        /// </summary>
        /// <param name="builder">The entity type builder.</param>
        protected override void BaseConfigure(EntityTypeBuilder<CctvUploadRequestDto> builder)
        {
            // Maps upload requests to cctv_upload_request, with Id as the primary key.
            builder.ToTable("cctv_upload_request");
            builder.HasKey(b => b.Id);
        }
    }
}
