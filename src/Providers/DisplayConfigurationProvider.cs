/*
 * Loads all display configurations at construction and on Refresh, and serves them either as a
 * whole list or grouped by vehicle id. Update replaces both the list and the per-vehicle map with
 * new objects instead of mutating them. A reader therefore gets either the old map or the new one.
 */
using JetBrains.Annotations;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Providers
{
    [UsedImplicitly]
    public class DisplayConfigurationProvider : IDisplayConfigurationProvider
    {
        private readonly ITransitwareAssetDataContextFactory _dataContextFactory;
        private volatile IList<DisplayConfigurationDto> _displayConfigurations = [];
        private Dictionary<string, List<DisplayConfigurationDto>> _displayConfigurationsByVehicleId = [];

        public DisplayConfigurationProvider(
            ITransitwareAssetDataContextFactory dataContextFactory)
        {
            _dataContextFactory = dataContextFactory;
            Refresh();
        }
        /// <summary>
        /// Returns the list from the latest load as is, without copying it.
        /// </summary>
        public IList<DisplayConfigurationDto> DisplayConfigurations => _displayConfigurations;

        public IList<DisplayConfigurationDto> GetByVehicleId(string vehicleId)
        {
            // A vehicle with no configuration gets a new empty list instead of null.
            return !_displayConfigurationsByVehicleId.TryGetValue(vehicleId, out var value)
                ? []
                : value;
        }

        public void Refresh()
        {
            using var context = _dataContextFactory.Create(nameof(Refresh));
            // AsSplitQuery makes EF Core issue separate queries for any related data the query
            // includes, instead of a single joined query.
            var displayConfigurations = context.DisplayConfigurations
                .AsNoTracking()
                .AsSplitQuery()
                //Order to always pick first hit if duplicate config is present, making behaviour deterministic
                .OrderBy(x => x.Id)
                .ToList();
            Update(displayConfigurations);
        }

        private void Update(
            IList<DisplayConfigurationDto> displayConfigurations)
        {
            _displayConfigurations = displayConfigurations;
            // GroupBy keeps the source order within each group, so each vehicle's list stays
            // sorted by Id and its first entry is the lowest Id.
            _displayConfigurationsByVehicleId = displayConfigurations.GroupBy(x => x.VehicleId).ToDictionary(x => x.Key, x => x.ToList());
        }
    }
}
