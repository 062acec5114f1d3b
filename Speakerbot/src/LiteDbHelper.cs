/*
 * Opens a LiteDB database in shared mode with a current-culture collation, and rebuilds it when
 * its collation has sort options other than None.
 */
using System.Globalization;
using LiteDB;
using LiteDB.Engine;

public static class LiteDbHelper
{
    public static LiteDatabase CreateConnection(string filename)
    {
        var connectionString = new ConnectionString();
        connectionString.Filename = filename;
        connectionString.Connection = ConnectionType.Shared;
        connectionString.Collation = new Collation(CultureInfo.CurrentCulture.LCID, CompareOptions.None);

        var liteDb = new LiteDatabase(connectionString);
        // An existing file keeps its stored collation, so its sort options are checked after
        // opening.
        if (liteDb.Collation.SortOptions != CompareOptions.None)
        {
            liteDb.Rebuild(new RebuildOptions
            {
                Collation = new Collation(liteDb.Collation.LCID, CompareOptions.None)
            });
        }
        return liteDb;
    }
}
