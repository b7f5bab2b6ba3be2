// Stand-in for the maker's GTFS integration: a stop-monitoring row of the GTFS API.
namespace Prireto.Integration.GTFS.Domain.API;

public class StopMonitoringDto
{
}
