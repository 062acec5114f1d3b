/*
 * Keeps a per-user log of voice settings in the LiteDB collection "pastVoices", in a database file
 * opened once by the constructor. RecordVoice builds an entry from a viewer and a preset, while
 * the other insert methods store entries that are already built, either one at a time or in bulk.
 * Dispose closes the shared connection, so no insert should be made after it.
 */
using LiteDB;
using System;

public partial class VoiceHistory : IDisposable
{
	public class VoiceEntry
	{
		[BsonId]
		public ObjectId Id { get; set; }
		[BsonField("userId")]
		public string UserId { get; set; }
		[BsonField("timestamp")]
		public DateTime Timestamp { get; set; } = DateTime.Now;
		[BsonField("voiceName")]
		public string VoiceName { get; set; }
		[BsonField("voiceRate")]
		public double VoiceRate { get; set; }
		[BsonField("voiceVolume")]
		public float VoiceVolume { get; set; }
		[BsonField("voicePitch")]
		public double VoicePitch { get; set; }

		/// <summary>
		/// Maps the stored fields back into a preset, reversing the mapping RecordVoice performs.
		/// </summary>
		public VoicePreset ToSettings()
		{
			return new VoicePreset()
			{
				Name = VoiceName,
				Rate = VoiceRate,
				Volume = VoiceVolume,
				Pitch = VoicePitch,
			};
		}
	}

	private int _state;

	private LiteDatabase db = null;

	const string PastVoicesCollection = "pastVoices";

	static string databasePath => FileArchiver.CombineWithOutput("stats.db");

	public VoiceHistory()
	{
		Load();
	}

	private void Load()
	{
		db = LiteDbHelper.CreateConnection(databasePath);
	}

	public void InsertEntry(VoiceEntry model)
	{
		db.GetCollection<VoiceEntry>(PastVoicesCollection).Insert(model);
	}

	public void RecordVoice(Viewer user, VoicePreset cfg)
	{
		// A null viewer records nothing, but a null cfg is not checked.
		if (user == null) return;

		var collection = db.GetCollection<VoiceEntry>(PastVoicesCollection);

		var doc = new VoiceEntry
		{
			UserId = user.Id,
			VoiceName = cfg.Name,
			VoiceRate = cfg.Rate,
			VoiceVolume = cfg.Volume,
			VoicePitch = cfg.Pitch,
		};

		collection.Insert(doc);
	}

	public void InsertBulk(System.Collections.Generic.List<VoiceEntry> entities)
	{
		// An empty list returns early without opening the collection.
		if (entities.Count == 0) return;

		var collection = db.GetCollection<VoiceEntry>(PastVoicesCollection);

		collection.InsertBulk(entities);
	}

	public void Dispose()
	{
		db.Dispose();
	}
}
