using Prireto.Common.Core;
using Prireto.Common.DataAccess.Domain;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IMediaPropertyDataServices
{
    Task<Response<IList<MediaProperty>>> GetAllAsync();
    Task<Response<MediaProperty>> GetByIdAsync(long id);
    Task<Response<MediaProperty>> AddAsync(MediaProperty model);
    Task<Response<bool>> DeleteAsync(long id);
    Task<Response<MediaProperty>> UpdateAsync(long id, MediaProperty model);
    /// <summary>
    /// isRemoveMapping decides whether the property's mappings are also removed.
    /// </summary>
    Task<Response<MediaProperty>> UpdateWithMappingAsync(long id, MediaProperty model, bool isRemoveMapping);
}
