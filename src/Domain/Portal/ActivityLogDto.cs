namespace Prireto.Transitware.DataAccess.Domain.Portal;

/// <summary>
/// Row of activity_log: what happened (Event, Description) to which subject, caused by whom.
/// </summary>
public class ActivityLogDto
{
    public long Id { get; set; }
    public string LogName { get; set; }
    public long? RolesId { get; set; }
    public string Description { get; set; }
    public string SubjectType { get; set; }
    public long? SubjectId { get; set; }
    public string CauserType { get; set; }
    public long? CauserId { get; set; }
    public string Properties { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string Event { get; set; }
    public Guid? BatchUuid { get; set; }
}
