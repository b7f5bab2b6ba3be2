/*
 * Reads and updates portal records through a context factory, opening a fresh context for every
 * call and disposing it before returning, so calls share no state beyond the factory. Failed CCTV
 * recording downloads and failed flipbook histories are both returned as CctvRecordingDownload
 * objects built by the same field-for-field copy. Status patches run a set-based update in the
 * database and then read the row back by request id. Activity logs are converted between the
 * domain ActivityLog and ActivityLogDto by two private mappers. The campaign loaders pass straight
 * through to query methods on the context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Transitware.DataAccess.Interfaces;

using Prireto.Transitware.DataAccess.Domain.Campaign;
using Prireto.Transitware.DataAccess.Domain.Portal;
using Prireto.Transitware.Domain.Campaign;
using Prireto.Transitware.Domain.Portal;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class TransitwarePortalDataServices: ITransitwarePortalDataServices
    {
        /// <summary>
        /// Used only to create a new context inside each method; no context is kept between calls.
        /// </summary>
        private readonly ITransitwarePortalDataContextFactory _portalDataContextFactory;
        private readonly ILogger<TransitwarePortalDataServices> _logger;

        public TransitwarePortalDataServices(
            ITransitwarePortalDataContextFactory portalDataContextFactory,
            ILoggerFactory loggerFactory)
        {
            _portalDataContextFactory = portalDataContextFactory;
            _logger = loggerFactory.CreateLogger<TransitwarePortalDataServices>();
        }

        public async Task<IList<CctvRecordingDownload>> LoadFailedCctvRecordingDownloadAsync()
        {
            await using var repo = _portalDataContextFactory.Create();

            // The first test excludes rows whose Status is null, and the rest are compared in
            // lower case: "Success" or "SUCCESS" counts as succeeded and is left out, while
            // "Failed" or "pending" is returned.
            var data = await repo.CctvRecordingDownloads
                .Where(x => x.Status != null && x.Status.ToLower() != "success")
                .ToListAsync();

            // The projection runs in memory after ToListAsync and copies each row's fields one for
            // one into a new CctvRecordingDownload.
            return data.Select(e => new CctvRecordingDownload()
                {
                    Id = e.Id,
                    RequestId = e.RequestId,
                    PeriodStart = e.PeriodStart,
                    PeriodEnd = e.PeriodEnd,
                    VehicleId = e.VehicleId,
                    RequesterId = e.RequesterId,
                    Reasons = e.Reasons,
                    Data = e.Data,
                    Cameras = e.Cameras,
                    Status = e.Status,
                    Message = e.Message,
                    Progress = e.Progress,
                    CreatedAt = e.CreatedAt,
                    UpdatedAt = e.UpdatedAt,
                })
                .ToList();
        }

        public async Task<ActivityLog> GetLastLogByTypeAsync(string subjectType)
        {
            await using var repo = _portalDataContextFactory.Create();

            // The row with the latest CreatedAt wins. With no matching row, FirstOrDefaultAsync
            // yields null and FromEntity passes that null through, so callers must handle a null
            // log.
            var entity = await repo.ActivityLogs
                .Where(x => x.SubjectType == subjectType)
                .OrderByDescending(x => x.CreatedAt)
                .FirstOrDefaultAsync();

            return FromEntity(entity);
        }

        public async Task<ActivityLog> AddActivityLogAsync(ActivityLog entity)
        {
            await using var repo = _portalDataContextFactory.Create();
            // ToEntity builds a new ActivityLogDto, so the method returns the caller's original
            // object, and any values the save assigns to the DTO are not copied back to it.
            repo.ActivityLogs.Add(ToEntity(entity));
            await repo.SaveChangesAsync();

            return entity;
        }

        public async Task<IList<CctvRecordingDownload>> LoadFailedCctvFlipbookHistoryAsync()
        {
            await using var repo = _portalDataContextFactory.Create();

            // The filter is the same as for recording downloads, applied here to flipbook history
            // rows. The result is mapped into CctvRecordingDownload so both failure lists share
            // one shape.
            var data = await repo.CctvFlipbookHistories
                .Where(x => x.Status != null && x.Status.ToLower() != "success")
                .ToListAsync();

            return data.Select(e => new CctvRecordingDownload()
                {
                    Id = e.Id,
                    RequestId = e.RequestId,
                    PeriodStart = e.PeriodStart,
                    PeriodEnd = e.PeriodEnd,
                    VehicleId = e.VehicleId,
                    RequesterId = e.RequesterId,
                    Reasons = e.Reasons,
                    Data = e.Data,
                    Cameras = e.Cameras,
                    Status = e.Status,
                    Message = e.Message,
                    Progress = e.Progress,
                    CreatedAt = e.CreatedAt,
                    UpdatedAt = e.UpdatedAt,
                })
                .ToList();
        }

        public async Task<CctvRecordingDownloadDto> PatchStatusCctvRecordingDownloadAsync(string requestId, string status, string message, string progress)
        {
            await using var repo = _portalDataContextFactory.Create();

            // ExecuteUpdateAsync issues a single UPDATE in the database without loading or
            // tracking rows. Every row with this RequestId gets the three new values, and zero
            // matching rows is not an error.
            await repo.CctvRecordingDownloads.Where(x => x.RequestId == requestId)
                .ExecuteUpdateAsync(e => e.SetProperty(x => x.Status, status)
                    .SetProperty(x => x.Message, message)
                    .SetProperty(x => x.Progress, progress));

            // A separate query reads the row back after the update, so it sees the new values. It
            // yields null when nothing matched, and with several matches the returned one is not
            // defined because there is no ordering.
            return await repo.CctvRecordingDownloads.FirstOrDefaultAsync(x => x.RequestId == requestId);
        }

        public async Task<CctvFlipbookHistoryDto> PatchStatusCctvFlipbookDownloadAsync(string requestId, string status, string message, string progress)
        {
            await using var repo = _portalDataContextFactory.Create();

            // This follows the same update-then-reread steps as
            // PatchStatusCctvRecordingDownloadAsync, against flipbook history rows, and has the
            // same null and multiple-match behaviour.
            await repo.CctvFlipbookHistories.Where(x => x.RequestId == requestId)
                .ExecuteUpdateAsync(e => e.SetProperty(x => x.Status, status)
                    .SetProperty(x => x.Message, message)
                    .SetProperty(x => x.Progress, progress));

            return await repo.CctvFlipbookHistories.FirstOrDefaultAsync(x => x.RequestId == requestId);
        }

        public IList<DeviceCampaignInfo> LoadDeviceCampaigns()
        {
            // This is the blocking counterpart of LoadDeviceCampaignsAsync; the context is
            // disposed as soon as the call returns.
            using (var repo = _portalDataContextFactory.Create())
            {
                return repo.LoadDeviceCampaignInfo();
            }
        }

        public async Task<IList<DeviceCampaignInfo>> LoadDeviceCampaignsAsync()
        {
            await using var repo = _portalDataContextFactory.Create();
            return await repo.LoadDeviceCampaignInfoAsync();
        }

        public IList<DeviceCampaignInfo> LoadDeviceCampaignsByVehicle(long vehicleId)
        {
            using (var repo = _portalDataContextFactory.Create())
            {
                return repo.LoadDeviceCampaignInfoByVehicle(vehicleId);
            }
        }

        public async Task<IList<DeviceCampaignInfo>> LoadDeviceCampaignsByVehicleAsync(long vehicleId)
        {
            await using var repo = _portalDataContextFactory.Create();
            return await repo.LoadDeviceCampaignInfoByVehicleAsync(vehicleId);
        }

        /// <summary>
        /// The id list is handed unchanged to the context query, with no empty or null check here.
        /// </summary>
        public async Task<IList<CampaignDto>> LoadCampaignByIdsAsync(IList<string> campaignIds)
        {
            await using var repo = _portalDataContextFactory.Create();
            return await repo.LoadCampaignsByIdsAsync(campaignIds);
        }

        public async Task<IList<CampaignDto>> LoadAllCampaignAsync()
        {
            await using var repo = _portalDataContextFactory.Create();
            return await repo.LoadAllCampaignAsync();
        }

        private static ActivityLog FromEntity(ActivityLogDto entity)
        {
            // A null input gives a null output, which lets GetLastLogByTypeAsync report "no log
            // found" as null.
            if (entity is null) return null;

            return new ActivityLog()
            {
                Id = entity.Id,
                LogName = entity.LogName,
                RolesId = entity.RolesId,
                Description = entity.Description,
                SubjectType = entity.SubjectType,
                SubjectId = entity.SubjectId,
                CauserType = entity.CauserType,
                CauserId = entity.CauserId,
                Properties = entity.Properties,
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt,
                Event = entity.Event,
                BatchUuid = entity.BatchUuid
            };
        }

        /// <summary>
        /// Unlike FromEntity, there is no null check here, so a null argument throws
        /// NullReferenceException at the first property read.
        /// </summary>
        private static ActivityLogDto ToEntity(ActivityLog entity)
        {
            return new ActivityLogDto()
            {
                Id = entity.Id,
                LogName = entity.LogName,
                RolesId = entity.RolesId,
                Description = entity.Description,
                SubjectType = entity.SubjectType,
                SubjectId = entity.SubjectId,
                CauserType = entity.CauserType,
                CauserId = entity.CauserId,
                Properties = entity.Properties,
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt,
                Event = entity.Event,
                BatchUuid = entity.BatchUuid
            };
        }
    }
}
