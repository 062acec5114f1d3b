/*
 * Carries one contributor's user ID, user name, display name and test flag as event data. It is
 * either copied from a ContributorUser or left empty for a JSON deserializer to fill through the
 * camelCase keys on each property.
 */
using Newtonsoft.Json;
using System;

public class ContributorEventArgs : EventArgs
{
	private string _userId;

	private string _userName;

	private string _displayName;

	private bool _isTest;

	[JsonProperty("userId")]
	public string UserId
	{
		get
		{
			return _userId;
		}
		set
		{
			_userId = value;
		}
	}

	[JsonProperty("userName")]
	public string UserName
	{
		get
		{
			return _userName;
		}
		set
		{
			_userName = value;
		}
	}

	[JsonProperty("displayName")]
	public string DisplayName
	{
		get
		{
			return _displayName;
		}
		set
		{
			_displayName = value;
		}
	}

	[JsonProperty("isTest")]
	public bool IsTest
	{
		get
		{
			return _isTest;
		}
		set
		{
			_isTest = value;
		}
	}

	public ContributorEventArgs()
	{
	}

	/// <summary>
	/// Copies the four values as they are, and a null user throws NullReferenceException.
	/// </summary>
	public ContributorEventArgs(ContributorUser user)
	{
		UserId = user.UserId;
		UserName = user.Username;
		DisplayName = user.DisplayName;
		IsTest = user.IsTest;
	}
}
