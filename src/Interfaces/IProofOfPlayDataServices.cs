using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Analytic;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IProofOfPlayDataServices
{
    Task<Response<ProofOfPlayResponseData>> CreateAsync(IList<ProofOfPlayDto> proofOfPlays);
    /// <summary>
    /// Gives those of the given ids that are already stored.
    /// </summary>
    Task<Response<List<string>>> GetExistingIdsAsync(IList<string> ids);
    Task<Response<List<ProofOfPlayWeeklyResultDto>>> GetWeeklyPlayCountsAsync();
    /// <summary>
    /// Both dashboard reads take the same filters and give a paged result.
    /// </summary>
    Task<PagedResult<ProofOfPlayDashboardData>> GetProofOfPlayDataAsync(ProofOfPlayDashboardFilterParams filters);
    Task<PagedResult<ProofOfPlayGroupedResultDto>> GetProofOfPlayGroupedAsync(ProofOfPlayDashboardFilterParams filters);
}
