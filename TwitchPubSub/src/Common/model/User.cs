/*
 * Models a user read from JSON fields id, login and display_name, whose equality and hash rest
 * only on Id.
 */
using System;
using Newtonsoft.Json;

public class User : IEquatable<User>
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("login")]
    public string Name { get; set; }

    [JsonProperty("display_name")]
    public string Display { get; set; }

    public override bool Equals(object b)
    { return Equals(b as User); }

    public bool Equals(User other)
    {
        if (other == null)
            return false;

        if (ReferenceEquals(this, other))
            return true;
        // Runtime types must match exactly, so a subclass instance never equals a User with the
        // same Id.
        if (GetType() != other.GetType())
            return false;

        // Names are ignored: any two Users with equal Id strings are equal.
        return (Id == other.Id);
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public override string ToString()
    {
        return Display;
    }

    public static bool operator ==(User b, User a)
    {
        // A null left operand is handled here because Equals cannot be called on it.
        if (b is null)
        {
            if (a is null)
                return true;

            return false;
        }

        return b.Equals(a);
    }

    public static bool operator !=(User b, User a)
    {
        return !(b == a);
    }
}
