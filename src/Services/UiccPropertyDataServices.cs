/*
 * Writes and reads UICC property rows for vehicles through the asset data context, wrapping
 * results in Response objects instead of throwing. UpsertAsync flattens each vehicle's name, label
 * and value entries into one DTO per entry and sends them all in a single bulk upsert.
 * GetByVehicleIdAsync returns every row for one vehicle id. Errors inside either try block are
 * logged and returned as an error Response carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.AppCode;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services
{
    public class UiccPropertyDataServices : IUiccPropertyDataServices
    {
        private readonly ITransitwareAssetDataContextFactory _dataContextFactory;
        private readonly ILogger<UiccPropertyDataServices> _logger;

        public UiccPropertyDataServices(ITransitwareAssetDataContextFactory dataContextFactory, ILoggerFactory loggerFactory)
        {
            _dataContextFactory = dataContextFactory;
            _logger = loggerFactory.CreateLogger<UiccPropertyDataServices>();
        }

        public async Task<Response<bool>> UpsertAsync(IList<VehicleUiccUpsert> items)
        {
            // An empty list succeeds without opening a context, while a null list throws here,
            // outside the try.
            if (items.Count == 0) return Response<bool>.Success(true);

            // Context creation sits before the try, so a failure while creating the context
            // propagates to the caller instead of becoming an error Response.
            await using var repo = _dataContextFactory.Create();
            try
            {
                var dtos = new List<UiccPropertyDto>();
                // For example, two items holding three and one Values give four DTOs, each
                // carrying its own item's VehicleId and DeviceType. An item with no Values adds
                // nothing, so the bulk call can receive an empty list.
                foreach (var item in items)
                {
                    foreach (var v in item.Values)
                    {
                        dtos.Add(new UiccPropertyDto
                        {
                            VehicleId = item.VehicleId,
                            DeviceType = item.DeviceType,
                            Name = v.Name,
                            Label = v.Label,
                            Value = v.Value
                        });
                    }
                }
                await repo.BulkUpsertUiccPropertiesAsync(dtos);
                return Response<bool>.Success(true);
            }
            catch (Exception ex)
            {
                // The logged count is the number of incoming items, not the number of flattened
                // DTOs sent to the bulk upsert.
                _logger.LogError(ex, "Error on UiccPropertyDataServices => UpsertAsync for [{count}] items: [{message}]", items.Count, ex.Message);
                return Response<bool>.Error(ex.Message);
            }
        }

        public async Task<Response<IList<UiccPropertyDto>>> GetByVehicleIdAsync(string vehicleId)
        {
            await using var repo = _dataContextFactory.Create();
            try
            {
                // A vehicle id with no rows gives an empty list wrapped in Success, not an error.
                var list = await repo.UiccProperties.Where(x => x.VehicleId == vehicleId).ToListAsync();
                return Response<IList<UiccPropertyDto>>.Success(list);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error on UiccPropertyDataServices => GetByVehicleIdAsync for vehicle [{vehicleId}]: [{message}]", vehicleId, ex.Message);
                return Response<IList<UiccPropertyDto>>.Error(ex.Message);
            }
        }
    }
}
