// Stand-in for the maker's shared data-access library: column list of a DTO for a COPY statement.
namespace Prireto.Common.DataAccess.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// The comma-separated snake_case columns of the DTO's mapped scalar properties, in the order
    /// in which NpgsqlBinaryImporter.WriteRowData writes their values.
    /// </summary>
    public static string GetPropertyNamesToBeInserted<T>(this T dto) where T : class
    {
        ArgumentNullException.ThrowIfNull(dto);
        return string.Join(", ", MappedColumns.Of(dto.GetType()).Select(x => x.Column));
    }
}
