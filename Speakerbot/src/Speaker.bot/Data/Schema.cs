/*
 * Declares the LiteDB document shapes for ban entries, reward redemptions, user tiers and bare
 * keys. The BsonField attributes fix the stored field names, which are snake_case in BanRecord and
 * camelCase elsewhere. Renaming a property therefore leaves stored documents readable, while
 * changing an attribute string does not.
 */
using System;
using LiteDB;

public class BanRecord
{
	[BsonId]
	public ObjectId Id { get; set; }

	[BsonField("user_id")]
	public string UserId { get; set; }

	[BsonField("user_login")]
	public string UserLogin { get; set; }

	[BsonField("user_name")]
	public string UserName { get; set; }

	[BsonField("created_at")]
	public DateTime CreatedAt { get; set; }

	[BsonField("reason")]
	public string Reason { get; set; }

	[BsonField("moderator_id")]
	public string ModeratorId { get; set; }
}

public class RedemptionRecord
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
	public string Name { get; set; }

	[BsonField("cost")]
	public int Cost { get; set; }

	[BsonField("redeemedAt")]
	public DateTime RedeemedAt { get; set; } = DateTime.Now;
}

public class UserTier
{
	[BsonId]
	public string UserId { get; set; }

	[BsonField("tier")]
	public string Tier { get; set; }
}

public class KeyRecord
{
	[BsonId]
	public string Key { get; set; }
}
