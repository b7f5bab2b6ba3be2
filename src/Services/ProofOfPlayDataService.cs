/*
 * Stores proof-of-play records in analytic.proof_of_play and reads them back for weekly counts and
 * dashboard pages. CreateAsync bulk-inserts a batch. On a unique-key violation it looks up which
 * ids already exist and inserts only the rest. The dashboard methods build SQL text from a filter
 * object. The WHERE fragments reference named parameters that AddListFilterParameters binds under
 * the same conditions, so a builder and the binder must be changed together. Every database access
 * creates its own data context from the factory and disposes it, so no connection or context is
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Prireto.Common.Core;
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.DataAccess.Domain.Analytic;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    /// <inheritdoc/>
    public class ProofOfPlayDataService : IProofOfPlayDataServices
    {
        /// <summary>
        /// Source of data contexts. Each operation calls Create with its own label and disposes the
        /// result, which lets the grouped dashboard queries run concurrently on separate
        /// connections.
        /// </summary>
        private ITransitwareAnalyticDataContextFactory _dataContextFactory;
        private readonly ILogger<ProofOfPlayDataService> _logger;

        public ProofOfPlayDataService(ITransitwareAnalyticDataContextFactory dataContextFactory, ILoggerFactory loggerFactory)
        {
            _dataContextFactory = dataContextFactory;
            this._logger = loggerFactory.CreateLogger<ProofOfPlayDataService>();
        }

        #region Create

        /// <summary>
        /// Returns a success listing every input id, repeats included, once the bulk insert
        /// succeeds. A unique violation is passed to HandleDuplicateInsertAsync. Any other
        /// exception becomes an Error response carrying its message and is not rethrown.
        /// </summary>
        public async Task<Response<ProofOfPlayResponseData>> CreateAsync(IList<ProofOfPlayDto> proofOfPlays)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            // A null or empty batch succeeds at once without opening a context.
            if (proofOfPlays == null || proofOfPlays.Count == 0)
            {
                return Response<ProofOfPlayResponseData>.Success(new ProofOfPlayResponseData());
            }

            try
            {
                // First attempt bulk insert
                TryBulkInsert(proofOfPlays);

                _logger.LogDebug("ProofOfPlayDataService.CreateAsync -> Saved in {executionTime} ms",
                    stopwatch.ElapsedMilliseconds);

                // Ids are taken from the input in order, so an id sent twice appears twice.
                var responseData = new ProofOfPlayResponseData()
                {
                    SuccessIds = proofOfPlays.Select(p => p.Id).ToList()
                };

                return Response<ProofOfPlayResponseData>.Success(responseData);
            }
            catch (PostgresException ex) when (ex.SqlState == PostgresErrorCodes.UniqueViolation)
            {
                // Handle duplicates more intelligently
                _logger.LogWarning("ProofOfPlayDataService.CreateAsync -> Duplicate key detected at {elapsed}ms",
                    stopwatch.ElapsedMilliseconds);
                // The catch filter matches only when the thrown exception is itself a
                // PostgresException with the unique-violation state. The same stopwatch is passed
                // on, so the retry's error log reports time since CreateAsync began.
                return await HandleDuplicateInsertAsync(proofOfPlays, stopwatch);
            }
            catch (Exception ex)
            {
                // Postgres errors of any other state, and a unique violation wrapped in another
                // exception type, end up here.
                _logger.LogError(ex, "ProofOfPlayDataService.CreateAsync -> Error after {elapsed}ms",
                    stopwatch.ElapsedMilliseconds);
                return Response<ProofOfPlayResponseData>.Error(ex.Message);
            }
        }

        /// <summary>
        /// Synchronous: the whole list goes to AddBulkProofOfPlay through one context. Exceptions
        /// propagate to the caller, and the context is disposed even when the insert throws.
        /// </summary>
        private void TryBulkInsert(IList<ProofOfPlayDto> proofOfPlays)
        {
            using (var repo = _dataContextFactory.Create("TryBulkInsert"))
            {
                repo.AddBulkProofOfPlay(proofOfPlays);
            }
        }

        /// <summary>
        /// Retries a batch that hit a duplicate key by removing ids already stored and inserting
        /// the remainder. For a batch A, B, B, C with A already stored: existingIds is [A],
        /// newItems is B (first occurrence) and C, and SuccessIds is A, B, B, C. Already-stored ids
        /// are therefore reported as successes. When every id exists, nothing is inserted.
        /// </summary>
        private async Task<Response<ProofOfPlayResponseData>> HandleDuplicateInsertAsync(
            IList<ProofOfPlayDto> proofOfPlays,
            System.Diagnostics.Stopwatch stopwatch)
        {
            try
            {
                _logger.LogWarning("Duplicate key error detected, retrying with exclusion strategy...");

                // Get existing IDs to exclude
                var existingResponse = await GetExistingIdsAsync(proofOfPlays.Select(p => p.Id).ToList());
                // A failed lookup aborts the retry before any insert. The underlying message is
                // not copied into this error.
                if (!existingResponse.IsSuccess)
                    return Response<ProofOfPlayResponseData>.Error("Failed to resolve existing IDs during duplicate handling");
                var existingIds = existingResponse.Value;

                // A duplicate inserted by someone else between this lookup and the insert below
                // raises a new unique violation. That is caught here and returned as an error,
                // with no further retry.
                // An id repeated within the batch is inserted once, from its first item.
                var newItems = proofOfPlays.Where(p => !existingIds.Contains(p.Id)).DistinctBy(p => p.Id).ToList();
                // An empty remainder skips the insert call entirely.
                if (newItems.Any())
                {
                    TryBulkInsert(newItems);
                }
                var responseData = new ProofOfPlayResponseData()
                {
                    SuccessIds = proofOfPlays.Select(p => p.Id).ToList()
                };
                return Response<ProofOfPlayResponseData>.Success(responseData);
            }
            catch (Exception retryEx)
            {
                // GetExistingIdsAsync returns its own errors rather than throwing, so this mostly
                // catches failures of the second bulk insert.
                _logger.LogError(retryEx, "HandleDuplicateInsertAsync failed after {executionTime} ms", stopwatch.ElapsedMilliseconds);
                return Response<ProofOfPlayResponseData>.Error("Retry insert failed: " + retryEx.Message);
            }
        }

        /// <summary>
        /// Sends all ids as one array parameter and returns those found in the table, in whatever
        /// order the database yields. An empty list matches nothing and returns an empty list. A
        /// null list throws inside the try and comes back as an Error response.
        /// </summary>
        public async Task<Response<List<string>>> GetExistingIdsAsync(IList<string> ids)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            _logger.LogDebug("ProofOfPlayDataService.GetExistingIdsAsync started");

            try
            {
                var query = @"
            SELECT id
            FROM analytic.proof_of_play
            WHERE id = ANY(@ids);";

                // The using declaration keeps the context open until the method returns, after the
                // query has been read.
                using var repo = _dataContextFactory.Create("GetExistingIdsAsync");

                // The parameter name "ids" must match @ids in the query. Npgsql sends the string
                // array as a single array value, which is what ANY expects.
                var result = await repo.Database.SqlQueryRaw<string>(query,
                    new NpgsqlParameter("ids", ids.ToArray())).ToListAsync();

                _logger.LogDebug("ProofOfPlayDataService.GetExistingIdsAsync in {executionTime} ms",
                    stopwatch.ElapsedMilliseconds);

                return Response<List<string>>.Success(result);
            }
            catch (Exception ex)
            {
                // The exception object is not logged, only the elapsed time. The message is
                // returned in the response.
                _logger.LogDebug("ProofOfPlayDataService.GetExistingIdsAsync -> Error after {executionTime} ms",
                    stopwatch.ElapsedMilliseconds);
                return Response<List<string>>.Error(ex.Message);
            }
        }

        #endregion
        #region List

        /// <summary>
        /// For each campaign, counts on-route plays whose week falls in the current ISO week and in
        /// the previous one. start_time and stop_time hold epoch seconds, hence to_timestamp. The
        /// CTE keeps rows that started or stopped within two weeks of now, and the week of a play
        /// comes from its start, or its stop when start is null. A row inside the two-week window
        /// but in the week before last counts in neither column, so a campaign can appear with both
        /// counts at zero.
        /// </summary>
        public async Task<Response<List<ProofOfPlayWeeklyResultDto>>> GetWeeklyPlayCountsAsync()
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            _logger.LogDebug("ProofOfPlayDataService.GetWeeklyPlayCountsAsync started");
            try
            {
                // Week numbers are paired with isoyear rather than the calendar year, so a
                // late-December day belonging to week 1 of the next ISO year is counted with that
                // week. Plays are bucketed by their UTC time, while CURRENT_DATE follows the
                // session time zone.
                var query = @"
                        WITH data AS (
                        SELECT
                            campaign_id,
                            to_timestamp(start_time) AT TIME ZONE 'UTC' AS start_ts,
                            to_timestamp(stop_time)  AT TIME ZONE 'UTC' AS stop_ts
                        FROM analytic.proof_of_play
                        WHERE (to_timestamp(start_time) >= now() - interval '2 weeks'
                            OR to_timestamp(stop_time)  >= now() - interval '2 weeks')
                            AND is_on_route = true
                        )
                        SELECT 
                            campaign_id,
                            COUNT(*) FILTER (
                                WHERE EXTRACT(week FROM COALESCE(start_ts, stop_ts)) = EXTRACT(week FROM CURRENT_DATE)
                                AND EXTRACT(isoyear FROM COALESCE(start_ts, stop_ts)) = EXTRACT(isoyear FROM CURRENT_DATE)
                            ) AS current_week,
                            COUNT(*) FILTER (
                                WHERE EXTRACT(week FROM COALESCE(start_ts, stop_ts)) = EXTRACT(week FROM CURRENT_DATE - interval '1 week')
                                AND EXTRACT(isoyear FROM COALESCE(start_ts, stop_ts)) = EXTRACT(isoyear FROM CURRENT_DATE - interval '1 week')
                            ) AS last_week
                        FROM data
                        GROUP BY campaign_id
                        ORDER BY campaign_id;";

                using var repo = _dataContextFactory.Create("GetWeeklyPlayCountsAsync");

                var result = await repo.Database.SqlQueryRaw<ProofOfPlayWeeklyResultDto>(query).ToListAsync();

                _logger.LogDebug("ProofOfPlayDataService.GetWeeklyPlayCountsAsync in {executionTime} ms",
                    stopwatch.ElapsedMilliseconds);

                return Response<List<ProofOfPlayWeeklyResultDto>>.Success(result);
            }
            catch (Exception ex)
            {
                _logger.LogDebug("ProofOfPlayDataService.GetWeeklyPlayCountsAsync -> Error after {executionTime} ms",
                    stopwatch.ElapsedMilliseconds);
                return Response<List<ProofOfPlayWeeklyResultDto>>.Error(ex.Message);
            }
        }

        /// <summary>
        /// Flat, paged dashboard list. The count, summary and page queries run one after another on
        /// a single opened connection, and all three use BuildListWhereClause, so totals and pages
        /// apply the same filters. There is no try/catch: any database error propagates to the
        /// caller.
        /// </summary>
        public async Task<PagedResult<ProofOfPlayDashboardData>> GetProofOfPlayDataAsync(ProofOfPlayDashboardFilterParams filters)
        {
            var totalStopwatch = System.Diagnostics.Stopwatch.StartNew();
            _logger.LogInformation("GetProofOfPlayDataAsync -> Started with filters: VehicleId={vehicle}, Campaign={campaign}, Type={type}, Page={page}, Size={size}, StartDate={start}, EndDate={end}",
                filters.VehicleId, filters.Campaign, filters.CampaignType,
                filters.PageNumber, filters.PageSize, filters.StartDate, filters.EndDate);

            // CurrentPage and PageSize echo the request unchanged.
            var result = new PagedResult<ProofOfPlayDashboardData>
            {
                Data = new List<ProofOfPlayDashboardData>(),
                CurrentPage = filters.PageNumber,
                PageSize = filters.PageSize
            };

            using var repo = _dataContextFactory.Create("GetProofOfPlayDataAsync");
            // The cast requires the context to use Npgsql. Each command and reader below is
            // disposed before the next runs, because a connection runs only one command at a time.
            var connection = (NpgsqlConnection)repo.Database.GetDbConnection();
            await connection.OpenAsync();

            _logger.LogDebug("GetProofOfPlayDataAsync -> Connection opened in {elapsed}ms", totalStopwatch.ElapsedMilliseconds);

            // Execute COUNT query
            var countStopwatch = System.Diagnostics.Stopwatch.StartNew();
            var countQuery = BuildListCountQuery(filters);
            using (var countCmd = new NpgsqlCommand(countQuery, connection))
            {
                // Each command needs its own copy of the filter parameters, since a parameter
                // belongs to one command.
                AddListFilterParameters(countCmd, filters);
                // The scalar from COUNT(*) is converted to int. For example, 45 rows with a page
                // size of 20 gives 3 pages; a page size of 0 or less puts every row on one page.
                var totalCount = Convert.ToInt32(await countCmd.ExecuteScalarAsync());

                result.TotalRecords = totalCount;
                // With no matching rows and a page size of 0 or less, Math.Min gives 0 pages.
                result.TotalPages = filters.PageSize > 0 ? (int)Math.Ceiling(totalCount / (double)filters.PageSize) : Math.Min(totalCount, 1);

                _logger.LogInformation("GetProofOfPlayDataAsync -> Count query: {count} records found in {elapsed}ms",
                    totalCount, countStopwatch.ElapsedMilliseconds);
            }

            // Execute SUMMARY query
            var summaryStopwatch = System.Diagnostics.Stopwatch.StartNew();
            var summaryQuery = BuildSummaryQuery(filters);
            using (var summaryCmd = new NpgsqlCommand(summaryQuery, connection))
            {
                AddListFilterParameters(summaryCmd, filters);
                using var reader = await summaryCmd.ExecuteReaderAsync();

                // An aggregate query without GROUP BY returns one row even when nothing matches.
                // In that case SUM is null, which is why column 0 is checked for DBNull.
                if (await reader.ReadAsync())
                {
                    var totalSeconds = reader.IsDBNull(0) ? 0 : reader.GetDouble(0);
                    // Counts distinct full vehicle_id strings, whereas the grouped summary counts
                    // distinct second dash segments.
                    var uniqueVehicles = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                    // Seconds become hours rounded to two places: 5400 gives 1.5 and 100 gives
                    // 0.03.
                    result.TotalHours = Math.Round(totalSeconds / 3600.0, 2);
                    result.TotalVehicles = uniqueVehicles;

                    _logger.LogInformation("GetProofOfPlayDataAsync -> Summary query: {hours}h across {vehicles} vehicles in {elapsed}ms",
                        result.TotalHours, uniqueVehicles, summaryStopwatch.ElapsedMilliseconds);
                }
            }

            // Execute PAGED DATA query
            var dataStopwatch = System.Diagnostics.Stopwatch.StartNew();
            var dataQuery = BuildListDataQuery(filters);
            using (var dataCmd = new NpgsqlCommand(dataQuery, connection))
            {
                AddListFilterParameters(dataCmd, filters);
                dataCmd.Parameters.AddWithValue("@PageSize", filters.PageSize);
                // Page 3 with size 20 gives offset 40. PageNumber is expected to start at 1. When
                // PageSize is 0 or less both parameters are bound but the query has no LIMIT, so
                // all rows come back.
                dataCmd.Parameters.AddWithValue("@Offset", (filters.PageNumber - 1) * filters.PageSize);

                using var reader = await dataCmd.ExecuteReaderAsync();
                int rowCount = 0;
                while (await reader.ReadAsync())
                {
                    // Columns are read by the aliases set in BuildListDataQuery.
                    var dto = MapReaderToProofOfPlay(reader);
                    result.Data.Add(dto);
                    rowCount++;
                }

                _logger.LogInformation("GetProofOfPlayDataAsync -> Data query: {rows} rows retrieved in {elapsed}ms",
                    rowCount, dataStopwatch.ElapsedMilliseconds);
            }

            _logger.LogInformation("GetProofOfPlayDataAsync -> TOTAL execution time: {elapsed}ms (Count: {count}ms, Summary: {summary}ms, Data: {data}ms)",
                totalStopwatch.ElapsedMilliseconds,
                countStopwatch.ElapsedMilliseconds,
                summaryStopwatch.ElapsedMilliseconds,
                dataStopwatch.ElapsedMilliseconds);

            return result;
        }

        /// <summary>
        /// Dashboard rows grouped by campaign, parsed vehicle, window and content source. Summary,
        /// page and group count are separate queries started together. Each uses its own context
        /// and connection, since one connection cannot serve them concurrently. If any of them
        /// fails, the error is logged and rethrown to the caller.
        /// </summary>
        public async Task<PagedResult<ProofOfPlayGroupedResultDto>> GetProofOfPlayGroupedAsync(ProofOfPlayDashboardFilterParams filters)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var result = new PagedResult<ProofOfPlayGroupedResultDto>
            {
                Data = new List<ProofOfPlayGroupedResultDto>(),
                CurrentPage = filters.PageNumber,
                PageSize = filters.PageSize
            };

            try
            {
                // Create separate tasks for each query
                var summaryTask = GetSummaryDataAsync(filters);
                var pagedDataTask = GetPagedDataAsync(filters);
                // Each call starts its query immediately; no query waits for another.
                var countTask = GetTotalCountAsync(filters);

                // Execute in parallel
                await Task.WhenAll(summaryTask, pagedDataTask, countTask);

                // Combine results
                var summary = await summaryTask;
                // TotalPlayed counts matching rows, while TotalRecords below counts groups.
                result.TotalPlayed = summary.TotalPlayed;
                result.TotalVehicles = summary.TotalVehicles;
                result.TotalHours = summary.TotalHours;

                result.Data = await pagedDataTask;

                result.TotalRecords = await countTask;
                // For example, 45 groups with a page size of 20 gives 3 pages; a page size of 0 or
                // less puts every group on one page.
                result.TotalPages = filters.PageSize > 0 ? (int)Math.Ceiling(result.TotalRecords / (double)filters.PageSize) : Math.Min(result.TotalRecords, 1);

                stopwatch.Stop();
                _logger?.LogInformation("Dashboard query completed in {Duration}ms (parallel execution)", stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                _logger?.LogError(ex, "Dashboard query failed after {Duration}ms", stopwatch.ElapsedMilliseconds);
                // The bare throw keeps the original stack trace.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Summary totals over every row matching the grouped filters, not over groups. Counts are
        /// narrowed from the 64-bit values the reader returns to int. Seconds are converted to
        /// hours rounded to two places, as in the list summary.
        /// </summary>
        private async Task<(int TotalPlayed, int TotalVehicles, double TotalHours)> GetSummaryDataAsync(ProofOfPlayDashboardFilterParams filters)
        {
            using var repo = _dataContextFactory.Create("GetSummaryDataAsync");
            var connection = (NpgsqlConnection)repo.Database.GetDbConnection();
            await connection.OpenAsync();

            var query = BuildGroupedSummaryQuery(filters);
            using var cmd = new NpgsqlCommand(query, connection);
            AddListFilterParameters(cmd, filters);

            using var reader = await cmd.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                // SUM is null when nothing matches, and each column is guarded the same way.
                var totalRecords = reader.IsDBNull(0) ? 0 : reader.GetInt64(0);
                var totalCampaigns = reader.IsDBNull(1) ? 0 : reader.GetInt64(1);
                var uniqueVehicles = reader.IsDBNull(2) ? 0 : reader.GetInt64(2);
                var totalSeconds = reader.IsDBNull(3) ? 0 : reader.GetInt64(3);

                return ((int)totalRecords, (int)uniqueVehicles, Math.Round(totalSeconds / 3600.0, 2));
            }

            // Zeros are returned if the reader yields no row.
            return (0, 0, 0.0);
        }

        /// <summary>
        /// One page of grouped rows, using the same PageSize and Offset rule as the flat list.
        /// </summary>
        private async Task<List<ProofOfPlayGroupedResultDto>> GetPagedDataAsync(ProofOfPlayDashboardFilterParams filters)
        {
            var result = new List<ProofOfPlayGroupedResultDto>();

            using var repo = _dataContextFactory.Create("GetPagedDataAsync");
            var connection = (NpgsqlConnection)repo.Database.GetDbConnection();
            await connection.OpenAsync();

            var query = BuildGroupedDataQuery(filters);
            using var cmd = new NpgsqlCommand(query, connection);
            AddListFilterParameters(cmd, filters);
            cmd.Parameters.AddWithValue("@PageSize", filters.PageSize);
            cmd.Parameters.AddWithValue("@Offset", (filters.PageNumber - 1) * filters.PageSize);

            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var dto = MapReaderToProofOfPlayGrouped(reader);
                result.Add(dto);
            }

            return result;
        }

        /// <summary>
        /// Number of groups, one per row of the grouped subquery. It sets TotalRecords and
        /// TotalPages.
        /// </summary>
        private async Task<int> GetTotalCountAsync(ProofOfPlayDashboardFilterParams filters)
        {
            using var repo = _dataContextFactory.Create("GetTotalCountAsync");
            var connection = (NpgsqlConnection)repo.Database.GetDbConnection();
            await connection.OpenAsync();

            var query = BuildGroupedCountQuery(filters);
            using var cmd = new NpgsqlCommand(query, connection);
            AddListFilterParameters(cmd, filters);

            var result = await cmd.ExecuteScalarAsync();
            return Convert.ToInt32(result);
        }

        #endregion
        #region Private

        /// <summary>
        /// Binds only the filters that are set; the WHERE builders reference a parameter under
        /// matching conditions. Dates keep their wall-clock value and are relabelled as UTC without
        /// conversion, so a local 09:00 is sent as 09:00 UTC. Midnight one day after the Unix epoch
        /// becomes 86400.
        /// </summary>
        private void AddListFilterParameters(NpgsqlCommand cmd, ProofOfPlayDashboardFilterParams filters)
        {
            if (!string.IsNullOrEmpty(filters.VehicleId))
                cmd.Parameters.AddWithValue("@VehicleId", filters.VehicleId);

            if (!string.IsNullOrEmpty(filters.Campaign))
                cmd.Parameters.AddWithValue("@CampaignId", filters.Campaign);

            if (!string.IsNullOrEmpty(filters.CampaignType))
                cmd.Parameters.AddWithValue("@CampaignType", filters.CampaignType);

            if (filters.StartDate.HasValue)
            {
                var startEpoch = new DateTimeOffset(DateTime.SpecifyKind(filters.StartDate.Value, DateTimeKind.Utc)).ToUnixTimeSeconds();
                // Typed explicitly as bigint rather than left to inference from the long value.
                cmd.Parameters.AddWithValue("@StartTimeEpoch", NpgsqlTypes.NpgsqlDbType.Bigint, startEpoch);
            }

            if (filters.EndDate.HasValue)
            {
                var endEpoch = new DateTimeOffset(DateTime.SpecifyKind(filters.EndDate.Value, DateTimeKind.Utc)).ToUnixTimeSeconds();
                cmd.Parameters.AddWithValue("@EndTimeEpoch", NpgsqlTypes.NpgsqlDbType.Bigint, endEpoch);
            }
        }

        /// <summary>
        /// Reads a row from BuildGroupedDataQuery by alias. Null text becomes null, null numbers
        /// become 0, and null route lists become empty strings.
        /// </summary>
        private ProofOfPlayGroupedResultDto MapReaderToProofOfPlayGrouped(IDataRecord reader)
        {
            var campaignOrdinal = reader.GetOrdinal("campaign_id");
            var vehicleOrdinal = reader.GetOrdinal("vehicle_id_parsed");
            var windowOrdinal = reader.GetOrdinal("window_played");
            var sourceOrdinal = reader.GetOrdinal("content_source");
            var minStartOrdinal = reader.GetOrdinal("start_time");
            var maxStopOrdinal = reader.GetOrdinal("stop_time");
            var totalRecordsOrdinal = reader.GetOrdinal("total_records");
            var totalSecondsOrdinal = reader.GetOrdinal("total_seconds_sum");
            var lineOrdinal = reader.GetOrdinal("route_lines");
            var colorOrdinal = reader.GetOrdinal("route_colors");

            return new ProofOfPlayGroupedResultDto
            {
                CampaignId = reader.IsDBNull(campaignOrdinal) ? null : reader.GetString(campaignOrdinal),
                VehicleId = reader.IsDBNull(vehicleOrdinal) ? null : reader.GetString(vehicleOrdinal),
                WindowPlayed = reader.IsDBNull(windowOrdinal) ? null : reader.GetString(windowOrdinal),
                ContentSource = reader.IsDBNull(sourceOrdinal) ? null : reader.GetString(sourceOrdinal),
                MinStartDate = reader.IsDBNull(minStartOrdinal) ? 0 : reader.GetInt32(minStartOrdinal),
                MaxStopDate = reader.IsDBNull(maxStopOrdinal) ? 0 : reader.GetInt32(maxStopOrdinal),
                TotalPlayed = reader.IsDBNull(totalRecordsOrdinal) ? 0 : reader.GetInt32(totalRecordsOrdinal),
                TotalSeconds = reader.IsDBNull(totalSecondsOrdinal) ? 0 : reader.GetInt64(totalSecondsOrdinal),
                RouteLines = reader.IsDBNull(lineOrdinal) ? "" : reader.GetString(lineOrdinal),
                RouteColors = reader.IsDBNull(colorOrdinal) ? "" : reader.GetString(colorOrdinal)
            };
        }

        /// <summary>
        /// Reads a row from BuildListDataQuery by alias. Device is the raw vehicle_id, while
        /// Operator, VehicleId and Display are its first, second and third dash-separated parts.
        /// is_on_route and created_at are read without a null check, so those columns must hold
        /// values.
        /// </summary>
        private ProofOfPlayDashboardData MapReaderToProofOfPlay(IDataRecord reader)
        {
            var idOrdinal = reader.GetOrdinal("id");
            var vehicleIdOrdinal = reader.GetOrdinal("vehicle_id");
            var operatorOrdinal = reader.GetOrdinal("operator");
            var vehicleIdParsedOrdinal = reader.GetOrdinal("vehicle_id_parsed");
            var displayOrdinal = reader.GetOrdinal("display");
            var campaignIdOrdinal = reader.GetOrdinal("campaign_id");
            var campaignNameOrdinal = reader.GetOrdinal("campaign_name");
            var campaignTypeOrdinal = reader.GetOrdinal("campaign_type");
            var windowPlayedOrdinal = reader.GetOrdinal("window_played");
            var contentSourceOrdinal = reader.GetOrdinal("content_source");
            var routeLineOrdinal = reader.GetOrdinal("route_line");
            var routeColorOrdinal = reader.GetOrdinal("route_color");
            var startTimeOrdinal = reader.GetOrdinal("start_time");
            var startGpsOrdinal = reader.GetOrdinal("start_gps");
            var stopPointStartOrdinal = reader.GetOrdinal("stop_point_start");
            var stopTimeOrdinal = reader.GetOrdinal("stop_time");
            var stopGpsOrdinal = reader.GetOrdinal("stop_gps");
            var stopPointStopOrdinal = reader.GetOrdinal("stop_point_stop");
            var isOnRouteOrdinal = reader.GetOrdinal("is_on_route");
            var totalSecondsOrdinal = reader.GetOrdinal("total_seconds");
            var createdAtOrdinal = reader.GetOrdinal("created_at");

            return new ProofOfPlayDashboardData
            {
                Id = reader.GetNullableString(idOrdinal),
                Device = reader.GetNullableString(vehicleIdOrdinal),
                Operator = reader.GetNullableString(operatorOrdinal),
                VehicleId = reader.GetNullableString(vehicleIdParsedOrdinal),
                Display = reader.GetNullableString(displayOrdinal),
                CampaignId = reader.GetNullableString(campaignIdOrdinal),
                CampaignName = reader.GetNullableString(campaignNameOrdinal),
                CampaignType = reader.GetNullableString(campaignTypeOrdinal),
                WindowPlayed = reader.GetNullableString(windowPlayedOrdinal),
                ContentSource = reader.GetNullableString(contentSourceOrdinal),
                RouteLine = reader.GetNullableString(routeLineOrdinal),
                RouteColor = reader.GetNullableString(routeColorOrdinal),
                StartTime = reader.GetNullableInteger(startTimeOrdinal),
                StartGps = reader.GetNullableString(startGpsOrdinal),
                StopPointStart = reader.GetNullableString(stopPointStartOrdinal),
                StopTime = reader.GetNullableInteger(stopTimeOrdinal),
                StopGps = reader.GetNullableString(stopGpsOrdinal),
                StopPointStop = reader.GetNullableString(stopPointStopOrdinal),
                IsOnRoute = reader.GetBoolean(isOnRouteOrdinal),
                TotalSeconds = reader.GetNullableInteger(totalSecondsOrdinal),
                CreatedAt = reader.GetDateTime(createdAtOrdinal)
            };
        }

        /// <summary>
        /// One row per campaign, vehicle_id_parsed column, window and content source, with earliest
        /// start, latest stop, row count and summed seconds. Route lines and colors are trimmed,
        /// blanks dropped, deduplicated, sorted as text and joined with ';'. For example, ' 5',
        /// '12', '5' and '' give "12;5". A group with only blank values gets an empty string from
        /// the COALESCE.
        /// </summary>
        private string BuildGroupedDataQuery(ProofOfPlayDashboardFilterParams filters)
        {
            var sql = @"
        SELECT 
            campaign_id,
            vehicle_id_parsed,
            window_played,
            content_source,
            MIN(start_time) AS start_time,
            MAX(stop_time) AS stop_time,
            COUNT(*) AS total_records,
            SUM(total_seconds) AS total_seconds_sum,
            COALESCE(
                STRING_AGG(DISTINCT TRIM(route_line), ';' ORDER BY TRIM(route_line))
                FILTER (WHERE route_line IS NOT NULL AND TRIM(route_line) <> ''),
                ''
            ) AS route_lines,
            COALESCE(
                STRING_AGG(DISTINCT TRIM(route_color), ';' ORDER BY TRIM(route_color))
                FILTER (WHERE route_color IS NOT NULL AND TRIM(route_color) <> ''),
                ''
            ) AS route_colors
        FROM analytic.proof_of_play
        WHERE 1=1";

            // WHERE 1=1 lets every appended condition begin with AND.
            sql += BuildGroupedWhereClause(filters);

            sql += @"
        GROUP BY campaign_id, vehicle_id_parsed, window_played, content_source
        ORDER BY campaign_id, vehicle_id_parsed, window_played, content_source";

            // A page size of 0 or less returns every group.
            if (filters.PageSize > 0)
                sql += " LIMIT @PageSize OFFSET @Offset";

            return sql;
        }

        /// <summary>
        /// Wraps the grouping in a subquery so COUNT(*) counts groups. The vehicle part is grouped
        /// by the second dash segment of vehicle_id, while the data query groups by the
        /// vehicle_id_parsed column.
        /// </summary>
        private string BuildGroupedCountQuery(ProofOfPlayDashboardFilterParams filters)
        {
            var sql = @"
        SELECT COUNT(*)
        FROM (
            SELECT 1
            FROM analytic.proof_of_play
            WHERE 1=1";

            sql += BuildGroupedWhereClause(filters);

            sql += @"
            GROUP BY 
                campaign_id,
                SPLIT_PART(vehicle_id, '-', 2),
                window_played,
                content_source
        ) AS grouped_data";

            return sql;
        }

        /// <summary>
        /// The vehicle filter compares the vehicle_id_parsed column. The date condition is an
        /// overlap test applied only when both dates are set; a single date is bound as a parameter
        /// but ignored here. With a range of 100 to 200, a play from 150 to 250 matches and a play
        /// from 50 to 90 does not.
        /// </summary>
        private string BuildGroupedWhereClause(ProofOfPlayDashboardFilterParams filters)
        {
            var whereClause = "";

            if (!string.IsNullOrEmpty(filters.VehicleId))
                whereClause += " AND vehicle_id_parsed = @VehicleId";

            if (!string.IsNullOrEmpty(filters.Campaign))
                whereClause += " AND campaign_id = @CampaignId";

            if (!string.IsNullOrEmpty(filters.CampaignType))
                whereClause += " AND campaign_type = @CampaignType";

            if (filters.StartDate.HasValue && filters.EndDate.HasValue)
            {
                whereClause += @"
            AND start_time <= @EndTimeEpoch
            AND stop_time >= @StartTimeEpoch";
            }

            return whereClause;
        }

        /// <summary>
        /// Column order matters: GetSummaryDataAsync reads records, campaigns, vehicles and seconds
        /// by position.
        /// </summary>
        private string BuildGroupedSummaryQuery(ProofOfPlayDashboardFilterParams filters)
        {
            var summarySql = @"
      SELECT
          COUNT(*)                        AS total_records,
          COUNT(DISTINCT campaign_id)     AS total_campaigns,
          COUNT(DISTINCT SPLIT_PART(vehicle_id, '-', 2)) AS total_vehicles,
          SUM(total_seconds)              AS total_seconds_sum
      FROM analytic.proof_of_play
      WHERE 1=1";

            summarySql += BuildGroupedWhereClause(filters);

            return summarySql;
        }

        /// <summary>
        /// Each stored row, plus the three dash-separated parts of vehicle_id. SPLIT_PART returns
        /// an empty string for a missing part, so "X-12-A" gives X, 12 and A, while "X" gives X and
        /// two empty strings.
        /// </summary>
        private string BuildListDataQuery(ProofOfPlayDashboardFilterParams filters)
        {
            var sql = @"
            SELECT 
                id,
                vehicle_id,
                SPLIT_PART(vehicle_id, '-', 1) AS operator,
                SPLIT_PART(vehicle_id, '-', 2) AS vehicle_id_parsed,
                SPLIT_PART(vehicle_id, '-', 3) AS display,
                campaign_id,
                campaign_name,
                campaign_type,
                window_played,
                content_source,
                route_line,
                route_color,
                start_time,
                total_seconds,
                start_gps,
                stop_point_start,
                stop_time,
                stop_gps,
                stop_point_stop,
                is_on_route,
                created_at
            FROM analytic.proof_of_play
            WHERE 1=1";

            sql += BuildListWhereClause(filters);
            // The id breaks ties, so rows made at the same time keep one order across pages.
            sql += @"
            ORDER BY created_at DESC, id";

            // A page size of 0 or less returns every matching row.
            if (filters.PageSize > 0)
                sql += " LIMIT @PageSize OFFSET @Offset ";

            return sql;
        }

        /// <summary>
        /// GetProofOfPlayDataAsync reads these columns by position: seconds first, then distinct
        /// vehicles.
        /// </summary>
        private string BuildSummaryQuery(ProofOfPlayDashboardFilterParams filters)
        {
            var summarySql = @"
        SELECT 
            SUM(total_seconds) AS total_seconds_sum,
            COUNT(DISTINCT vehicle_id) AS vehicle_count_distinct
        FROM analytic.proof_of_play
        WHERE 1=1";

            summarySql += BuildListWhereClause(filters);
            return summarySql;
        }

        /// <summary>
        /// Row count for the flat list; it shares its filters with the page and summary queries.
        /// </summary>
        private string BuildListCountQuery(ProofOfPlayDashboardFilterParams filters)
        {
            var sql = @"
            SELECT COUNT(*)
            FROM analytic.proof_of_play
            WHERE 1=1";

            sql += BuildListWhereClause(filters);
            return sql;
        }

        /// <summary>
        /// The vehicle filter compares the second dash segment of vehicle_id. Unlike the grouped
        /// clause, one-sided ranges apply: a start date alone keeps plays that stopped at or after
        /// it, and an end date alone keeps plays that started at or before it.
        /// </summary>
        private string BuildListWhereClause(ProofOfPlayDashboardFilterParams filters)
        {
            var whereClause = "";

            if (!string.IsNullOrEmpty(filters.VehicleId))
                whereClause += " AND SPLIT_PART(vehicle_id, '-', 2) = @VehicleId";

            if (!string.IsNullOrEmpty(filters.Campaign))
                whereClause += " AND campaign_id = @CampaignId";

            if (!string.IsNullOrEmpty(filters.CampaignType))
                whereClause += " AND campaign_type = @CampaignType";

            if (filters.StartDate.HasValue && filters.EndDate.HasValue)
            {
                whereClause += @"
          AND start_time <= @EndTimeEpoch
          AND stop_time  >= @StartTimeEpoch";
            }
            else if (filters.StartDate.HasValue)
            {
                whereClause += @"
          AND stop_time >= @StartTimeEpoch";
            }
            else if (filters.EndDate.HasValue)
            {
                whereClause += @"
          AND start_time <= @EndTimeEpoch";
            }

            return whereClause;
        }

        #endregion

    }

}
