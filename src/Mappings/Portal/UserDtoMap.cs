/*
 * Maps UserDto to the users table, keyed by Id, with no relationships configured here.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Portal.Portal.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Portal;

public class UserDtoMap : EntityTypeConfiguration<UserDto>
{
    protected override void BaseConfigure(EntityTypeBuilder<UserDto> builder)
    {
        builder.ToTable("users");
        builder.HasKey(x => x.Id);
    }
}
