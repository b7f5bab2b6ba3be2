/*
 * Extension methods for vehicle records. Two UpdateFrom overloads copy the same nine onboarding
 * fields onto a VehicleDto. One reads from a DataRow whose column names come from
 * OnboardingInfoSettings, and one copies from an already-built VehicleOnboardingData.
 * IncludeProductsIf chooses how much product data an EF Core vehicle query loads.
 */
using System;
using System.Linq;
using Prireto.Common.Core.Extensions;
using Prireto.Transitware.DataAccess.Domain.Asset;
using Prireto.Transitware.Domain.Asset;
using Prireto.Transitware.Domain.Settings;
using Microsoft.EntityFrameworkCore;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Extensions
{
    public static class VehicleDtoExtensions
    {
        public static void UpdateFrom(this VehicleDto dto, System.Data.DataRow dataRow,
            OnboardingInfoSettings setting)
        {
            // A null row leaves the dto untouched.
            if (dataRow == null) return;
            var status = dataRow.GetString(setting.StatusColumnName);
            var date = dataRow.GetDateTime(setting.DateColumnName);
            var depo = dataRow.GetString(setting.DepoColumnName);
            var validatorOk = dataRow.GetString(setting.ValidatorOkColumnName);
            var validatorNok = dataRow.GetString(setting.ValidatorNokColumnName);
            var r5PackageVersion = dataRow.GetString(setting.R5PackageVersionColumnName);
            var r5IpAddress = dataRow.GetString(setting.R5IpAddressColumnName);
            var r1PackageVersion = dataRow.GetString(setting.R1PackageVersionColumnName);
            var r1IpAddress = dataRow.GetString(setting.R1IpAddressColumnName);

            dto.Depo = depo;
            dto.R5IpAddress = r5IpAddress;
            // A value of Local or Unspecified kind is shifted from the server's local time zone to
            // UTC; a value already of Utc kind is kept as is.
            dto.CommissionDate = date.ToUniversalTime();
            // Unlike Depo and R5IpAddress, which are copied as read, these fields go through
            // ValueOrNull with a flag that is true for an empty string.
            dto.Status = status.ValueOrNull(string.IsNullOrEmpty(status));
            dto.ValidatorOk = validatorOk.ValueOrNull(string.IsNullOrEmpty(validatorOk));
            dto.ValidatorNok = validatorNok.ValueOrNull(string.IsNullOrEmpty(validatorNok));
            dto.R5PackageVersion = r5PackageVersion.ValueOrNull(string.IsNullOrEmpty(r5PackageVersion));
            dto.R1PackageVersion = r1PackageVersion.ValueOrNull(string.IsNullOrEmpty(r1PackageVersion));
            // Here the flag tests for the text "NA" in any letter case instead of for emptiness.
            dto.R1IpAddress = r1IpAddress.ValueOrNull(r1IpAddress.Equals("NA", StringComparison.InvariantCultureIgnoreCase));
        }


        /// <summary>
        /// Copies the same fields with no empty-string, "NA" or time-zone handling; Date is stored
        /// exactly as given.
        /// </summary>
        public static void UpdateFrom(this VehicleDto dto, VehicleOnboardingData data)
        {
            dto.Depo = data.Depo;
            dto.R5IpAddress = data.R5IpAddress;
            dto.CommissionDate = data.Date;
            dto.Status = data.Status;
            dto.ValidatorOk = data.ValidatorOk;
            dto.ValidatorNok = data.ValidatorNok;
            dto.R5PackageVersion = data.R5PackageVersion;
            dto.R1PackageVersion = data.R1PackageVersion;
            dto.R1IpAddress = data.R1IpAddress;
        }

        public static IQueryable<VehicleDto> IncludeProductsIf(this IQueryable<VehicleDto> query, bool skipProducts,
            bool includeAllProducts)
        {
            // skipProducts takes precedence: when it is true, includeAllProducts is ignored and no
            // products are loaded.
            if (skipProducts)
                return query;

            if (!includeAllProducts)
            {
                // Without includeAllProducts, only CamProperties are loaded with each product.
                return query.AsSplitQuery()
                    .Include(x => x.Products)
                    .ThenInclude(x => x.CamProperties);
            }

            // Each ThenInclude extends only the Include just before it, so Products is named again
            // for every property set, and EF Core merges the repeated path. AsSplitQuery sends
            // separate SQL queries for the collections instead of one large join whose rows would
            // multiply across all seven property sets.
            return query.AsSplitQuery()
                .Include(x => x.Products)
                .ThenInclude(x => x.CamProperties)
                .Include(x => x.Products)
                .ThenInclude(x => x.CpuProperties)
                .Include(x => x.Products)
                .ThenInclude(x => x.DemProperties)
                .Include(x => x.Products)
                .ThenInclude(x => x.DpmProperties)
                .Include(x => x.Products)
                .ThenInclude(x => x.PoeProperties)
                .Include(x => x.Products)
                .ThenInclude(x => x.SysProperties)
                .Include(x => x.Products)
                .ThenInclude(x => x.VcgProperties);
        }
    }
}
