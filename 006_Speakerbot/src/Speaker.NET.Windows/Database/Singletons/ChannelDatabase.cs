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

    private LiteDatabase _DBConnection;

    private const string RewardRedemptionTable = "rewardRedemptions";
    private const string SubscriberTable = "subscribers";
    private const string VipTable = "vips";
    private const string ModTable        = "moderators";
    private const string BannedUsersTable = "bannedUsers";

    public ChannelDatabase()
    {
        Load();
    }

    #region Rewards
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRedemption(ExportedViewer redemption)
    {
        var collection = _DBConnection.GetCollection<ExportedViewer>(RewardRedemptionTable, BsonAutoId.ObjectId);

        try
        {
            collection.Insert(redemption);
        }
        catch (IndexOutOfRangeException)
        {
            Log.Error(string.Format("Problem inserting reward redemption {0} {1} {2} {3} {4}", redemption.Id, redemption.UserName, redemption.Twitch_Id, redemption.Name, redemption.Viewers));
        }
    }

    public void RecordRedemption(Viewer reward, string name, string twitch_id, string display, int viewers)
    {
        if (reward is null)
        {
            return;
        }
        var RewardRedemption = new ExportedViewer{
            Id = reward.Id,
            UserName = name,
            Twitch_Id = twitch_id,
            Name = display,
            Viewers = viewers
        };
        AddRedemption(RewardRedemption);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRedemptions(List<ExportedViewer> redemptions)
    {
        if (redemptions.Count is 0)
        {
            return;
        }

        _DBConnection.GetCollection<ExportedViewer>(RewardRedemptionTable, BsonAutoId.ObjectId)
                     .InsertBulk(redemptions, 5000);
    }

    #endregion


    public long GetUserPointsUsed(Viewer everythingReward)
    {
        if(everythingReward is null)
        {
            return 0;
        }
        return GetChannelPointsUsed(everythingReward.Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<string> GetTopRewardNames(int count)
    {
        return _DBConnection
               .GetCollection<ExportedViewer>(RewardRedemptionTable, BsonAutoId.ObjectId)
               .Query()
               .GroupBy("Name")
               .Select("@key.Name")
               .ToDocuments()
               .OrderByDescending(x => x["Count"])
               .Select(x => x["@key.Name"].AsString)
               .Take(count).ToList();
    }

    public void SetUserValue(Viewer human, string value)
    {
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

        var collection = _DBConnection.GetCollection<KeyValueEntry>(SubscriberTable, BsonAutoId.ObjectId);

        var newO = new KeyValueEntry();
        newO.Twitch_Id = id;
        newO.Channel  = channel;
        collection.Upsert(newO);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearStoredValue(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        var collection = _DBConnection.GetCollection<KeyValueEntry>(SubscriberTable, BsonAutoId.ObjectId);
        var newO                  = new KeyValueEntry();
        newO.Twitch_Id = id;
        newO.Channel  = "deletedKey";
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

        var collection = _DBConnection.GetCollection<KeyValueEntry>(SubscriberTable, BsonAutoId.ObjectId);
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

        var collection = _DBConnection.GetCollection<KeyValueEntry>(SubscriberTable, BsonAutoId.ObjectId);


        collection.Delete(id);
    }

    public bool TryGetStoredValue(Viewer human, out string value)
    {
        return TryGetStoredValueForKey(human.Id, out value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetStoredValueForKey(string id, out string value)
    {
        value = string.Empty;

        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        var collection = _DBConnection.GetCollection<KeyValueEntry>(SubscriberTable, BsonAutoId.ObjectId);
        var result     = collection.FindById(id);
        if (result is not null)
        {
            value = result.Channel;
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

        var collection = _DBConnection.GetCollection<UserFlag>(SubscriberTable, BsonAutoId.ObjectId);

        var @new = collection.FindById(id);

        if (@new is null)
        {
            @new         = new UserFlag();
            @new.Twitch_Id = id;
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

        var collection = _DBConnection.GetCollection<UserFlag>(SubscriberTable, BsonAutoId.ObjectId);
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

        var collection = _DBConnection.GetCollection<UserFlag>(SubscriberTable, BsonAutoId.ObjectId);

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

        var collection = _DBConnection.GetCollection<UserFlag>(VipTable, BsonAutoId.ObjectId);

        var newO = collection.FindById(id);

        if (newO is null)
        {
            newO = new UserFlag();
            newO.Twitch_Id = id;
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

        var collection = _DBConnection.GetCollection<UserFlag>(VipTable, BsonAutoId.ObjectId);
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

        var collection = _DBConnection.GetCollection<UserFlag>(VipTable, BsonAutoId.ObjectId);

        collection.Delete(id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddSubscriptionRecord(SubscriptionRecord record)
    {
        var collection = _DBConnection.GetCollection<SubscriptionRecord>(SubscriptionTable, BsonAutoId.ObjectId);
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
        if (viewer is null)
        {
            return;
        }

        if (next is null)
        {
            return;
        }

        SubscriptionRecord record = new()
        {
            UserId = viewer.Id,
            UserName = viewer.Name,
            UserDisplay = viewer.Display,
            Timestamp = timestamp,
            Detail = name,
            RelatedUserId = next.Id
        };
        AddSubscriptionRecord(record);
    }

    #region Setup

    private static string BasePath => ArchiveTasks.ResolveInputPath("data.db");

    #endregion

    public void Dispose()
    {
        _DBConnection.Dispose();
    }
}
