using System.Globalization;

namespace Prireto.Transitware.DataAccess.Domain.Campaign;

/// <summary>
/// Row of nc_campaigns. The date and time columns hold ranges as text ("start - end", or one value
/// that is both start and end); the start/end values and flags are worked out from them and not stored.
/// </summary>
public class CampaignDto : BaseDto
{
    public long Id { get; set; }
    public string CampaignId { get; set; }
    public string CampaignName { get; set; }
    public string CampaignCategory { get; set; }
    public string DateRaw { get; set; }
    public string TimeRaw { get; set; }

    public DateTime? StartDate => Parse(DateRaw, 0);

    public DateTime? EndDate => Parse(DateRaw, 1);

    public TimeSpan? StartTime => Parse(TimeRaw, 0)?.TimeOfDay;

    public TimeSpan? EndTime => Parse(TimeRaw, 1)?.TimeOfDay;

    /// <summary>True when now falls within the date range and the daily time range; a missing range does not restrict.</summary>
    public bool IsActiveCampaign
    {
        get
        {
            var now = DateTime.Now;
            return (StartDate == null || now.Date >= StartDate && now.Date <= EndDate)
                   && (StartTime == null || now.TimeOfDay >= StartTime && now.TimeOfDay <= EndTime);
        }
    }

    public bool IsAdvertisement => string.Equals(CampaignCategory, "Advertisement", StringComparison.OrdinalIgnoreCase);

    public bool IsInternal => string.Equals(CampaignCategory, "Internal", StringComparison.OrdinalIgnoreCase);

    /// <summary>Parses the start (<paramref name="index"/> 0) or end (1) of a "start - end" range; one value is both.</summary>
    private static DateTime? Parse(string raw, int index)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var parts = raw.Split(" - ", StringSplitOptions.TrimEntries);
        return DateTime.TryParse(parts[Math.Min(index, parts.Length - 1)], CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
            ? value
            : null;
    }
}
