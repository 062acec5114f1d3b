/*
 * Holds an access and refresh token pair with its expiry, stored in LiteDB with Id as the document
 * key.
 */
using System;
using LiteDB;

public class AuthToken
{
    [BsonId]
    public Guid Id { get; set; }
        
    [BsonField("accessToken")]
    public string AccessToken { get; set; }
        
    [BsonField("refreshToken")]
    public string RefreshToken { get; set; }
        
    [BsonField("expiresIn")]
    public long ExpiresIn { get; set; }
        
}
