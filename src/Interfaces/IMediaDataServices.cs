using Prireto.Common.Core;
using Prireto.Common.DataAccess.Domain;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface IMediaDataServices
{
    Task<Response<IList<Media>>> GetAllAsync();
    Task<Response<Media>> AddAsync(Media model);
    /// <summary>
    /// Ids here are long.
    /// </summary>
    Task<Response<bool>> DeleteAsync(long id);
    Task<Response<Media>> GetByIdAsync(long id);
    Task<Response<Media>> UpdateAsync(long id, Media model);
}
