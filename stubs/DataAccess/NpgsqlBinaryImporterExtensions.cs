// Stand-in for the maker's shared data-access library: writes a DTO as one row of a binary COPY.
using Npgsql;
using NpgsqlTypes;
using Prireto.Common.DataAccess.Extensions;

namespace Prireto.Common.DataAccess.PostgreSQL.Extensions;

public static class NpgsqlBinaryImporterExtensions
{
    /// <summary>
    /// Writes the row's mapped scalar properties, in the order of GetPropertyNamesToBeInserted, as
    /// the PostgreSQL types EF gives them: DateTime goes to timestamptz, converted from local time
    /// when <paramref name="isLocal"/> is true, else labelled UTC with its clock value kept; enums
    /// go as integers. Call after StartRow.
    /// </summary>
    public static void WriteRowData<T>(this NpgsqlBinaryImporter writer, T row, bool isLocal) where T : class
    {
        ArgumentNullException.ThrowIfNull(row);
        foreach (var (property, _) in MappedColumns.Of(row.GetType()))
        {
            var value = property.GetValue(row);
            switch (value)
            {
                case null:
                    writer.WriteNull();
                    break;
                case DateTime dateTime:
                    writer.Write(isLocal
                        ? DateTime.SpecifyKind(dateTime, DateTimeKind.Local).ToUniversalTime()
                        : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc), NpgsqlDbType.TimestampTz);
                    break;
                case DateTimeOffset dateTimeOffset:
                    writer.Write(dateTimeOffset.ToUniversalTime(), NpgsqlDbType.TimestampTz);
                    break;
                case Enum:
                    writer.Write(Convert.ToInt32(value), NpgsqlDbType.Integer);
                    break;
                case byte or sbyte:
                    writer.Write(Convert.ToInt16(value), NpgsqlDbType.Smallint);
                    break;
                default:
                    writer.Write(value, DbTypeOf(value));
                    break;
            }
        }
    }

    private static NpgsqlDbType DbTypeOf(object value) => value switch
    {
        string => NpgsqlDbType.Text,
        bool => NpgsqlDbType.Boolean,
        short => NpgsqlDbType.Smallint,
        int => NpgsqlDbType.Integer,
        long => NpgsqlDbType.Bigint,
        float => NpgsqlDbType.Real,
        double => NpgsqlDbType.Double,
        decimal => NpgsqlDbType.Numeric,
        Guid => NpgsqlDbType.Uuid,
        DateOnly => NpgsqlDbType.Date,
        TimeOnly => NpgsqlDbType.Time,
        TimeSpan => NpgsqlDbType.Interval,
        byte[] => NpgsqlDbType.Bytea,
        _ => throw new NotSupportedException($"No PostgreSQL type for {value.GetType()}."),
    };
}
