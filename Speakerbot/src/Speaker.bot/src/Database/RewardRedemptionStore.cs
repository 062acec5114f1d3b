using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using LiteDB;

/// <summary>
/// RewardRedemptionStore class. Provides database opration for <c>Speaker.bot</c>.
/// </summary>
public partial class RewardRedemptionStore : IDisposable
{
    private LiteDatabase db;
    private const string RedemptionTable = "rewardRedemptions";

    public RewardRedemptionStore()
    {
        Load();
    }

    /// <summary>
    /// Add record into redeem database.
    /// </summary>
    /// <param name="redemption">Redemption that you would like to insert.</param>
    public void AddRedemption(RewardRedemption redemption)
    {
        var col = db.GetCollection<RewardRedemption>(RedemptionTable);
        col.Insert(redemption);
    }

    /// <summary>
    /// Add record into redeem database.
    /// </summary>
    /// <param name="viewer">Viewer who redeemed the reward</param>
    /// <param name="redemptionId">Twitch redemptionId</param>
    /// <param name="rewardId">Twitch rewardId</param>
    /// <param name="name">Twitch Redemption Name</param>
    /// <param name="cost">Twitch Redemption Point Cost</param>
    public void RecordRedemption(Viewer viewer, string redemptionId, string rewardId, string name, int cost)
    {
        if (viewer is null) return;

        var col = db.GetCollection<RewardRedemption>(RedemptionTable);
        var v = new RewardRedemption()
        {
            UserId = viewer.Id,
            RedemptionId = redemptionId,
            RewardId = rewardId,
            RewardName = name,
            Cost = cost,
        };
        col.Insert(v);
    }

    /// <summary>
    /// Add record into redeem database.
    /// </summary>
    /// <param name="list">List of <b>RewardRedemption</b> that you would like to insert.</param>
    public void AddRedemptions(List<RewardRedemption> list)
    {
        if (list.Count == 0) return;
        var col = db.GetCollection<RewardRedemption>(RedemptionTable);
        col.InsertBulk(list);
    }

    /// <summary>
    /// File path of redeem database
    /// </summary>
    static string DBFilePath
    {
        get => FileArchiver.CombineWithOutput("PointRedeem.db");
    }

    private void Load()
    {
        db = LiteDbHelper.CreateConnection(DBFilePath);
    }

    public void Dispose()
    {
        db.Dispose();
    }

    public class RewardRedemption
    {
        [BsonId]
        public ObjectId Id { get; set; }

        [BsonField("userId")]
        public string UserId { get; set; }

        [BsonField("redemptionId")]
        public string RedemptionId { get; set; }

        [BsonField("rewardId")]
        public string RewardId { get; set; }

        [BsonField("name")]
        public string RewardName { get; set; }

        [BsonField("cost")]
        public int Cost { get; set; }

        [BsonField("redeemedAt")]
        public DateTime RedeemedAt { get; set; } = DateTime.Now;
    }
}
