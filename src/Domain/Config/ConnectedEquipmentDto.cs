namespace Prireto.Transitware.DataAccess.Domain.Config;

/// <summary>
/// Row of connected_equipment; the equipment type is stored by its enum name.
/// </summary>
public class ConnectedEquipmentDto : BaseDto
{
    public long Id { get; set; }
    public long OperatorId { get; set; }
    public long ProductId { get; set; }
    public string ProductName { get; set; }
    public string ProductNo { get; set; }
    public string SerialNo { get; set; }
    public string DpmSerialNo { get; set; }
    public string EquipmentType { get; set; }
    public string VehicleNo { get; set; }
    public string VehicleName { get; set; }
    public string MqttAddress { get; set; }

    /// <summary>True when any stored field but the key and the dates differs from the source.</summary>
    public bool NeedsUpdating(ConnectedEquipmentDto source) =>
        OperatorId != source.OperatorId || ProductId != source.ProductId || ProductName != source.ProductName
        || ProductNo != source.ProductNo || SerialNo != source.SerialNo || DpmSerialNo != source.DpmSerialNo
        || EquipmentType != source.EquipmentType || VehicleNo != source.VehicleNo
        || VehicleName != source.VehicleName || MqttAddress != source.MqttAddress;

    /// <summary>Copies every stored field but the key and the dates from the source.</summary>
    public void UpdateFromSource(ConnectedEquipmentDto source)
    {
        OperatorId = source.OperatorId;
        ProductId = source.ProductId;
        ProductName = source.ProductName;
        ProductNo = source.ProductNo;
        SerialNo = source.SerialNo;
        DpmSerialNo = source.DpmSerialNo;
        EquipmentType = source.EquipmentType;
        VehicleNo = source.VehicleNo;
        VehicleName = source.VehicleName;
        MqttAddress = source.MqttAddress;
    }
}
