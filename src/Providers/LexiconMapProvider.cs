/*
 * Keeps an in-memory, case-insensitive lookup from LexiconMap OldChars to NewChars, loaded from
 * the public data context. Either constructor loads the rules at once by calling Refresh, and
 * later Refresh or RefreshAsync calls reload them. Which constructor ran decides the data source:
 * one context created up front and reused by every refresh, or a fresh scope and context for each
 * refresh. Each reload builds a new dictionary and swaps the Rules reference, so readers see
 * either the whole old set or the whole new one.
 */
using Prireto.Transitware.DataAccess.Domain.Public;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers
{
    public class LexiconMapProvider : ILexiconMapProvider
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly TransitwarePublicDataContext _context;
        /// <summary>
        /// Volatile so that a reference swapped in by UpdateRules on one thread is seen by readers
        /// on other threads; it starts empty.
        /// </summary>
        private volatile IDictionary<string, string> _rules = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LexiconMapProvider(IServiceScopeFactory serviceScopeFactory)
        {
            _scopeFactory = serviceScopeFactory;
            Refresh();
        }

        public LexiconMapProvider(ITransitwarePublicDataContextFactory dataContextFactory)
        {
            _context = dataContextFactory.Create();
            Refresh();
        }

        public IDictionary<string, string> Rules => _rules;

        public void Refresh()
        {
            if (_context != null)
            {
                var mappings = _context.LexiconMaps.AsNoTracking().ToList();
                UpdateRules(mappings);
                return;
            }

            using var scope = _scopeFactory.CreateScope();
            var contextFactory = scope.ServiceProvider.GetRequiredService<ITransitwarePublicDataContextFactory>();
            using var context = contextFactory.Create("Refresh");

            var dbMappings = context.LexiconMaps.AsNoTracking().ToList();
            UpdateRules(dbMappings);
        }

        public async Task RefreshAsync()
        {
            if (_context != null)
            {
                var mappings = await _context.LexiconMaps.AsNoTracking().ToListAsync();
                UpdateRules(mappings);
                return;
            }

            await using var scope = _scopeFactory.CreateAsyncScope();
            var contextFactory = scope.ServiceProvider.GetRequiredService<ITransitwarePublicDataContextFactory>();
            await using var context = contextFactory.Create("RefreshAsync");
            var dbMappings = await context.LexiconMaps.AsNoTracking().ToListAsync();
            UpdateRules(dbMappings);
        }

        private void UpdateRules(IList<LexiconMap> mappings)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var mapping in mappings)
            {
                // Indexer assignment, not Add, so rows that share OldChars, ignoring case, do not
                // throw; the later row wins. For example, rows "ae" to "x" then "AE" to "y" leave
                // one entry whose value is "y".
                dict[mapping.OldChars] = mapping.NewChars;
            }
            _rules = dict;
        }
    }
}
