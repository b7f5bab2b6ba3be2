/*
 * Pairs a device's product and serial numbers with the vehicle it is on and its kind, and carries
 * creation and update times.
 */
using Prireto.Transitware.Domain.Enumerations;

namespace Prireto.Transitware.Domain.Config;

/// <summary>
/// A device connected on a vehicle, reachable at its MQTT address.
/// </summary>
public class ConnectedEquipment
{
    public long Id { get; set; }
    public long OperatorId { get; set; }
    public long ProductId { get; set; }
    public string ProductName { get; set; }
    public string ProductNo { get; set; }
    public string SerialNo { get; set; }
    public string DpmSerialNo { get; set; }
    /// <summary>
    /// Unknown is the enum's first member, so it is what an unset type reads as.
    /// </summary>
    public ConnectedEquipmentType EquipmentType { get; set; }
    public string VehicleNo { get; set; }
    public string VehicleName { get; set; }
    public string MqttAddress { get; set; }
    /// <summary>
    /// Both times default to the UTC time the object is made, each read separately.
    /// </summary>
    public DateTime CreateDate { get; set; } = DateTime.UtcNow;
    public DateTime LastUpdate { get; set; } = DateTime.UtcNow;
}
