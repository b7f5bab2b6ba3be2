/*
 * Provides create, read, update and delete operations for media property records, opening a new
 * data context for each call and disposing it when the method ends. Reads eagerly load the icon
 * and image media, and writes stamp UTC timestamps. Outcomes come back as Response objects: a
 * missing record becomes an error response, and the add and update methods also turn exceptions
 * into error responses. UpdateWithMappingAsync runs inside an explicit transaction, so the field
 * changes and the removal of linked object mappings commit or roll back together.
 */
using Prireto.Common.Core;
using Prireto.Common.DataAccess.Domain;
using Prireto.Common.DataAccess.Enums;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

public class MediaPropertyDataServices : IMediaPropertyDataServices
{
    /// <summary>
    /// Each call asks this factory for its own context and passes the calling method's name, so no
    /// context is shared between calls.
    /// </summary>
    private readonly ITransitwarePublicDataContextFactory _dataContextFactory;

    public MediaPropertyDataServices(ITransitwarePublicDataContextFactory dataContextFactory)
    {
        _dataContextFactory = dataContextFactory;
    }
    
    public async Task<Response<IList<MediaProperty>>> GetAllAsync()
    {
        // The Include calls load both media navigations before the context is disposed, so callers
        // can use them afterwards. An empty table gives an empty list, which is still a success.
        await using var repo = _dataContextFactory.Create(nameof(GetAllAsync));

        var outputModel = await repo.MediaProperties
            .Include(p => p.IconMedia)
            .Include(m => m.ImageMedia)
            .ToListAsync();
        return Response<IList<MediaProperty>>.Success(outputModel, "", nameof(GetAllAsync));
    }

    public async Task<Response<MediaProperty>> GetByIdAsync(long id)
    {
        await using var repo = _dataContextFactory.Create(nameof(GetByIdAsync));
        
        var mediaProperty = await repo.MediaProperties.Include(p => p.IconMedia)
            .Include(m => m.ImageMedia).FirstOrDefaultAsync(x => x.Id == id);
        // FirstOrDefaultAsync yields null when no row has this id, and that case is reported as an
        // error response. Database exceptions are not caught here and reach the caller.
        if (mediaProperty is null)
        {
            return Response<MediaProperty>.Error("Media property not found", nameof(GetByIdAsync));
        }

        return Response<MediaProperty>.Success(mediaProperty, "", nameof(GetByIdAsync));
    }

    public async Task<Response<MediaProperty>> AddAsync(MediaProperty model)
    {
        try
        {
            // CreateDate is stamped here with the UTC time, so any value the caller supplied is
            // overwritten.
            model.CreateDate = DateTime.UtcNow;

            await using var repo = _dataContextFactory.Create(nameof(AddAsync));
            
            repo.MediaProperties.Add(model);
            await repo.SaveChangesAsync();
            
            return Response<MediaProperty>.Success(model, "", nameof(AddAsync));
        }
        catch (Exception e)
        {
            return Response<MediaProperty>.Error(e.Message, nameof(AddAsync));
        }
    }

    public async Task<Response<bool>> DeleteAsync(long id)
    {
        await using var repo = _dataContextFactory.Create(nameof(DeleteAsync));
        
        // FindAsync looks up by primary key and returns the entity tracked, so Remove can act on
        // it directly.
        var mediaProperty = await repo.MediaProperties.FindAsync(id);
        if (mediaProperty == null)
        {
            return Response<bool>.Error("Media property not found", nameof(DeleteAsync));
        }

        repo.MediaProperties.Remove(mediaProperty);
        // Unlike the add and update methods, this method does not catch failures from the save.
        await repo.SaveChangesAsync();

        return Response<bool>.Success(true, "", nameof(DeleteAsync));
    }

    public async Task<Response<MediaProperty>> UpdateAsync(long id, MediaProperty model)
    {
        await using var repo = _dataContextFactory.Create(nameof(UpdateAsync));

        try
        {
            // The entity is tracked, so the values assigned below are written on save. Fields not
            // copied, such as CreateDate, keep their stored values.
            var mediaProperty = await repo.MediaProperties.FindAsync(id);   
            if (mediaProperty == null)
            {
                return Response<MediaProperty>.Error("Media property not found", nameof(UpdateAsync));
            }
            
            mediaProperty.Id = id;
            mediaProperty.Category = model.Category;
            mediaProperty.Name = model.Name;
            mediaProperty.IconMediaId = model.IconMediaId;
            mediaProperty.ImageMediaId = model.ImageMediaId;
            mediaProperty.Latitude = model.Latitude;
            mediaProperty.Longitude = model.Longitude;
            mediaProperty.Description = model.Description;
            mediaProperty.IsActive = model.IsActive;
            mediaProperty.LastUpdate = DateTime.UtcNow;

            // Update marks every property as modified, so the whole row is written rather than
            // only the changed columns.
            repo.MediaProperties.Update(mediaProperty);
            await repo.SaveChangesAsync();
            
            return Response<MediaProperty>.Success(mediaProperty,"", nameof(UpdateAsync));
        }
        catch (Exception ex)
        {
            return Response<MediaProperty>.Error(ex.Message, nameof(UpdateAsync));
        }
    }
    
    public async Task<Response<MediaProperty>> UpdateWithMappingAsync(long id, MediaProperty model, bool isRemoveMapping)
    {
        await using var repo = _dataContextFactory.Create(nameof(UpdateWithMappingAsync));
        // The transaction wraps the lookup, the update and any mapping removal on this one
        // context.
        await using var transaction = await repo.Database.BeginTransactionAsync();
        try
        {
            var mediaProperty = await repo.MediaProperties.FindAsync(id);
            if (mediaProperty == null)
            {
                // Returning here leaves the transaction uncommitted, and disposing it discards it;
                // nothing has been saved at this point.
                return Response<MediaProperty>.Error("Media property not found", nameof(UpdateWithMappingAsync));
            }

            mediaProperty.Id = id;
            mediaProperty.Category = model.Category;
            mediaProperty.Name = model.Name;
            mediaProperty.IconMediaId = model.IconMediaId;
            mediaProperty.ImageMediaId = model.ImageMediaId;
            mediaProperty.Latitude = model.Latitude;
            mediaProperty.Longitude = model.Longitude;
            mediaProperty.Description = model.Description;
            mediaProperty.IsActive = model.IsActive;
            mediaProperty.LastUpdate = DateTime.UtcNow;

            repo.MediaProperties.Update(mediaProperty);

            // Mappings are removed only when the incoming model is inactive and the caller asks
            // for removal. For example, IsActive false with isRemoveMapping true deletes every
            // mapping with this property id, while IsActive true ignores the flag.
            if (!model.IsActive && isRemoveMapping)
            {
                var mediaObjectMappings = await repo.MediaObjectMappings
                    .Where(x => x.MediaPropertyId == mediaProperty.Id).ToListAsync();
                
                repo.MediaObjectMappings.RemoveRange(mediaObjectMappings);  
            }
            
            // A single save writes the property update and the mapping deletions inside the open
            // transaction.
            await repo.SaveChangesAsync();
            await transaction.CommitAsync();
            
            return Response<MediaProperty>.Success(mediaProperty,"", nameof(UpdateWithMappingAsync));
        }
        catch (Exception ex)
        {
            // Rolling back undoes any writes the save made before it failed, so the property and
            // its mappings stay consistent.
            await transaction.RollbackAsync();
            return Response<MediaProperty>.Error(ex.Message, nameof(UpdateWithMappingAsync));
        }
    }
}
