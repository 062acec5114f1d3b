/*
 * Fixed GUID values plus a LiteDB document that stores an access token, refresh token and expiry
 * under camelCase field names.
 */
using System;
using LiteDB;

public static class KnownGuids
{
    public static Guid PrimaryGuid = Guid.Parse("56beb3f6-1a31-445a-af40-e4caf723b772");
    public static Guid SecondaryGuid = Guid.Parse("fe10cd38-3607-4003-a106-3db22dbdd91d");
    public static Guid TertiaryGuid = Guid.Parse("58bd4ce8-99b1-4039-8e56-c6105b57b2f0");

    public static Guid QuaternaryGuid = Guid.Parse("2b37d9fe-7681-499e-84e4-64db0c7c9f88");
}

public class StoredToken
{
    /// <summary>
    /// Id is mapped as the LiteDB document key, so saving a token with an existing Id replaces that
    /// record rather than adding another.
    /// </summary>
    [BsonId]
    public Guid Id { get; set; }

    [BsonField("accessToken")]
    public string AccessToken { get; set; }

    [BsonField("refreshToken")]
    public string RefreshToken { get; set; }

    [BsonField("expiresIn")]
    public long ExpiresIn { get; set; }
}
