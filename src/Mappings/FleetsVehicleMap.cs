/*
 * Maps fleet vehicles to the fleets_vehicles table, using the vehicle number instead of a
 * surrogate Id as the key.
 */
using Prireto.Common.DataAccess;
using Prireto.Integration.TransitwareHub.DataAccess.Domain.Fleets;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Mappings
{
    public class FleetsVehicleMap : EntityTypeConfiguration<Vehicle>
    {
        protected override void BaseConfigure(EntityTypeBuilder<Vehicle> builder)
        {
            builder.ToTable("fleets_vehicles");
            // As primary key, each NoVehicle value must be unique and non-null.
            builder.HasKey(b => b.NoVehicle);
        }
    }
}
