/*
 * Logs text-to-speech usage rows into a LiteDB collection named usage. RecordUsage pulls the
 * engine id and the plain and SSML character counts from the event data and passes them to
 * InsertUsage, which builds one record per call and inserts it. CloseDatabase disposes the shared
 * database handle, and nothing here reopens it, so it belongs after the last insert.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using LiteDB;

public class UsageRecorder
{
	private LiteDatabase _db;

	private const string CollectionUsage = "usage";

	public UsageRecorder() { }

	public void RecordUsage(string userId, DataEventArgs engine)
	{
		InsertUsage(userId, engine.GetEngineId(), engine.GetCharacterCount(), engine.GetSsmlCharacterCount());
	}

	[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Used for anonymous type performance")]
	public void InsertUsage(string userId, string engineId, int characters, int ssmlCharacters)
	{
		var collection = _db.GetCollection<UsageRecord>(CollectionUsage);
		var newRecord = new UsageRecord
		{
			UserId = userId,
			EngineId = engineId,
			CharacterCount = characters,
			SsmlCharacterCount = ssmlCharacters
		};
		collection.Insert(newRecord);
	}

	public void CloseDatabase()
	{
		_db.Dispose();
	}

	public class UsageRecord
	{
		[BsonId]
		public ObjectId Id { get; set; }

		[BsonField("userId")]
		public string UserId { get; set; }

		[BsonField("timestamp")]
		public DateTime Timestamp { get; set; } = DateTime.Now;

		[BsonField("engineId")]
		public string EngineId { get; set; }

		[BsonField("characterCount")]
		public int CharacterCount { get; set; }

		[BsonField("ssmlCharacterCount")]
		public int SsmlCharacterCount { get; set; }
	}
}
