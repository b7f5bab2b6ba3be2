/*
 * Maps CctvFlipbookHistoryDto to cctv_flipbook_history with Id as its only key and configures no
 * relationships for it.
 */
using System.Linq.Expressions;
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Portal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Portal;

public class CctvFlipbookHistoryDtoMap : EntityTypeConfiguration<CctvFlipbookHistoryDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<CctvFlipbookHistoryDto> builder)
    {
        builder.ToTable("cctv_flipbook_history");
        builder.HasKey(x => x.Id);
    }
}
