/*
 * Stores channel data in a LiteDB database: channel-point redemptions, an id-to-name table, two
 * sets of user ids and a history of BanRecord entries. Each group lives in its own named
 * collection. Public methods that take a Chatter only read its Id (and, for BanRecord entries,
 * Name and Display) and pass it to a string-id method marked NoInlining. Every string-id method
 * returns early, or returns false, for a null, empty or whitespace id before touching the
 * database. All methods use the shared _db handle, so none should be called after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Serilog;

/// <summary>
/// Manage and track data in LiteDB
/// </summary> 
public partial class ChannelDatabase : IDisposable
{
    private int _commitTime = 0;
    private LiteDatabase _db = null;

    /// <summary>
    /// Collection names inside the database file; renaming one points the code at a different,
    /// possibly empty collection instead of the stored data.
    /// </summary>
    private const string _collectionRedeems = "rewardRedemptions";
    private const string _collectionPlayers = "subscribers";
    private const string _collectionVips = "vips";
    private const string _collectionMods = "moderators";
    private const string _collectionBanned = "bannedUsers";

    public ChannelDatabase()
    {
        // Load runs once in the constructor, before any method here reads _db.
        Load();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void InsertRedemption(RewardRedemption redemption)
    {
        var col = _db.GetCollection<RewardRedemption>(_collectionRedeems);

        // Only IndexOutOfRangeException is caught, logged and dropped; the redemption is then not
        // stored and the caller is not told. Any other exception from Insert reaches the caller.
        try
        {
            col.Insert(redemption);
        }
        catch (IndexOutOfRangeException)
        {
            Log.Error($"Error attempting to insert a new reward. ID: {redemption.UserId} Title: {redemption.RedemptionId} Prompt: {redemption.RewardId} Name: {redemption.Name} Cost: {redemption.Cost}");
        }
    }

    /// <summary>
    /// Use this method to track transactions taking channel points
    /// </summary>
    public void AddRedemption(Chatter redeemingUser, string redemptionId, string rewardId, string name, int cost)
    {
        // A null chatter records nothing and raises no error.
        if (redeemingUser == null)
        {
            return;
        }

        var dbData = new RewardRedemption()
        {
            UserId = redeemingUser.Id,
            RedemptionId = redemptionId,
            RewardId = rewardId,
            Name = name,
            Cost = cost
        };

        InsertRedemption(dbData);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void InsertRedemptions(List<RewardRedemption> datasets)
    {
        // An empty list returns without opening the collection. A null list is not checked and
        // throws here.
        if (datasets.Count == 0)
        {
            return;
        }

        var col = _db.GetCollection<RewardRedemption>(_collectionRedeems);

        // InsertBulk writes in batches of 5000 documents, so a list of 12000 redemptions goes in
        // as batches of 5000, 5000 and 2000.
        col.InsertBulk(datasets, 5000);
    }

    /// <summary>
    /// Retrieve the channel points spent by the user
    /// </summary>
    public long GetPointsUsed(Chatter user) {
        // A null chatter reports 0 points rather than throwing.
        if (user == null)
        {
            return 0;
        }
   
        return GetChannelPointsUsed(user.Id);
    }

    /// <summary>
    /// Retrieve the Id's of the players with the most reward redeems;
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<string> GetTopRedeemedNames(int count)
    {
        var col = _db.GetCollection<RewardRedemption>(_collectionRedeems);

        // Sums cost per userId, sorts the sums in memory from highest to lowest and keeps the
        // first count ids. For example, if A has redemptions of 100 and 50 and B has one of 200,
        // the result is B (200) then A (150). A count of 0 gives an empty list.
        return col.Query().GroupBy("userId")
            .Select("{ userId: @key, expr1: sum(cost) }")
            .ToDocuments()
            .OrderByDescending(d => d["expr1"])
            .Select(d => d["userId"].AsString)
            .Take(count)
            .ToList();
    }

    /// <summary>
    /// Try and store a twitch user that has been observed
    /// This will overwrite any existing user with the same Id
    /// </summary>
    public void SetEntryValue(Chatter user, string name)
    {
        // The chatter must not be null, because Id is read with no check; the same holds for every
        // Chatter wrapper below except AddRedemption, GetPointsUsed and LogAuditEvent.
        TrackPlayerName(user.Id, name);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void TrackPlayerName(string id, string name)
    {
        if (String.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var col = _db.GetCollection<UserTier>(_collectionPlayers);
        var subscriber = new UserTier
        {
            Key = id,
            Value = name
        };

        // Upsert is keyed by id, so a later name replaces the stored one instead of adding a
        // second record.
        col.Upsert(subscriber);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ResetPlayerName(string id)
    {
        if (String.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var col = _db.GetCollection<UserTier>(_collectionPlayers);
        var subscriber = new UserTier
        {
            Key = id,
            Value = "default"
        };

        // The record is overwritten with "default" rather than deleted, so ContainsKey and
        // TryGetValueByKey still find this id afterwards.
        col.Upsert(subscriber);
    }

    public bool HasEntry(Chatter user)
    {
        return ContainsKey(user.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool ContainsKey(string id)
    {
        if (String.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        var col = _db.GetCollection<UserTier>(_collectionPlayers);
        // FindById looks up the record by its key, so this is true even for an entry that holds
        // "default".
        var subscriber = col.FindById(id);

        return subscriber != null;
    }

    public void RemoveEntry(Chatter user)
    {
        DeleteKey(user.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DeleteKey(string id)
    {
        if (String.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var col = _db.GetCollection<UserTier>(_collectionPlayers);
        col.Delete(id);
    }

    public bool TryGetEntryValue(Chatter user, out string username) {
        return TryGetValueByKey(user.Id, out username);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool TryGetValueByKey(string id, out string username)
    {
        // The out value is set first so that it is String.Empty on every false return.
        username = String.Empty;

        if (String.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        // Try and find the subscriber for this user in the DB
        var col = _db.GetCollection<UserTier>(_collectionPlayers);
        var subscriber = col.FindById(id);
        if (subscriber == null)
        {
            return false;
        }

        // The stored value is returned as it is, which may be "default" after ResetPlayerName.
        username = subscriber.Value;

        return true;
    }

    public void AddUser(Chatter user)
    {
        AddUserById(user.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddUserById(string id)
    {
        if (String.IsNullOrWhiteSpace(id))
        {
            return;
        }

        // User ids are stored as bare KeyRecord documents in the moderators collection; a record's
        // presence is the only data.
        var col = _db.GetCollection<KeyRecord>(_collectionMods);
        var record = col.FindById(id);
        // An id that is already present is a no-op, so repeated calls keep a single record.
        if (record != null)
        {
            return;
        }

        record = new KeyRecord();
        record.Key = id;

        // A record inserted with the same key between the lookup and this Insert raises a
        // duplicate-key LiteException, which is ignored because the id is then present anyway;
        // other LiteException codes still reach the caller.
        try
        {
            col.Insert(record);
        }
        catch (LiteException ex) when (ex.ErrorCode == LiteException.INDEX_DUPLICATE_KEY)
        {
        }
    }

    public bool HasUser(Chatter sender)
    {
        return HasUserById(sender.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool HasUserById(string userId)
    {
        if (String.IsNullOrWhiteSpace(userId))
        {
            return false;
        }

        var col = _db.GetCollection<KeyRecord>(_collectionMods);
        var subscriber = col.FindById(userId);

        return subscriber != null;
    }

    public void RemoveUser(Chatter user)
    {
        RemoveUserById(user.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RemoveUserById(string id)
    {
        if (String.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var col = _db.GetCollection<KeyRecord>(_collectionMods);
        // Deleting an id that is not stored leaves the collection unchanged.
        col.Delete(id);
    }

    public void EnsureUser(Chatter user)
    {
        EnsureUserById(user.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void EnsureUserById(string userId)
    {
        if (String.IsNullOrWhiteSpace(userId))
        {
            return;
        }

        // Same check-then-insert pattern as AddUserById, but on the bannedUsers collection, which
        // IsUserListedById and UnbanUserById also use.
        var col = _db.GetCollection<KeyRecord>(_collectionBanned);
        var record = col.FindById(userId);
        if (record != null)
        {
            return;
        }

        record = new KeyRecord();
        record.Key = userId;

        try
        {
            col.Insert(record);
        }
        catch (LiteException ex) when (ex.ErrorCode == LiteException.INDEX_DUPLICATE_KEY)
        {
        }
    }

    public bool IsUserListed(Chatter user)
    {
        return IsUserListedById(user.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool IsUserListedById(string userId)
    {
        if (String.IsNullOrWhiteSpace(userId))
        {
            return false;
        }

        var col = _db.GetCollection<KeyRecord>(_collectionBanned);
        var data = col.FindById(userId);

        return data != null;
    }

    public void UnbanUser(Chatter user)
    {
        UnbanUserById(user.Id);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UnbanUserById(string userId)
    {
        if (String.IsNullOrWhiteSpace(userId))
        {
            return;
        }

        var col = _db.GetCollection<KeyRecord>(_collectionBanned);
        col.Delete(userId);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void CreateSpoonHistory(BanRecord data)
    {
        // BanRecord documents go into the "spoons" collection, whose name is written inline rather
        // than as one of the constants above.
        var col = _db.GetCollection<BanRecord>("spoons");

        try
        {
            // As in InsertRedemption, only IndexOutOfRangeException is logged and dropped; the
            // record is then lost.
            col.Insert(data);
        }
        catch (IndexOutOfRangeException)
        {
            Log.Error("Error attempting to insert spoons history.");
        }
    }

    public void LogAuditEvent(Chatter user, Chatter sender, DateTime datetime, string reason)
    {
        // A null user or sender writes no history entry.
        if (user == null || sender == null)
        {
            return;
        }

        // The user's Id, Name and Display are copied into the record, but only the sender's Id is
        // kept.
        var dbData = new BanRecord()
        {
            UserId = user.Id,
            UserLogin = user.Name,
            UserName = user.Display,
            CreatedAt = datetime,
            Reason = reason,
            SenderId = sender.Id
        };

        CreateSpoonHistory(dbData);
    }

    private static string DatabasePath
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get
        {
            // The location is the result of FileArchiver.ToBackupPath for "database".
            return FileArchiver.ToBackupPath("database");
        }
    }

    public void Dispose()
    {
        // Releases the LiteDatabase handle that every method here uses, so no method should be
        // called on this instance afterwards.
        _db.Dispose();
    }
}
