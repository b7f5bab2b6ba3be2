namespace Prireto.Transitware.DataAccess.Domain.Asset;

/// <summary>
/// A vehicle of the fleet (table vehicle), typed by its asset type and carrying its products.
/// </summary>
public class VehicleDto : BaseDto
{
    public string Id { get; set; }
    public int AssetTypeId { get; set; }
    public AssetTypeDto AssetType { get; set; }
    public IList<ProductDto> Products { get; set; } = [];

    // Onboarding-file fields
    public string Depo { get; set; }
    public DateTime? CommissionDate { get; set; }
    public string Status { get; set; }
    public string ValidatorOk { get; set; }
    public string ValidatorNok { get; set; }

    // Device fields
    public string R5PackageVersion { get; set; }
    public string R5IpAddress { get; set; }
    public string R1PackageVersion { get; set; }
    public string R1IpAddress { get; set; }

    /// <summary>
    /// Detached copy without its asset type: attaching the clone then tracks no asset type, whose
    /// detaching would also detach (cascade) every tracked vehicle of that type, the clone included.
    /// Callers set the asset type again from the asset type provider after saving.
    /// </summary>
    public VehicleDto Clone()
    {
        var clone = (VehicleDto)MemberwiseClone();
        clone.AssetType = null;
        clone.Products = [.. Products];
        return clone;
    }

    /// <summary>
    /// Copies the asset type and, when asked, the nine onboarding-file fields.
    /// </summary>
    public void UpdateFromSource(VehicleDto source, bool includePropsFromOnboardingFile = false)
    {
        AssetTypeId = source.AssetTypeId;
        if (!includePropsFromOnboardingFile)
            return;

        Depo = source.Depo;
        CommissionDate = source.CommissionDate;
        Status = source.Status;
        ValidatorOk = source.ValidatorOk;
        ValidatorNok = source.ValidatorNok;
        CopyDeviceFields(source);
    }

    /// <summary>
    /// Copies the asset type and the device fields (package versions and IP addresses).
    /// </summary>
    public void UpdateIncludeDevice(VehicleDto source)
    {
        AssetTypeId = source.AssetTypeId;
        CopyDeviceFields(source);
    }

    /// <summary>
    /// True when any field that <see cref="UpdateFromSource"/> can copy differs from the source.
    /// </summary>
    public bool NeedsUpdating(VehicleDto source) =>
        AssetTypeId != source.AssetTypeId ||
        Depo != source.Depo ||
        CommissionDate != source.CommissionDate ||
        Status != source.Status ||
        ValidatorOk != source.ValidatorOk ||
        ValidatorNok != source.ValidatorNok ||
        R5PackageVersion != source.R5PackageVersion ||
        R5IpAddress != source.R5IpAddress ||
        R1PackageVersion != source.R1PackageVersion ||
        R1IpAddress != source.R1IpAddress;

    /// <summary>
    /// "Key: Value" pairs joined by ", " for the keyword filter; commas inside values become ";".
    /// </summary>
    public override string ToString() => KeyValueText.Join(
        (nameof(Id), Id),
        (nameof(AssetTypeId), AssetTypeId),
        (nameof(Depo), Depo),
        (nameof(CommissionDate), CommissionDate?.ToString("yyyy-MM-dd HH:mm:ss")),
        (nameof(Status), Status),
        (nameof(ValidatorOk), ValidatorOk),
        (nameof(ValidatorNok), ValidatorNok),
        (nameof(R5PackageVersion), R5PackageVersion),
        (nameof(R5IpAddress), R5IpAddress),
        (nameof(R1PackageVersion), R1PackageVersion),
        (nameof(R1IpAddress), R1IpAddress));

    private void CopyDeviceFields(VehicleDto source)
    {
        R5PackageVersion = source.R5PackageVersion;
        R5IpAddress = source.R5IpAddress;
        R1PackageVersion = source.R1PackageVersion;
        R1IpAddress = source.R1IpAddress;
    }
}
