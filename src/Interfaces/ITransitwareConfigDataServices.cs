using Prireto.Transitware.DataAccess.Domain.Config;
using Prireto.Transitware.Domain.Config;
using ConnectedEquipment = Prireto.Transitware.Domain.Config.ConnectedEquipment;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ITransitwareConfigDataServices
{
    IList<SoftwareProduct> LoadSoftwareProducts();
    Task<IList<SoftwareProduct>> LoadSoftwareProductsAsync();
    IList<ConnectedEquipment> LoadConnectedEquipment();
    Task<IList<ConnectedEquipment>> LoadConnectedEquipmentAsync();
    /// <summary>
    /// Saves a whole list in one call and returns nothing.
    /// </summary>
    void SaveConnectedEquipment(IList<ConnectedEquipment> connectedEquipmentItems);
    SoftwareProduct LoadSoftwareProductByProductNo(string productNo);
    string GetBaseAddressBySerialNo(string serialNo);
}
