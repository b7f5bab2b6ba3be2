/*
 * Turns a system configuration into a dropdown option keyed by its config id.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Asset;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class SystemConfigurationDtoExtensions
{
    #region Public 

    /// <summary>
    /// The label is the id as text and the value is the numeric id. Every item gets the fixed
    /// category "config_id".
    /// </summary>
    public static DropdownResponse ToDropdownResponse(this SystemConfigurationDto thisItem) =>
        new()
        {
            Label = thisItem.ConfigId.ToString(),
            Value = thisItem.ConfigId,
            Category = "config_id"
        };
    #endregion
}
