/*
 * Maps the connected equipment entity to the connected_equipment table with Id as primary key.
 * Everything else follows the base configuration and EF Core conventions.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class ConnectedEquipmentMap : EntityTypeConfiguration<ConnectedEquipmentDto>
    {
        protected override void BaseConfigure(EntityTypeBuilder<ConnectedEquipmentDto> builder)
        {
            builder.ToTable("connected_equipment");
            builder.HasKey(b => b.Id);
        }
    }
}
