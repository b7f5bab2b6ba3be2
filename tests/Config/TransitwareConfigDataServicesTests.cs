/*
 * Checks the general config service against the database: connected equipment is upserted by MQTT
 * address and read back both synchronously and asynchronously, serial numbers resolve to an MQTT
 * address, and software products are listed and found by product number. Equipment rows come from
 * one helper and differ only in address, serial and vehicle name.
 */
using Prireto.Transitware.DataAccess.PostgreSQL.Services;
using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;
using Prireto.Transitware.Domain.Config;
using Prireto.Transitware.Domain.Enumerations;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Config;

public class TransitwareConfigDataServicesTests(DatabaseFixture db) : IClassFixture<DatabaseFixture>
{
    private readonly TransitwareConfigDataServices _service = new(db.ConfigFactory, db.LoggerFactory);

    private static ConnectedEquipment Equipment(string address, string serial, string vehicle = "Bus 1") => new()
    {
        OperatorId = 3, ProductId = 40, ProductName = "Display", ProductNo = "P-40", SerialNo = serial,
        DpmSerialNo = "DPM-" + serial, EquipmentType = ConnectedEquipmentType.Dem, VehicleNo = "101", VehicleName = vehicle, MqttAddress = address
    };

    /// <summary>
    /// xmin is PostgreSQL's row version column and changes whenever a row is rewritten, so an
    /// unchanged value shows the save left that row alone.
    /// </summary>
    private object RowVersion(string address) => db.Scalar($"SELECT xmin::text FROM config.connected_equipment WHERE mqtt_address = '{address}'");

    [Fact]
    public async Task SaveConnectedEquipment_UpsertsByMqttAddress_WritingOnlyChangedItems()
    {
        _service.SaveConnectedEquipment([Equipment("mqtt/a", "SN-A"), Equipment("mqtt/b", "SN-B")]);
        var (versionA, versionB) = (RowVersion("mqtt/a"), RowVersion("mqtt/b"));

        // mqtt/a is sent again unchanged, mqtt/b changes its vehicle name, and mqtt/c is new.
        _service.SaveConnectedEquipment([Equipment("mqtt/a", "SN-A"), Equipment("mqtt/b", "SN-B", vehicle: "Bus 2"), Equipment("mqtt/c", "SN-C")]);

        Assert.Equal(versionA, RowVersion("mqtt/a"));
        Assert.NotEqual(versionB, RowVersion("mqtt/b"));
        var loaded = await _service.LoadConnectedEquipmentAsync();
        Assert.Equal(["mqtt/a:Bus 1", "mqtt/b:Bus 2", "mqtt/c:Bus 1"], loaded.Select(x => x.MqttAddress + ":" + x.VehicleName).Order());
        var b = loaded.Single(x => x.MqttAddress == "mqtt/b");
        Assert.Equal((3L, 40L, "P-40", "SN-B", "DPM-SN-B", ConnectedEquipmentType.Dem, "101"),
            (b.OperatorId, b.ProductId, b.ProductNo, b.SerialNo, b.DpmSerialNo, b.EquipmentType, b.VehicleNo));
        // The synchronous load must return the same rows, ids included, as the asynchronous one.
        Assert.Equal(loaded.Select(x => (x.Id, x.MqttAddress, x.VehicleName)).Order(),
            _service.LoadConnectedEquipment().Select(x => (x.Id, x.MqttAddress, x.VehicleName)).Order());

        // A serial number resolves to its MQTT address; a blank serial or an unknown one yields an
        // empty string, not null.
        Assert.Equal(("mqtt/c", "", ""), (_service.GetBaseAddressBySerialNo("SN-C"), _service.GetBaseAddressBySerialNo(" "), _service.GetBaseAddressBySerialNo("SN-X")));
    }

    [Fact]
    public async Task LoadSoftwareProducts_ReadsTheStoredProducts_AndFindsOneByProductNo()
    {
        // Scalar also runs plain inserts; its result is ignored here.
        db.Scalar("INSERT INTO config.software_product (product_no) VALUES ('SW-1'), ('SW-2')");

        var products = _service.LoadSoftwareProducts();
        var productsAsync = await _service.LoadSoftwareProductsAsync();
        var one = _service.LoadSoftwareProductByProductNo("SW-2");

        Assert.Equal(["SW-1", "SW-2"], products.Select(x => x.ProductNo).Order());
        Assert.Equal(products.Select(x => (x.Id, x.ProductNo)).Order(), productsAsync.Select(x => (x.Id, x.ProductNo)).Order());
        Assert.Equal(products.Single(x => x.ProductNo == "SW-2").Id, one.Id);
        // An unknown product number gives null.
        Assert.Null(_service.LoadSoftwareProductByProductNo("SW-9"));
    }
}
