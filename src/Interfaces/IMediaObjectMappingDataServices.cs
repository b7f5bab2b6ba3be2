using Prireto.Common.Core;
using Prireto.Common.DataAccess.Domain;
using Prireto.Transitware.Domain.Public;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IMediaObjectMappingDataServices
{
    /// <summary>
    /// UpdateAsync takes only the entity id, while the reads also take the entity type.
    /// </summary>
    Task<Response<bool>> UpdateAsync(string entityId, List<MediaObjectMapping> models);
    /// <summary>
    /// Deletes by int id.
    /// </summary>
    Task<Response<bool>> DeleteAsync(int id);
    Task<Response<IList<MediaObjectMapping>>> GetByEntityIdAsync(string entityId, string entityType);
    Task<Response<IList<MediaObjectMapping>>> GetAllAsync(string entityType);
    /// <summary>
    /// Takes parsed Excel rows and gives one result per stop update.
    /// </summary>
    Task<Response<List<BulkUploadStopUpdateResult>>> ProcessAndUpdateStopsWithTransaction(List<BulkUploadStopExcelData> data);
}
