using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// Maps a DateTime to "timestamp without time zone" holding the UTC clock: written with Unspecified
/// kind (Npgsql rejects Utc kind there) and read back labelled as UTC.
/// </summary>
internal static class UtcWithoutTimeZone
{
    private const string ColumnType = "timestamp without time zone";

    private static readonly ValueConverter<DateTime, DateTime> Converter = new(
        v => DateTime.SpecifyKind(v.Kind == DateTimeKind.Local ? v.ToUniversalTime() : v, DateTimeKind.Unspecified),
        v => DateTime.SpecifyKind(v, DateTimeKind.Utc));

    public static void AsUtcWithoutTimeZone(this PropertyBuilder<DateTime> property) =>
        property.HasColumnType(ColumnType).HasConversion(Converter);

    public static void AsUtcWithoutTimeZone(this PropertyBuilder<DateTime?> property) =>
        property.HasColumnType(ColumnType).HasConversion(Converter);
}
