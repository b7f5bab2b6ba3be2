using System.Reflection;

namespace Prireto.Transitware.DataAccess.Domain;

/// <summary>
/// Shared base of the DTOs: the audit fields and the UTC labelling of their dates.
/// </summary>
public abstract class BaseDto
{
    /// <summary>When the row was made (UTC); a new DTO takes the time it was created.</summary>
    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Makes every DateTime property UTC: a value that is not UTC yet is converted from local time
    /// when <paramref name="isLocal"/> is true, else labelled as UTC with its clock value kept.
    /// </summary>
    public void SetKindUtc(bool isLocal = false)
    {
        foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0
                || (property.PropertyType != typeof(DateTime) && property.PropertyType != typeof(DateTime?)))
            {
                continue;
            }

            if (property.GetValue(this) is DateTime value)
            {
                property.SetValue(this, isLocal && value.Kind != DateTimeKind.Utc
                    ? DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime()
                    : DateTime.SpecifyKind(value, DateTimeKind.Utc));
            }
        }
    }
}
