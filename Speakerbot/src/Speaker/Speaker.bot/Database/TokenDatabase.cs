/*
 * Stores OAuth token sets in a LiteDB collection, one document per Guid id. Open creates the store
 * and connects to a database file in the output folder, and Dispose closes that connection.
 * TryGetToken copies a stored document into an OAuthTokens model, and Upsert writes a model back
 * by inserting or updating. SaveToken and UpdateAccessToken build their models and pass them to
 * Upsert.
 */
using LiteDB;
using System;
using Speaker.bot.Models;

public static class KnownGuids
{
	public static Guid FirstId = Guid.Parse("d0265441-9c99-41d7-856a-b0e53d4f2100");
	public static Guid SecondId = Guid.Parse("a7c1939a-b2f9-975d-99c7-318a09b43111");
	public static Guid ThirdId = Guid.Parse("f94cd166-20d6-6efc-0e09-9b2ad29c221b");
	public static Guid FourthId = Guid.Parse("6efc3c99-0e24-4225-a473-8e2735aa65cb");
}

/// <summary>
/// Stored shape of one token set; the BsonField names fix the stored field names, so renaming these
/// properties leaves existing data readable.
/// </summary>
public class TokenDocument
{
	[BsonId]
	public Guid Id { get; set; }
	[BsonField("accessToken")]
	public string AccessToken { get; set; }
	[BsonField("refreshToken")]
	public string RefreshToken  { get; set; }
	[BsonField("expiresIn")]
	public long ExpiresIn { get; set; }
}

public partial class TokenStore2 : IDisposable
{
	private LiteDatabase _db;

	const string COLLECTION = "accesstokens";

	private static string databasePath => FileArchiver.CombineWithOutput("speaker.db");

	public TokenStore2()
	{
	}

	/// <summary>
	/// Use Open, not the constructor: until InternalLoad runs, _db is null, so TryGetToken returns
	/// false and Upsert does nothing.
	/// </summary>
	public static TokenStore2 Open()
	{
		var store = new TokenStore2();
		store.InternalLoad();
		return store;
	}

	private void InternalLoad()
	{
		_db = LiteDbHelper.CreateConnection(databasePath);
	}

	public void Dispose()
	{
		_db?.Dispose();
	}

	#region AccessToken
	public bool HasRefreshToken(Guid id)
	{
		var table = _db.GetCollection<TokenDocument>(COLLECTION).FindById(id);

		if (table is null) return false;

		return !string.IsNullOrEmpty(table.RefreshToken);
	}

	public bool TryGetToken(Guid id, out OAuthTokens auth)
	{
		auth = null;

		if (_db is null) return false;

		var table = _db.GetCollection<TokenDocument>(COLLECTION).FindById(id);

		if(table is null)
		{
			return false;
		}

		var model = new OAuthTokens();

		model.AccessToken = table.AccessToken;
		model.RefreshToken = table.RefreshToken;
		model.ExpiresIn = table.ExpiresIn;

		auth = model;

		return true;
	}

	public void Upsert(Guid id, OAuthTokens auth)
	{
		if (_db is null) return;

		var table = _db.GetCollection<TokenDocument>(COLLECTION);

		var model = table.FindById(id);

		// A missing id inserts a new document; an existing one has all three fields overwritten
		// and is saved in place with Update.
		if(model is null)
		{
			// new value
			table.Insert(new TokenDocument
			{
				Id = id,
				AccessToken = auth.AccessToken,
				RefreshToken = auth.RefreshToken,
				ExpiresIn = auth.ExpiresIn,
			});
		}
		else
		{
			model.AccessToken = auth.AccessToken;
			model.RefreshToken = auth.RefreshToken;
			model.ExpiresIn = auth.ExpiresIn;

			table.Update(model);
		}
	}
	#endregion

	#region RefreshToken
	public void SaveToken(Guid id, string accessToken, string refreshToken, long expiresIn)
	{
		var model = new OAuthTokens();

		model.AccessToken = accessToken;
		model.RefreshToken = refreshToken;
		model.ExpiresIn = expiresIn;

		Upsert(id, model);
	}
	#endregion

	public void UpdateAccessToken(Guid id, string accessToken)
	{
		// Reading first keeps the stored refresh token and expiry, so only the access token
		// changes; an unknown id starts from a fresh OAuthTokens instead.
		if (!TryGetToken(id, out var model)) model = new OAuthTokens();

		model.AccessToken = accessToken;

		Upsert(id, model);
	}

	public bool DeleteToken(Guid id)
	{
		var table = _db.GetCollection<TokenDocument>(COLLECTION);

		// Returns true only when a document with this id existed and was removed.
		return table.Delete(id);
	}
}
