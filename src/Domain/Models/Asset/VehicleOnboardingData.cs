/*
 * Its fields match, one for one, the columns named in OnboardingInfoSettings.
 */
namespace Prireto.Transitware.Domain.Asset;

/// <summary>The onboarding-file fields of one vehicle, already parsed.</summary>
public class VehicleOnboardingData
{
    public string Depo { get; set; }
    /// <summary>
    /// Nullable, so a vehicle can lack a date.
    /// </summary>
    public DateTime? Date { get; set; }
    public string Status { get; set; }
    public string ValidatorOk { get; set; }
    public string ValidatorNok { get; set; }
    public string R5PackageVersion { get; set; }
    public string R5IpAddress { get; set; }
    public string R1PackageVersion { get; set; }
    public string R1IpAddress { get; set; }
}
