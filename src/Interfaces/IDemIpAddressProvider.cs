/*
 * Gives a string-to-string map of IP addresses, asynchronously and with cancellation.
 */
namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IDemIpAddressProvider
{
    Task<IDictionary<string, string>> GetIpAddressesAsync(CancellationToken cancellationToken = default);
}
