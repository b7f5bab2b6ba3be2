// Stand-in for the maker's shared data-access library: the base class of the entity maps.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Prireto.Common.DataAccess;

/// <summary>
/// Base of the entity maps: <see cref="Configure"/> hands the builder to the map's own
/// <see cref="BaseConfigure"/>.
/// </summary>
public abstract class EntityTypeConfiguration<T> : IEntityTypeConfiguration<T> where T : class
{
    public void Configure(EntityTypeBuilder<T> builder) => BaseConfigure(builder);

    protected abstract void BaseConfigure(EntityTypeBuilder<T> builder);
}
