/*
 * Reads asset enum rows from the asset data context and returns them wrapped in successful
 * responses. Each of the four methods creates its own context from the injected factory, passing
 * its own method name, and runs one query ordered by Id. It materializes the rows with ToList, and
 * the context is disposed when the using block ends. The two category methods add an equality
 * filter on Category. Every method times its work with a stopwatch and logs the row count and
 * elapsed milliseconds at debug level.
 */
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Integration.MQTT.DataAccess;
using Prireto.Transitware.DataAccess;
using Prireto.Transitware.DataAccess.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Prireto.Transitware.DataAccess.Domain.Asset;
using System.Diagnostics;
using Prireto.Common.Core;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class AssetEnumDataServices : IAssetEnumDataServices
    {
        /// <summary>
        /// Supplies a fresh data context for each call, so calls never share a context.
        /// </summary>
        private readonly ITransitwareAssetDataContextFactory dataContextFactory;
        private readonly ILogger<AssetEnumDataServices> _logger;

        public AssetEnumDataServices(ITransitwareAssetDataContextFactory dataContextFactory, ILoggerFactory loggerFactory)
        {
            this.dataContextFactory = dataContextFactory;
            // The logger is built here from the factory and typed to this class, rather than being
            // injected directly.
            this._logger = loggerFactory.CreateLogger<AssetEnumDataServices>();
        }

        public Response<IList<AssetEnumDto>> LoadAssetEnums()
        {
            this._logger.LogDebug("LoadAssetEnums started");

            var stopwatch = new Stopwatch();
            // Timing starts before the context is created, so the logged elapsed time covers
            // context creation as well as the query.
            stopwatch.Start();
            using (var context = this.dataContextFactory.Create("LoadAssetEnums"))
            {
                // ToList runs the query inside the using block, so the returned list is fully
                // loaded before the context is disposed. An empty table yields an empty list and
                // still a success response.
                var results = context.AssetEnums.OrderBy(x => x.Id).ToList();

                stopwatch.Stop();
                this._logger.LogDebug("LoadAssetEnums with total: [{count}] elapsed in [{elapsed}] ms", results.Count, stopwatch.ElapsedMilliseconds);

                return Response<IList<AssetEnumDto>>.Success(results);
            }
        }

        /// <summary>
        /// Runs the same query with the same ordering and log texts as LoadAssetEnums, including
        /// its "LoadAssetEnums started" message, but passes its own name to the factory.
        /// </summary>
        public async Task<Response<IList<AssetEnumDto>>> LoadAssetEnumsAsync()
        {
            this._logger.LogDebug("LoadAssetEnums started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using (var context = this.dataContextFactory.Create("LoadAssetEnumsAsync"))
            {
                var results = context.AssetEnums.OrderBy(x => x.Id).ToList();

                stopwatch.Stop();
                this._logger.LogDebug("LoadAssetEnums with total: [{count}] elapsed in [{elapsed}] ms", results.Count, stopwatch.ElapsedMilliseconds);

                return Response<IList<AssetEnumDto>>.Success(results);
            }
        }

        public Response<IList<AssetEnumDto>> LoadAssetEnumsByCategory(string category)
        {
            this._logger.LogDebug("LoadAssetEnumsByCategory started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using (var context = this.dataContextFactory.Create("LoadAssetEnumsByCategory"))
            {
                // Keeps only rows whose Category equals the argument; for example, category "X"
                // returns just the "X" rows in ascending Id order.
                var results = context.AssetEnums.Where(x => x.Category.Equals(category)).OrderBy(x => x.Id).ToList();

                stopwatch.Stop();
                this._logger.LogDebug("LoadAssetEnumsByCategory with total: [{count}] elapsed in [{elapsed}] ms", results.Count, stopwatch.ElapsedMilliseconds);

                return Response<IList<AssetEnumDto>>.Success(results);
            }
        }

        public async Task<Response<IList<AssetEnumDto>>> LoadAssetEnumsByCategoryAsync(string category)
        {
            this._logger.LogDebug("LoadAssetEnumsByCategoryAsync started");

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // With await using, the context is disposed asynchronously when the block ends.
            await using (var context = this.dataContextFactory.Create("LoadAssetEnumsByCategoryAsync"))
            {
                var results = context.AssetEnums.Where(x => x.Category.Equals(category)).OrderBy(x => x.Id).ToList();

                stopwatch.Stop();
                this._logger.LogDebug("LoadAssetEnumsByCategoryAsync with total: [{count}] elapsed in [{elapsed}] ms", results.Count, stopwatch.ElapsedMilliseconds);

                return Response<IList<AssetEnumDto>>.Success(results);
            }
        }
    }
}
