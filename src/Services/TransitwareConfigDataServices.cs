/*
 * Reads and writes Transitware configuration records: software products and connected equipment.
 * Each public call opens its own config data context from the factory, queries it, and maps
 * database DTOs to domain objects through extension methods. The context is disposed when the call
 * returns. Saving connected equipment is an upsert keyed on MQTT address. A matched row is updated
 * only when its contents differ, an unmatched item is inserted, and each change is saved right
 * away. Apart from the factory and logger, nothing is kept between calls.
 */
using Prireto.Transitware.DataAccess.Domain.Config;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Transitware.Domain.Config;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ConnectedEquipment = Prireto.Transitware.Domain.Config.ConnectedEquipment;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

public class TransitwareConfigDataServices : ITransitwareConfigDataServices
{
    private ITransitwareConfigDataContextFactory _dataContextFactory;
    private readonly ILogger<TransitwareConfigDataServices> _logger;

    public TransitwareConfigDataServices(ITransitwareConfigDataContextFactory configDataContextFactory,
        ILoggerFactory loggerFactory)
    {
        _dataContextFactory = configDataContextFactory;
        _logger = loggerFactory.CreateLogger<TransitwareConfigDataServices>();
    }



    public IList<SoftwareProduct> LoadSoftwareProducts()
    {
        using var repo = _dataContextFactory.Create(nameof(LoadSoftwareProducts));
        // The first ToList runs the query, so ToSoftwareProduct is applied in memory rather than
        // translated to SQL. The mapped list is complete before the context is disposed.
        return repo.SoftwareProducts.ToList().Select(item => item.ToSoftwareProduct()).ToList();
    }

    public async Task<IList<SoftwareProduct>> LoadSoftwareProductsAsync()
    {
        await using var repo = _dataContextFactory.Create(nameof(LoadSoftwareProductsAsync));
        // Awaiting ToListAsync loads all rows first. The mapping then runs in memory on the loaded
        // list.
        return (await repo.SoftwareProducts.ToListAsync()).Select(item => item.ToSoftwareProduct()).ToList();
    }



    public IList<ConnectedEquipment> LoadConnectedEquipment()
    {
        using var repo = _dataContextFactory.Create(nameof(LoadConnectedEquipment));
        return repo.ConnectedEquipment.ToList().Select(item => item.ToConnectedEquipment()).ToList();
    }

    public async Task<IList<ConnectedEquipment>> LoadConnectedEquipmentAsync()
    {
        await using var repo = _dataContextFactory.Create(nameof(LoadConnectedEquipmentAsync));
        return (await repo.ConnectedEquipment.ToListAsync()).Select(item => item.ToConnectedEquipment()).ToList();
    }

    /// <summary>
    /// Each item is looked up by MQTT address against the database. Every insert or update is
    /// committed before the next item is processed. So if two items share an address, the first
    /// inserts the row and the second finds it and updates it. A failure partway through leaves the
    /// earlier items saved. A null list throws when the loop starts.
    /// </summary>
    public void SaveConnectedEquipment(IList<ConnectedEquipment> connectedEquipmentItems)
    {
        using var repo = _dataContextFactory.Create(nameof(SaveConnectedEquipment));
        foreach (var connectedEquipmentItem in connectedEquipmentItems)
        {
            var existingItem = repo.ConnectedEquipment.FirstOrDefault(item =>
                item.MqttAddress == connectedEquipmentItem.MqttAddress);
            if (existingItem != null)
            {
                DoUpdateConnectedEquipmentWhereNeeded(repo, existingItem, connectedEquipmentItem);
            }
            else
            {
                DoAddNewConnectedEquipment(repo, connectedEquipmentItem);
            }
        }
    }

    public SoftwareProduct LoadSoftwareProductByProductNo(string productNo)
    {
        using var repo = _dataContextFactory.Create(nameof(LoadSoftwareProductByProductNo));
        var dbEntity = repo.SoftwareProducts.FirstOrDefault(item => item.ProductNo == productNo);
        // Returns null when no product has the given number.
        return dbEntity?.ToSoftwareProduct();
    }

    public string GetBaseAddressBySerialNo(string serialNo)
    {
        // A null, empty or whitespace serial returns an empty string without opening a context.
        if (string.IsNullOrWhiteSpace(serialNo))
        {
            return string.Empty;
        }

        using var repo = _dataContextFactory.Create(nameof(GetBaseAddressBySerialNo));
        var dbItem = repo.ConnectedEquipment.FirstOrDefault(item => item.SerialNo == serialNo);
        // The stored MQTT address serves as the base address. An unknown serial also gives an
        // empty string, the same result as a blank serial.
        return dbItem != null ? dbItem.MqttAddress : string.Empty;
    }


    /// <summary>
    /// existingItem was loaded by the same repo context, so UpdateFromSource followed by
    /// SaveChanges on that context writes the changes to its row.
    /// </summary>
    private void DoUpdateConnectedEquipmentWhereNeeded(TransitwareConfigDataContext repo, ConnectedEquipmentDto existingItem, ConnectedEquipment connectedEquipment)
    {
        var newItem = connectedEquipment.ToConnectedEquipmentDto();
        // The incoming item is converted to a DTO and compared with the stored row. The row is
        // saved only when NeedsUpdating reports a difference, so unchanged items cost no write.
        if (existingItem.NeedsUpdating(newItem))
        {
            existingItem.UpdateFromSource(newItem);
            repo.SaveChanges();
        }
    }

    private void DoAddNewConnectedEquipment(TransitwareConfigDataContext repo, ConnectedEquipment connectedEquipment)
    {
        var newItem = connectedEquipment.ToConnectedEquipmentDto();
        // The new DTO is added and saved at once, so a later item in the same batch with this
        // address finds the row and updates it instead.
        repo.ConnectedEquipment.Add(newItem);
        repo.SaveChanges();
    }

}
