/*
 * Entity Framework context for the portal schema that maps users, CCTV recording downloads,
 * flipbook histories, activity logs and campaigns, and also runs raw SQL against
 * campaign_by_device_latest for per-device campaign data. The constructor sets the schema first
 * and then builds two SELECT strings from it. Each of the four public Load methods opens a
 * connection through the base class and hands it to a private DoLoad wrapper, and all wrappers
 * funnel into one async reader method; the synchronous variants block on that same task. Campaign
 * lookups go through the Campaigns DbSet with LINQ instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Transitware.DataAccess.Domain.Campaign;
using Prireto.Transitware.DataAccess.Domain.Portal;
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.DataAccess.PostgreSQL.Mappings.Portal;
using Prireto.Transitware.Domain.Campaign;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using UserDto = Prireto.Transitware.DataAccess.Domain.Portal.Portal.Models.UserDto;


namespace Prireto.Transitware.DataAccess.PostgreSQL.AppCode
{
    /// <summary>
    /// A PortalDataContext specific for Portal.
    /// </summary>
    public class TransitwarePortalDataContext : PostgreSQLDbContext
    {
        private readonly string _selectAllDeviceCampaignInfoSql;
        private readonly string _selectDeviceCampaignInfoByVehicleSql;


        public DbSet<UserDto> Users { get; set; }

        public DbSet<CctvRecordingDownloadDto> CctvRecordingDownloads { get; set; }

        public DbSet<CctvFlipbookHistoryDto> CctvFlipbookHistories { get; set; }

        public DbSet<ActivityLogDto> ActivityLogs { get; set; }

        /// <summary>
        /// Gets or sets the Campaigns.
        /// </summary>
        public DbSet<CampaignDto> Campaigns { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransitwarePortalDataContext"/> class.
        /// </summary>
        /// <param name="dbContextRegistry">The dbContextRegistry<see cref="IDataContextRegistry"/>.</param>
        /// <param name="connectionString">The connectionString<see cref="string"/>.</param>
        /// <param name="dataSource">The dataSource<see cref="NpgsqlDataSource"/>.</param>
        /// <param name="loggerFactory">The loggerFactory<see cref="ILoggerFactory"/>.</param>
        /// <param name="context">The context<see cref="string"/>.</param>
        public TransitwarePortalDataContext(IDataContextRegistry dbContextRegistry, string connectionString,
            NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "")
            : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
        {
            // Has to precede the SQL strings below, which embed SchemaName; with schema portal the
            // queries read from portal.campaign_by_device_latest.
            SetSchemaName("portal");

            _selectAllDeviceCampaignInfoSql = @"Select vehicle_id, vehicle_name, campaign_bus_no, campaign_bus_device, device_name, campaign_id, campaign_key, campaign_name, campaign_priority, deployed_at FROM " + SchemaName + ".campaign_by_device_latest";
            _selectDeviceCampaignInfoByVehicleSql = @"Select vehicle_id, vehicle_name, campaign_bus_no, campaign_bus_device, device_name, campaign_id, campaign_key, campaign_name, campaign_priority, deployed_at FROM " + SchemaName + ".campaign_by_device_latest where vehicle_id = @p_vehicle_id ";
        }

        /// <summary>
        /// The OnModelCreating.
        /// </summary>
        /// <param name="modelBuilder">The modelBuilder<see cref="ModelBuilder"/>.</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Tables of the mapped entities default to the portal schema unless a map names
            // another.
            modelBuilder.HasDefaultSchema(SchemaName);

            new UserDtoMap().Configure(modelBuilder.Entity<UserDto>());
            new CctvRecordingDownloadDtoMap().Configure(modelBuilder.Entity<CctvRecordingDownloadDto>());
            new CctvFlipbookHistoryDtoMap().Configure(modelBuilder.Entity<CctvFlipbookHistoryDto>());
            new ActivityLogDtoMap().Configure(modelBuilder.Entity<ActivityLogDto>());
            new CampaignDtoMap().Configure(modelBuilder.Entity<CampaignDto>());
        }

        /// <summary>
        /// Synchronous entry point; the connection is disposed when the using block ends, after the
        /// reader has already been told to close it.
        /// </summary>
        public IList<DeviceCampaignInfo> LoadDeviceCampaignInfo()
        {
            using (var dbConnection = GetOpenDbConnection())
            {
                return DoLoadDeviceCampaignInfo(dbConnection);
            }
        }

        public async Task<IList<DeviceCampaignInfo>> LoadDeviceCampaignInfoAsync()
        {
            // await using disposes the connection asynchronously once the load has finished.
            await using var dbConnection = await GetOpenDbConnectionAsync();
            return await DoLoadDeviceCampaignInfoAsync(dbConnection);
        }

        public IList<DeviceCampaignInfo> LoadDeviceCampaignInfoByVehicle(long vehicleId)
        {
            using (var dbConnection = GetOpenDbConnection())
            {
                return DoLoadDeviceCampaignInfoByVehicle(dbConnection, vehicleId);
            }
        }

        public async Task<IList<DeviceCampaignInfo>> LoadDeviceCampaignInfoByVehicleAsync(long vehicleId)
        {
            await using var dbConnection = await GetOpenDbConnectionAsync();
            return await DoLoadDeviceCampaignInfoByVehicleAsync(dbConnection, vehicleId);
        }

        #region DoLoad

        private IList<DeviceCampaignInfo> DoLoadDeviceCampaignInfo(DbConnection dbConnection)
        {
            // Blocks on the shared async reader; passing null leaves the command without a
            // parameter, so every row of the view comes back.
            return DoLoadDeviceCampaignInfoAsync(dbConnection, _selectAllDeviceCampaignInfoSql, null).GetAwaiter().GetResult();
        }

        private IList<DeviceCampaignInfo> DoLoadDeviceCampaignInfoByVehicle(DbConnection dbConnection, long vehicleId)
        {
            return DoLoadDeviceCampaignInfoAsync(dbConnection, _selectDeviceCampaignInfoByVehicleSql, vehicleId).GetAwaiter().GetResult();
        }

        private Task<IList<DeviceCampaignInfo>> DoLoadDeviceCampaignInfoAsync(DbConnection dbConnection)
        {
            return DoLoadDeviceCampaignInfoAsync(dbConnection, _selectAllDeviceCampaignInfoSql, null);
        }

        private Task<IList<DeviceCampaignInfo>> DoLoadDeviceCampaignInfoByVehicleAsync(DbConnection dbConnection, long vehicleId)
        {
            return DoLoadDeviceCampaignInfoAsync(dbConnection, _selectDeviceCampaignInfoByVehicleSql, vehicleId);
        }

        private async Task<IList<DeviceCampaignInfo>> DoLoadDeviceCampaignInfoAsync(DbConnection dbConnection, string sql, long? vehicleId)
        {
            var result = new List<DeviceCampaignInfo>();

            // Reads every row of campaign_by_device_latest that the SQL selects into
            // DeviceCampaignInfo instances through UpdateFrom.
            await using (var command = dbConnection.CreateCommand())
            {
                command.CommandText = sql;
                if (vehicleId.HasValue)
                {
                    // Bound as a long named p_vehicle_id to match the @p_vehicle_id placeholder in
                    // the by-vehicle query.
                    command.Parameters.Add(new NpgsqlParameter("p_vehicle_id", vehicleId.Value));
                }

                // CloseConnection closes the connection as soon as the reader is disposed, so the
                // connection cannot run a second command within the same Load call.
                await using (var reader = await command.ExecuteReaderAsync(System.Data.CommandBehavior.CloseConnection))
                {
                    // An empty match returns the empty list early; the loop below would produce
                    // the same result.
                    if (!reader.HasRows)
                    {
                        return result;
                    }

                    while (await reader.ReadAsync())
                    {
                        var info = new DeviceCampaignInfo();
                        // UpdateFrom fills the new instance from the reader's current row.
                        info.UpdateFrom(reader);
                        result.Add(info);
                    }
                }
            }

            return result;
        }



        #endregion DoLoads

        public async Task<IList<CampaignDto>> LoadCampaignsByIdsAsync(IList<string> campaignIds)
        {
            // Null or empty input returns an empty list without a database round trip.
            if (campaignIds == null || campaignIds.Count == 0)
            {
                return new List<CampaignDto>();
            }

            // EF translates Contains over the id list into a SQL filter, so only matching
            // campaigns load; ids with no campaign are skipped and duplicate ids do not duplicate
            // rows.
            return await Campaigns
                .Where(x => campaignIds.Contains(x.CampaignId))
                .ToListAsync();
        }


        public async Task<IList<CampaignDto>> LoadAllCampaignAsync()
        {
            // Loads the whole Campaigns table with no filter or ordering.
            return await Campaigns.ToListAsync();
        }
    }
}
