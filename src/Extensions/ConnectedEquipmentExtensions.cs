/*
 * Maps connected-equipment records between domain and DTO forms, storing the equipment type as its
 * enum name, and maps a software-product DTO to its domain type.
 */
using Prireto.Common.Core.Utils;
using Prireto.Transitware.DataAccess.Domain.Config;
using Prireto.Transitware.Domain.Config;
using Prireto.Transitware.Domain.Enumerations;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions;

public static class ConnectedEquipmentExtensions
{
    #region Public 

    /// <summary>
    /// Copies the fields one to one, writing EquipmentType as its name, for example Unknown becomes
    /// "Unknown". The CreateDate and LastUpdate timestamps are copied only in this direction.
    /// </summary>
    public static ConnectedEquipmentDto ToConnectedEquipmentDto(this ConnectedEquipment source)
    {
        var destination = new ConnectedEquipmentDto
        {
            Id = source.Id,
            OperatorId = source.OperatorId,
            ProductId = source.ProductId,
            ProductName = source.ProductName,
            ProductNo = source.ProductNo,
            SerialNo = source.SerialNo,
            DpmSerialNo = source.DpmSerialNo,
            EquipmentType = source.EquipmentType.ToString(),
            VehicleNo = source.VehicleNo,
            VehicleName = source.VehicleName,
            MqttAddress = source.MqttAddress

        };
        destination.CreateDate = source.CreateDate;
        destination.LastUpdate = source.LastUpdate;
        return destination;
    }

    /// <summary>
    /// A stored type text that doesn't match ConnectedEquipmentType falls back to Unknown.
    /// CreateDate and LastUpdate are not carried back to the domain object.
    /// </summary>
    public static ConnectedEquipment ToConnectedEquipment(this ConnectedEquipmentDto source)
    {
        var destination = new ConnectedEquipment
        {
            Id = source.Id,
            OperatorId = source.OperatorId,
            ProductId = source.ProductId,
            ProductName = source.ProductName,
            ProductNo = source.ProductNo,
            SerialNo = source.SerialNo,
            DpmSerialNo = source.DpmSerialNo,
            EquipmentType = TypeConverter.StringToEnum(source.EquipmentType, ConnectedEquipmentType.Unknown),
            VehicleNo = source.VehicleNo,
            VehicleName = source.VehicleName,
            MqttAddress = source.MqttAddress

        };

        return destination;
    }

    /// <summary>
    /// Only Id and ProductNo are carried over.
    /// </summary>
    public static SoftwareProduct ToSoftwareProduct(this SoftwareProductDto source)
    {
        return new SoftwareProduct
        {
            Id = source.Id,
            ProductNo = source.ProductNo
        };
    }
    #endregion
}
