using Prireto.Common.Core;
using Prireto.Common.DataAccess.Domain;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <summary>
    /// Media data services implementation
    /// </summary>
    public class MediaDataServices(ITransitwarePublicDataContextFactory dataContextFactory) : IMediaDataServices
    {
        private ITransitwarePublicDataContextFactory _dataContextFactory = dataContextFactory;

        /// <summary>
        /// Get all data in Media
        /// </summary>
        /// <returns>Response with return status and data, return list of all Media</returns>
        public async Task<Response<IList<Media>?>> GetAllAsync()
        {
            await using var repo = _dataContextFactory.Create(nameof(GetAllAsync));
            // Loads every row with no filter or paging. An empty table gives Success with an empty
            // list.
            var result = await repo.Medias.ToListAsync();

            return Response<IList<Media>?>.Success(result, "", nameof(GetAllAsync));
        }

        /// <summary>
        /// Add new data in Media
        /// </summary>
        /// <param name="model">Media model info</param>
        /// <returns>Response with return status and data, return inserted record</returns>
        public async Task<Response<Media?>> AddAsync(Media model)
        {
            // The timestamp is set on the caller's instance before any context exists; the same
            // instance is returned.
            model.CreateDate = DateTime.UtcNow;

            await using var repo = _dataContextFactory.Create(nameof(AddAsync));
            await repo.Medias.AddAsync(model);
            await repo.SaveChangesAsync();

            return Response<Media?>.Success(model, "", nameof(AddAsync));
        }

        /// <summary>
        /// Delete data from Media
        /// </summary>
        /// <param name="id">Media ID</param>
        /// <returns>Response with return status and data, return deleting status</returns>
        public async Task<Response<bool>> DeleteAsync(long id)
        {
            await using var repo = _dataContextFactory.Create(nameof(DeleteAsync));

            // FindAsync checks entities already tracked by this context before querying by primary
            // key. A missing id gives an Error response, not an exception.
            var result = await repo.Medias.FindAsync(id);
            if (result == null)
                return Response<bool>.Error("Media not found", nameof(DeleteAsync));

            // Remove needs the loaded entity, so a delete costs a read plus the DELETE.
            repo.Medias.Remove(result);
            await repo.SaveChangesAsync();

            return Response<bool>.Success(true, "", nameof(DeleteAsync));
        }

        /// <summary>
        /// Gets details of Media based on ID
        /// </summary>
        /// <param name="id">Media ID</param>
        /// <returns>Response with return status and data, 
        /// return requested Media</returns>
        public async Task<Response<Media?>> GetByIdAsync(long id)
        {
            await using var repo = _dataContextFactory.Create(nameof(GetByIdAsync));
            var media = await repo.Medias.FindAsync(id);

            if (media == null)
                return Response<Media?>.Error("Media not found", nameof(GetByIdAsync));

            return Response<Media?>.Success(media, "", nameof(GetByIdAsync));
        }

        /// <summary>
        /// Update data in Media by ID
        /// </summary>
        /// <param name="id">Media ID</param>
        /// <param name="model">Media model info</param>
        /// <returns>Response with return status and data, return updated record</returns>
        public async Task<Response<Media?>> UpdateAsync(long id, Media model)
        {
            try
            {
                // Any exception from loading or saving is caught and returned as an Error with its
                // message; Add and Delete do not catch.
                await using var repo = _dataContextFactory.Create(nameof(UpdateAsync));

                var result = await repo.Medias.FindAsync(id);
                if (result == null)
                    return Response<Media?>.Error("Media not found", nameof(UpdateAsync));

                if (!string.IsNullOrEmpty(model.Value))
                {
                    result.Value = model.Value;
                    result.FileSize = model.FileSize;
                    result.FileType = model.FileType;
                }

                result.Name = model.Name;
                result.Type = model.Type.ToString();
                result.Description = model.Description;

                result.LastUpdate = DateTime.UtcNow;

                // Update marks every property modified, so all columns are written, not only the
                // ones changed here.
                repo.Medias.Update(result);
                await repo.SaveChangesAsync();

                // The stored entity is returned, with the saved fields and dates.
                return Response<Media?>.Success(result, "", nameof(UpdateAsync));
            }
            catch (Exception ex)
            {
                return Response<Media?>.Error(ex.Message, nameof(UpdateAsync));
            }
        }
    }
}
