using System;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using Speaker.Enums;

/// <summary>
/// UsageTracker class. Provides database opration for <c>Speaker.bot</c>.
/// </summary>
public class UsageTracker
{
    private LiteDatabase db;
    private const string UsageTable = "usage";

    /// <summary>
    /// Add TTS character count into database.
    /// </summary>
    /// <param name="userId">UserId which you would like to add TTS count.</param>
    /// <param name="session">Audio session that was spoken for the client.</param>
    public void RecordUsage(string userId, AudioSession session)
    {
        InsertUsage(userId, session.VoiceType, session.CharacterCount, session.SsmlCharacterCount);
    }

    /// <summary>
    /// Add TTS character count into database.
    /// </summary>
    /// <param name="userId">UserId which you would like to add TTS count.</param>
    /// <param name="voiceType">Voice type that used by client.</param>
    /// <param name="charCount">Count of non-ssml TTS characters from client</param>
    /// <param name="ssmlCharCount">Count of ssml TTS characters from client</param>
    public void InsertUsage(string userId, VoiceType voiceType, int charCount, int ssmlCharCount)
    {
        var col = db.GetCollection<UsageRecord>(UsageTable);
        var v = new UsageRecord()
        {
            UserId = userId,
            VoiceType = (int)voiceType,
            CharacterCount = charCount,
            SsmlCharacterCount = ssmlCharCount,
        };
        col.Insert(v);
    }

    /// <summary>
    /// File path of tts database
    /// </summary>
    static string DBFilePath
    {
        get => FileArchiver.CombineWithOutput("TTSUsage.db");
    }

    public void Load()
    {
        db = LiteDbHelper.CreateConnection(DBFilePath);
    }

    public void CloseDatabase()
    {
        db.Dispose();
    }

    public class UsageRecord
    {
        [BsonId]
        public ObjectId Id { get; set; }

        [BsonField("userId")]
        public string UserId { get; set; }

        [BsonField("timestamp")]
        public DateTime Timestamp { get; set; } = DateTime.Now;

        [BsonField("voiceType")]
        public int VoiceType { get; set; }

        [BsonField("characterCount")]
        public int CharacterCount { get; set; }

        [BsonField("ssmlCharacterCount")]
        public int SsmlCharacterCount { get; set; }
    }
}
