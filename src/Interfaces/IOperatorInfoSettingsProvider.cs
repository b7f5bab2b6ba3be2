using Prireto.Transitware.Domain.Settings;

namespace Prireto.Transitware.Services.API.Interfaces;

/// <summary>
/// Supplies the operator's settings; the library's caller hands an implementation in.
/// </summary>
public interface IOperatorInfoSettingsProvider
{
    OperatorInfoSettings Get();
}
