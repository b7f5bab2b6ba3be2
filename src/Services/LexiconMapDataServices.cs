using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Public;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <summary>
    /// LexiconMap data services implementation
    /// Provides operations for managing character conversion mappings
    /// </summary>
    public class LexiconMapDataServices(ITransitwarePublicDataContextFactory dataContextFactory, ILoggerFactory loggerFactory) : ILexiconMapDataServices
    {
        private ITransitwarePublicDataContextFactory _dataContextFactory = dataContextFactory;
        private readonly ILogger<LexiconMapDataServices> _logger = loggerFactory.CreateLogger<LexiconMapDataServices>();

        /// <summary>
        /// Import lexicon map records from a stream
        /// </summary>
        /// <param name="maps">Enumerable of lexicon maps to import</param>
        /// <returns>Response containing the result of the import operation</returns>
        public async Task<Response<bool>> ImportAsync(IAsyncEnumerable<LexiconMap> maps)
        {
            // Each call creates and disposes its own context. The name identifies the caller, and
            // the import must finish before disposal.
            await using var repo = _dataContextFactory.Create(nameof(ImportAsync));
            return await repo.AddOrUpdateLexiconMapsAsync(maps);
        }

        /// <summary>
        /// Load all lexicon maps
        /// </summary>
        /// <returns>List of all lexicon maps</returns>
        public async Task<IList<LexiconMap>> LoadAllAsync()
        {
            await using var repo = _dataContextFactory.Create(nameof(LoadAllAsync));
            // AsNoTracking means the returned entities are detached, so changes made to them are
            // never saved by this context.
            return await repo.LexiconMaps.AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// Load all lexicon maps with filtering and sorting
        /// </summary>
        /// <param name="filter">Filter criteria for the lexicon maps</param>
        /// <returns>List of filtered lexicon maps</returns>
        public async Task<IList<LexiconMap>> LoadAllAsync(LexiconMapFilter? filter = null)
        {
            await using var repo = _dataContextFactory.Create(nameof(LoadAllAsync));
            // Nothing is sent to the database until ToListAsync at the end. Each condition below
            // adds an AND to the same query.
            var query = repo.LexiconMaps.AsNoTracking();

            // Apply filters
            if (filter != null)
            {
                // Apply ID filter
                if (filter.Id.HasValue)
                {
                    query = query.Where(x => x.Id == filter.Id.Value);
                }

                // Apply OldChars filter (case insensitive search)
                if (!string.IsNullOrEmpty(filter.OldChars))
                {
                    // Both sides are lowercased, so this is a case-insensitive substring match. A
                    // null or empty OldChars applies no filter.
                    query = query.Where(x => x.OldChars.ToLower().Contains(filter.OldChars.ToLower()));
                }

                // Apply NewChars filter (case insensitive search)
                if (!string.IsNullOrEmpty(filter.NewChars))
                {
                    query = query.Where(x => x.NewChars.ToLower().Contains(filter.NewChars.ToLower()));
                }

                // Apply Type filter
                if (filter.Type.HasValue)
                {
                    // Type is stored as text, so the enum's name is compared lowercased against
                    // the lowercased column.
                    query = query.Where(x => x.Type.ToLower() == filter.Type.ToString().ToLower());
                }

                // Apply IsActive filter
                if (filter.IsActive.HasValue)
                {
                    query = query.Where(x => x.IsActive == filter.IsActive.Value);
                }

                // Apply search term to multiple fields
                if (!string.IsNullOrEmpty(filter.SearchTerm))
                {
                    // The term is lowercased once and matches if it occurs in any of the three
                    // columns (OR), on top of the earlier filters.
                    var search = filter.SearchTerm.ToLower();
                    query = query.Where(x =>
                        x.OldChars.ToLower().Contains(search) ||
                        x.NewChars.ToLower().Contains(search) ||
                        x.Type.ToLower().Contains(search));
                }

                // Apply sorting
                if (!string.IsNullOrEmpty(filter.SortBy.ToString()))
                {
                    // The enum's name is lowercased and matched against the names below. An
                    // unmatched name sorts by Id ascending and ignores SortDescending. With a null
                    // filter no ORDER BY is added, so row order is not guaranteed.
                    query = filter.SortBy.ToString().ToLower() switch
                    {
                        "id" => filter.SortDescending ? query.OrderByDescending(x => x.Id) : query.OrderBy(x => x.Id),
                        "oldchars" => filter.SortDescending ? query.OrderByDescending(x => x.OldChars) : query.OrderBy(x => x.OldChars),
                        "newchars" => filter.SortDescending ? query.OrderByDescending(x => x.NewChars) : query.OrderBy(x => x.NewChars),
                        "type" => filter.SortDescending ? query.OrderByDescending(x => x.Type) : query.OrderBy(x => x.Type),
                        "isactive" => filter.SortDescending ? query.OrderByDescending(x => x.IsActive) : query.OrderBy(x => x.IsActive),
                        _ => query.OrderBy(x => x.Id) // Default sorting
                    };
                }
            }

            // When no rows match, this returns an empty list, not null.
            return await query.ToListAsync();
        }

        /// <summary>
        /// Load lexicon maps by type
        /// </summary>
        /// <param name="type">Lexicon map type filter</param>
        /// <returns>List of lexicon maps of the specified type</returns>
        public async Task<IList<LexiconMap>> LoadAllByTypeAsync(string type)
        {
            await using var repo = _dataContextFactory.Create(nameof(LoadAllByTypeAsync));
            // ILike is PostgreSQL's case-insensitive LIKE, so % and _ in type act as wildcards.
            return await repo.LexiconMaps.AsNoTracking()
                .Where(x => EF.Functions.ILike(x.Type, type))
                .ToListAsync();
        }

        /// <summary>
        /// Get lexicon map by ID
        /// </summary>
        /// <param name="id">Lexicon map ID</param>
        /// <returns>Lexicon map if found else null</returns>
        public async Task<LexiconMap?> GetByIdAsync(long id)
        {
            await using var repo = _dataContextFactory.Create(nameof(GetByIdAsync));
            // Returns null when no row has this id.
            return await repo.LexiconMaps.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        }

        /// <summary>
        /// Update lexicon map by ID
        /// </summary>
        /// <param name="id">Lexicon map ID to update</param>
        /// <param name="source">Updated lexicon map data</param>
        /// <returns>Response containing the updated lexicon map</returns>
        public async Task<Response<LexiconMap>> UpdateAsync(long id, LexiconMapUpdate source)
        {
            await using var repo = _dataContextFactory.Create(nameof(UpdateAsync));

            // The row is loaded detached. It is only used to build the returned object.
            var result = await repo.LexiconMaps.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
            if (result == null)
                return Response<LexiconMap>.Error("LexiconMap not found", nameof(UpdateAsync));

            // Update properties
            result.OldChars = source.OldChars;
            result.NewChars = source.NewChars;
            result.Type = source.Type.ToString();
            result.Description = source.Description;
            result.IsActive = source.IsActive;
            result.LastUpdated = DateTime.UtcNow;
            result.SetKindUtc();

            // ExecuteUpdateAsync sends one UPDATE straight to the database when awaited, without
            // going through the change tracker.
            await repo.LexiconMaps.Where(x => x.Id == id)
                .ExecuteUpdateAsync(setters => setters
                .SetProperty(p => p.OldChars, source.OldChars)
                .SetProperty(p => p.NewChars, source.NewChars)
                .SetProperty(p => p.Type, source.Type.ToString())
                .SetProperty(p => p.Description, source.Description)
                .SetProperty(p => p.IsActive, source.IsActive)
                .SetProperty(p => p.LastUpdated, result.LastUpdated));

            await repo.SaveChangesAsync();
            // The returned entity carries the values assigned above; it is not reread from the
            // database.
            return Response<LexiconMap>.Success(result, nameof(UpdateAsync));
        }
    }
}
