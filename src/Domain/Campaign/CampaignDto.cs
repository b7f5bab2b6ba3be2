using System.Globalization;

namespace Prireto.Transitware.DataAccess.Domain.Campaign;

/// <summary>
/// Row of nc_campaigns. The date and time columns hold ranges as text ("start - end", also "to",
/// "~", "," or "|" between); the start/end values and flags are worked out from them and not stored.
/// </summary>
public class CampaignDto : BaseDto
{
    private static readonly string[] RangeSeparators = [" - ", " to ", "~", ",", "|"];

    public long Id { get; set; }
    public string CampaignId { get; set; }
    public string CampaignName { get; set; }
    public string CampaignCategory { get; set; }
    public string DateRaw { get; set; }
    public string TimeRaw { get; set; }

    public DateTime? StartDate => ParseDate(Part(DateRaw, 0));

    /// <summary>The end of the date range; a single date is both start and end.</summary>
    public DateTime? EndDate => ParseDate(Part(DateRaw, 1)) ?? StartDate;

    public TimeSpan? StartTime => ParseDate(Part(TimeRaw, 0))?.TimeOfDay;

    public TimeSpan? EndTime => ParseDate(Part(TimeRaw, 1))?.TimeOfDay;

    /// <summary>
    /// True when the local date is within the date range and the local time within the daily time
    /// range (which may run past midnight); a missing bound does not restrict.
    /// </summary>
    public bool IsActiveCampaign
    {
        get
        {
            var now = DateTime.Now;
            if (StartDate is { } start && now.Date < start.Date || EndDate is { } end && now.Date > end.Date)
            {
                return false;
            }

            if (StartTime is not { } from || EndTime is not { } to)
            {
                return true;
            }

            var time = now.TimeOfDay;
            return from <= to ? time >= from && time <= to : time >= from || time <= to;
        }
    }

    public bool IsAdvertisement => string.Equals(CampaignCategory?.Trim(), "advertisement", StringComparison.OrdinalIgnoreCase);

    public bool IsInternal => string.Equals(CampaignCategory?.Trim(), "internal", StringComparison.OrdinalIgnoreCase);

    private static string Part(string raw, int index)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var parts = raw.Split(RangeSeparators, 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return index < parts.Length ? parts[index].Trim('"', '\'', '[', ']') : null;
    }

    private static DateTime? ParseDate(string value) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var result) ? result : null;
}
