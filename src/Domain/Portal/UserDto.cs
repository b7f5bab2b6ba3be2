namespace Prireto.Transitware.DataAccess.Domain.Portal.Portal.Models;

/// <summary>
/// Row of the portal's users table.
/// </summary>
public class UserDto
{
    public long Id { get; set; }
}
