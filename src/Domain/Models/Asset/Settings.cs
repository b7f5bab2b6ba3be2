namespace Prireto.Transitware.Domain.Settings;

/// <summary>Column names of the vehicle onboarding spreadsheet.</summary>
public class OnboardingInfoSettings
{
    public string StatusColumnName { get; set; }
    public string DateColumnName { get; set; }
    public string DepoColumnName { get; set; }
    public string ValidatorOkColumnName { get; set; }
    public string ValidatorNokColumnName { get; set; }
    public string R5PackageVersionColumnName { get; set; }
    public string R5IpAddressColumnName { get; set; }
    public string R1PackageVersionColumnName { get; set; }
    public string R1IpAddressColumnName { get; set; }
}

/// <summary>Column names of the system configuration (asset type) spreadsheet.</summary>
public class SystemConfigInfoSettings
{
    public string ServiceTypeColumnName { get; set; }
    public string BuiltColumnName { get; set; }
    public string ConcessionColumnName { get; set; }
    public string BrandColumnName { get; set; }
    public string BrandTypeColumnName { get; set; }
    public string FleetIdsColumnName { get; set; }
}

/// <summary>Settings of the operator running the system.</summary>
public class OperatorInfoSettings
{
    /// <summary>The asset type of vehicles that no asset type's range or fleet list covers.</summary>
    public int? DefaultAssetTypeId { get; set; }
}
