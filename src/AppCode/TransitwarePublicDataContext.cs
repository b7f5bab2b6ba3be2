/*
 * Entity Framework context for the "public" schema that exposes lexicon maps and media entities,
 * bulk-upserts lexicon maps, and runs long-lived PostgreSQL LISTEN loops that call a
 * caller-supplied reload whenever a change notification arrives. The constructor fixes the schema
 * name, and both the model setup and the bulk upsert read it. Each listen method holds its own
 * dedicated connection until its token is cancelled. Every notification on that connection is sent
 * through RefreshOrLogAsync, so a failed reload is logged and the loop keeps running.
 */
using Prireto.Common.Core;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Public;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PublicDomain = Prireto.Common.DataAccess.Domain;

namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    using Domain = Prireto.Transitware.DataAccess.Domain.Public;
    public class TransitwarePublicDataContext : PostgreSQLDbContext
    {
        public DbSet<Domain.LexiconMap> LexiconMaps { get; set; }

        public DbSet<PublicDomain.Media> Medias { get; set; }

        public DbSet<PublicDomain.MediaProperty> MediaProperties { get; set; }
        public DbSet<PublicDomain.MediaObjectMapping> MediaObjectMappings { get; set; }

        public TransitwarePublicDataContext(IDataContextRegistry dbContextRegistry, string connectionString, NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "") : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
        {
            // SchemaName is read later by OnModelCreating and by the bulk upsert, so it has to be
            // set here, before the model is built or any query runs.
            SetSchemaName("public");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Make sure the default schema name is set
            modelBuilder.HasDefaultSchema(SchemaName);

            // The mapping classes configure tables and columns for each entity. An entity with a
            // DbSet but no matching Configure call here would fall back to the default
            // conventions.
            new MediaMap().Configure(modelBuilder.Entity<PublicDomain.Media>());
            new MediaPropertyMap().Configure(modelBuilder.Entity<PublicDomain.MediaProperty>());
            new MediaObjectMappingMap().Configure(modelBuilder.Entity<PublicDomain.MediaObjectMapping>());
            new LexiconMapMap().Configure(modelBuilder.Entity<Domain.LexiconMap>());
        }

        /// <summary>
        /// Streams maps into lexicon_map and keys conflicts on old_chars: a map whose old_chars
        /// already exists updates that row, and any other map is inserted. The id column is
        /// excluded, so the database supplies it. Any exception is turned into an Error response,
        /// and the exception itself is discarded.
        /// </summary>
        public async Task<Response<bool>> AddOrUpdateLexiconMapsAsync(IAsyncEnumerable<Domain.LexiconMap> maps)
        {
            try
            {
                await using var connection = await GetOpenNpgsqlConnectionAsync();
                await using var transaction = await connection.BeginTransactionAsync();

                await new BulkUpsertBuilder<Domain.LexiconMap>(connection)
                .Schema(SchemaName)
                .Table("lexicon_map")
                .OnConflict(new[] { "old_chars" })
                .ExcludeColumns(new[] { "id" })
                .ExcludeDefaultsOnTempTable()
                .UseTransaction(transaction)
                .ExecuteAsync(maps);

                // If an exception comes before this commit, the transaction is disposed
                // uncommitted and Npgsql rolls it back, so a failed batch writes nothing.
                await transaction.CommitAsync();

                return Response<bool>.Success(true);
            }
            catch (Exception)
            {
                return Response<bool>.Error("Error during saving the Lexicon Map data");
            }
        }

        public async Task RefreshLexiconMapAsync(Func<Task> refreshAsync, CancellationToken cancellationToken)
        {
            // The connection is opened outside any using block because the finally below disposes
            // it, which also drops the LISTEN registration.
            var connection = await GetOpenNpgsqlConnectionAsync();

            try
            {
                // The handler runs for any notification on this connection. Only one channel is
                // listened to, so every notification triggers a reload, and the payload is
                // ignored. A failed reload is logged, and the next notification tries again.
                connection.Notification += async (_, args) =>
                {
                    await RefreshOrLogAsync(refreshAsync);
                };

                await using var command = new NpgsqlCommand("LISTEN lexicon_map_changed;", connection);
                await command.ExecuteNonQueryAsync(cancellationToken);

                // WaitAsync blocks until a notification arrives and raises the Notification event.
                // The loop then waits again, so a single call serves notifications until the token
                // is cancelled.
                while (!cancellationToken.IsCancellationRequested)
                {
                    await connection.WaitAsync(cancellationToken);
                }
            }
            finally
            {
                if (connection != null)
                    await connection.DisposeAsync();
            }
        }


        /// <summary>
        /// Works like RefreshLexiconMapAsync but listens on the media object mapping channel.
        /// Running both methods at once holds two open connections.
        /// </summary>
        public async Task RefreshMediaObjectMappingAsync(Func<Task> refreshAsync, CancellationToken cancellationToken)
        {
            var connection = await GetOpenNpgsqlConnectionAsync();

            try
            {
                connection.Notification += async (_, args) =>
                {
                    await RefreshOrLogAsync(refreshAsync);
                };

                await using var command = new NpgsqlCommand("LISTEN media_object_mapping_changed;", connection);
                await command.ExecuteNonQueryAsync(cancellationToken);

                while (!cancellationToken.IsCancellationRequested)
                {
                    await connection.WaitAsync(cancellationToken);
                }
            }
            finally
            {
                if (connection != null)
                    await connection.DisposeAsync();
            }
        }

        /// <summary>
        /// The notification handlers run unobserved, so an exception escaping one would end the
        /// process.
        /// </summary>
        private async Task RefreshOrLogAsync(Func<Task> refreshAsync)
        {
            try
            {
                await refreshAsync();
            }
            catch (Exception ex)
            {
                // If LoggerFactory is null, the failure is dropped without any record.
                LoggerFactory?.CreateLogger<TransitwarePublicDataContext>().LogError(ex, "Refresh after a change notification failed");
            }
        }
    }
}
