namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ISystemConfigurationProvider
{
    /// <summary>
    /// productTypeId is nullable.
    /// </summary>
    int GetTotalProducts(int configId, int? productTypeId);
    void Refresh();
}
