using Prireto.Transitware.DataAccess.PostgreSQL.Tests.Support;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Tests.Public;

internal static class Listening
{
    /// <summary>Waits (at most 10 s) until a session of this database has run LISTEN on the channel.</summary>
    public static async Task UntilListeningAsync(this DatabaseFixture db, string channel)
    {
        var sql = "SELECT count(*) FROM pg_stat_activity WHERE datname = current_database() " +
                  $"AND state = 'idle' AND query = 'LISTEN {channel};'";
        for (var i = 0; i < 100 && (long)db.Scalar(sql) == 0; i++)
        {
            await Task.Delay(100);
        }
    }
}
