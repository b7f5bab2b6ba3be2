namespace Prireto.Transitware.DataAccess.Domain;

/// <summary>
/// Row of connected_device_batch.
/// </summary>
public class ConnectedDeviceBatch : BaseDto
{
    public long Id { get; set; }
}
