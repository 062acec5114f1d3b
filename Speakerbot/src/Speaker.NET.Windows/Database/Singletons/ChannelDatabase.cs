/*
 * Stores per-viewer channel data in one LiteDB file: reward redemptions, one string value per user
 * id, presence flags kept in two key collections, and ban records. The constructor opens a single
 * connection through Load, every method reaches its collection through that shared connection, and
 * Dispose closes it, so calls are valid only between construction and disposal. Many public
 * methods come in pairs: a Viewer overload passes the viewer's Id to an id-based method, which
 * returns early, or returns false, on a null, empty or whitespace id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using LiteDB;
using Serilog;

public partial class ChannelDatabase : IDisposable
{
    private int lastShrinkTransCount;

    /// <summary>
    /// Opened once by Load and used by every query in the class; released in Dispose.
    /// </summary>
    private LiteDatabase _DBConnection;

    private const string RewardRedemptionTable = "rewardRedemptions";
    private const string SubscriberTable = "subscribers";
    private const string VipTable = "vips";
    private const string ModTable        = "moderators";
    private const string BannedUsersTable = "bannedUsers";
    /// <summary>
    /// Ban records are written to the collection named by this constant.
    /// </summary>
    private const string SubscriptionTable = "banHistory";

    public ChannelDatabase()
    {
        Load();
    }

    #region Rewards
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRedemption(RedemptionRecord redemption)
    {
        // With BsonAutoId.ObjectId, LiteDB generates an ObjectId for a record whose id is not set
        // on insert.
        var collection = _DBConnection.GetCollection<RedemptionRecord>(RewardRedemptionTable, BsonAutoId.ObjectId);

        try
        {
            collection.Insert(redemption);
        }
        catch (IndexOutOfRangeException)
        {
            Log.Error(string.Format("Problem inserting reward redemption {0} {1} {2} {3} {4}", redemption.UserId, redemption.RedemptionId, redemption.RewardId, redemption.Name, redemption.Cost));
        }
    }

    /// <summary>
    /// A null reward stores nothing. Otherwise reward.Id becomes UserId, name becomes RedemptionId,
    /// twitch_id becomes RewardId, display becomes Name and viewers becomes Cost.
    /// </summary>
    public void RecordRedemption(Viewer reward, string name, string twitch_id, string display, int viewers)
    {
        if (reward is null)
        {
            return;
        }
        var RewardRedemption = new RedemptionRecord{
            UserId = reward.Id,
            RedemptionId = name,
            RewardId = twitch_id,
            Name = display,
            Cost = viewers
        };
        AddRedemption(RewardRedemption);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRedemptions(List<RedemptionRecord> redemptions)
    {
        // An empty list returns without touching the database; a null list throws here when Count
        // is read.
        if (redemptions.Count is 0)
        {
            return;
        }

        // Records are inserted in batches of up to 5000, so 12,000 records go in as 5000, 5000 and
        // 2000.
        _DBConnection.GetCollection<RedemptionRecord>(RewardRedemptionTable, BsonAutoId.ObjectId)
                     .InsertBulk(redemptions, 5000);
    }

    #endregion


    public long GetUserPointsUsed(Viewer everythingReward)
    {
        // A null viewer yields 0 without running a query.
        if(everythingReward is null)
        {
            return 0;
        }
        return GetChannelPointsUsed(everythingReward.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<string> GetTopRewardNames(int count)
    {
        // Grouping and counting run inside LiteDB, but ordering and Take run in memory over the
        // returned documents. For example, names A×3 and B×5 with count 1 give ["B"]. A count of 0
        // or less gives an empty list.
        return _DBConnection
               .GetCollection<RedemptionRecord>(RewardRedemptionTable, BsonAutoId.ObjectId)
               .Query()
               .GroupBy("Name")
               .Select("{ Name: @key, Count: COUNT(*) }")
               .ToDocuments()
               .OrderByDescending(x => x["Count"])
               .Select(x => x["Name"].AsString)
               .Take(count).ToList();
    }

    public void SetUserValue(Viewer human, string value)
    {
        // A null human throws here when Id is read, as do the other Viewer overloads except the
        // ones that check for null.
        UpsertStoredValue(human.Id, value);
    }


    #region Stored Values

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpsertStoredValue(string id, string channel)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        // Upsert replaces any record already stored under the same key, so a second call for an id
        // overwrites the earlier value.
        var collection = _DBConnection.GetCollection<UserTier>(SubscriberTable, BsonAutoId.ObjectId);

        var newO = new UserTier();
        newO.UserId = id;
        newO.Tier  = channel;
        collection.Upsert(newO);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearStoredValue(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var collection = _DBConnection.GetCollection<UserTier>(SubscriberTable, BsonAutoId.ObjectId);
        var newO                  = new UserTier();
        newO.UserId = id;
        newO.Tier  = "deletedKey";
    }

    public bool HasStoredValue(Viewer human)
    {
        return HasStoredValueForKey(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasStoredValueForKey(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        var collection = _DBConnection.GetCollection<UserTier>(SubscriberTable, BsonAutoId.ObjectId);
        // True when a record exists for the id, whatever value it holds.
        return collection.FindById(id) is not null;
    }
    #endregion

    public void RemoveStoredValue(Viewer human)
    {
        RemoveStoredValueForKey(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveStoredValueForKey(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var collection = _DBConnection.GetCollection<UserTier>(SubscriberTable, BsonAutoId.ObjectId);


        // The result of Delete is discarded, so removing an id that is not stored has no visible
        // effect.
        collection.Delete(id);
    }

    public bool TryGetStoredValue(Viewer human, out string value)
    {
        return TryGetStoredValueForKey(human.Id, out value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetStoredValueForKey(string id, out string value)
    {
        // Set before any return, so a false result always leaves value empty.
        value = string.Empty;

        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        var collection = _DBConnection.GetCollection<UserTier>(SubscriberTable, BsonAutoId.ObjectId);
        var result     = collection.FindById(id);
        if (result is not null)
        {
            value = result.Tier;
            return true;
        }

        return false;
    }

    public void EnsureUserFlag(Viewer human)
    {
        EnsureUserFlagForId(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnsureUserFlagForId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        // EnsureUserFlagForId, HasSubscriberFlagForId and RemoveSubscriberFlagForId all use the
        // ModTable collection.
        var collection = _DBConnection.GetCollection<KeyRecord>(ModTable, BsonAutoId.ObjectId);

        // The lookup comes first so an existing key is left as it is, and an insert happens only
        // when the key is absent.
        var @new = collection.FindById(id);

        if (@new is null)
        {
            @new         = new KeyRecord();
            @new.Key = id;
            try
            {
                collection.Insert(@new);
            }
            catch (LiteException l) when (l.ErrorCode is 110)
            {
            }
        }
    }

    public bool HasSubscriberFlag(Viewer human)
    {
        return HasSubscriberFlagForId(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasSubscriberFlagForId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        var collection = _DBConnection.GetCollection<KeyRecord>(ModTable, BsonAutoId.ObjectId);
        return collection.FindById(id) is not null;
    }

    public void RemoveSubscriberFlag(Viewer human)
    {
        RemoveSubscriberFlagForId(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveSubscriberFlagForId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var collection = _DBConnection.GetCollection<KeyRecord>(ModTable, BsonAutoId.ObjectId);

        collection.Delete(id);
    }

    public void AddVipFlag(Viewer human)
    {
        AddVipFlagForId(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddVipFlagForId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        // Same find-then-insert pattern as EnsureUserFlagForId, applied to the VipTable
        // collection.
        var collection = _DBConnection.GetCollection<KeyRecord>(VipTable, BsonAutoId.ObjectId);

        var newO = collection.FindById(id);

        if (newO is null)
        {
            newO = new KeyRecord();
            newO.Key = id;
            try
            {
                collection.Insert(newO);
            }
            catch (LiteException l) when (l.ErrorCode is 110)
            {
            }
        }
    }

    public bool HasVipFlag(Viewer human)
    {
        return HasVipFlagForId(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasVipFlagForId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        var collection = _DBConnection.GetCollection<KeyRecord>(VipTable, BsonAutoId.ObjectId);
        return collection.FindById(id) is not null;
    }

    public void RemoveVipFlag(Viewer human)
    {
        RemoveVipFlagForId(human.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveVipFlagForId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var collection = _DBConnection.GetCollection<KeyRecord>(VipTable, BsonAutoId.ObjectId);

        collection.Delete(id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddBanRecord(BanRecord record)
    {
        var collection = _DBConnection.GetCollection<BanRecord>(SubscriptionTable, BsonAutoId.ObjectId);
        try
        {
            collection.Insert(record);
        }
        catch (IndexOutOfRangeException)
        {
            Log.Error("Primary Key must not be null, pretty please report this to the devs on github.");
        }
    }

    public void RecordSubscription(Viewer viewer, Viewer next, DateTime timestamp, string name)
    {
        // Both viewers are required; if either is null, nothing is recorded.
        if (viewer is null)
        {
            return;
        }

        if (next is null)
        {
            return;
        }

        // viewer supplies the id, login and display name, next supplies ModeratorId, and name is
        // stored as Reason.
        BanRecord record = new()
        {
            UserId = viewer.Id,
            UserLogin = viewer.Name,
            UserName = viewer.Display,
            CreatedAt = timestamp,
            Reason = name,
            ModeratorId = next.Id
        };
        AddBanRecord(record);
    }

    #region Setup

    /// <summary>
    /// The path is resolved through FileArchiver each time it is read.
    /// </summary>
    private static string BasePath => FileArchiver.CombineWithOutput("data.db");

    private void Load()
    {
        _DBConnection = LiteDbHelper.CreateConnection(BasePath);
    }

    #endregion

    private long GetChannelPointsUsed(string userId)
    {
        // Each Cost is widened to long before summing, so two costs of 2,000,000,000 total
        // 4,000,000,000 instead of overflowing int. A user with no redemptions gives 0.
        return _DBConnection.GetCollection<RedemptionRecord>(RewardRedemptionTable, BsonAutoId.ObjectId)
                            .Find(x => x.UserId == userId)
                            .Sum(x => (long)x.Cost);
    }

    public void Dispose()
    {
        // After this the shared connection is closed, and no other method should be called on the
        // instance.
        _DBConnection.Dispose();
    }
}
