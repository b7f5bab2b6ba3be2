/*
 * Maps connected device batches to the connected_device_batch table, keyed on Id, and sets where
 * its identity numbering starts.
 */
using Prireto.Common.DataAccess;
using Prireto.Transitware.DataAccess.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class ConnectedDeviceBatchMap : EntityTypeConfiguration<ConnectedDeviceBatch>
    {
        protected override void BaseConfigure(EntityTypeBuilder<ConnectedDeviceBatch> builder)
        {
            builder.ToTable("connected_device_batch");
            builder.HasKey(b => b.Id);
            // This Npgsql identity option starts the Id sequence at 100, so the first generated
            // batch gets Id 100 rather than 1.
            builder
                .Property(p => p.Id)
                .HasIdentityOptions(100);
        }
    }
}
