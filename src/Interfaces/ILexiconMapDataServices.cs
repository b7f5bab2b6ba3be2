using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Public;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ILexiconMapDataServices
{
    Task<Response<bool>> ImportAsync(IAsyncEnumerable<LexiconMap> maps);
    Task<IList<LexiconMap>> LoadAllAsync();
    /// <summary>
    /// A call with no arguments binds to the parameterless overload above, because C# prefers a
    /// candidate that needs no omitted optional parameters.
    /// </summary>
    Task<IList<LexiconMap>> LoadAllAsync(LexiconMapFilter filter = null);
    Task<IList<LexiconMap>> LoadAllByTypeAsync(string type);
    Task<LexiconMap> GetByIdAsync(long id);
    Task<Response<LexiconMap>> UpdateAsync(long id, LexiconMapUpdate source);
}
