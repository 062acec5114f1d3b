/*
 * Manages an OAuth session and a socket connection for the speaker app. The constructor starts
 * from built-in connection settings, lets a JSON file in the output folder override them, and then
 * builds the auth client and the socket. ReceiveAsync is the entry point: it loads stored tokens,
 * then refreshes them or runs a full authorization, and only after that opens the socket. Each
 * successful sign-in raises ResponseReceived, whose handler saves the tokens and gives the access
 * token to the socket before the socket connects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Speaker.bot.Models;
using Streamer.bot.Auth;

public class StreamerBotClient
{
	private readonly TokenStore2 _voiceStore;

	private readonly TtsSettings _settings;

	private OAuthTokens _session;

	private ConnectionStateEventArgs _connectionState;

	private readonly AuthApiClient _authClient;

	private readonly StreamerBotSocket _socket;

	private readonly TokenStore2 _tokenStore;

	private bool _manualDisconnect;

	private static DateTime _lastTokenRefresh;

	private readonly List<string> _scopes = new List<string>
	{
		Module.p<string>(1507785347),
		Module.t<string>(2098369534),
		Module.s<string>(1745658260)
	};

	private readonly ClientConfig _config = new ClientConfig
	{
		AuthUrl = Module.r<string>(737190039),
		BaseApiUrl = Module.p<string>(865761599),
		WebSocketEndpoint = Module.r<string>(-1035650821),
		ClientId = Module.q<string>(-948671355),
		Secret = Module.r<string>(41603527)
	};

	public event EventHandler<LogMessage> LogRaised;

	public event EventHandler<OAuthTokens> ResponseReceived;

	public event EventHandler<string> StatusChanged;

	public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

	/// <summary>
	/// Reports only whether the voice store holds a refresh token under KnownGuids.FirstId. No
	/// expiry check happens here.
	/// </summary>
	public bool IsTokenValid
	{
		get
		{
			return _voiceStore.HasRefreshToken(KnownGuids.FirstId);
		}
	}

	/// <summary>
	/// Set to true only after the socket connects in ReceiveAsync, and set to false by
	/// ResetSessionAsync.
	/// </summary>
	public bool IsAuthenticated { get; private set; }

	public StreamerBotClient(TokenStore2 voiceStore, TtsSettings settings)
	{
		_voiceStore = voiceStore;
		_settings = settings;
		// Each key found in the file replaces only that one field, and missing keys keep their
		// defaults. If reading or parsing fails, loaded stays false and every default is kept.
		if (File.Exists(FileArchiver.CombineWithOutput(Module.r<string>(-77150440))))
		{
			TextReader reader = null;
			JObject json = new JObject();
			bool loaded = false;
			try
			{
				reader = new StreamReader(FileArchiver.CombineWithOutput(Module.s<string>(-141541438)));
				json = JObject.Parse(reader.ReadToEnd());
				loaded = true;
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs on both success and failure, so the file handle is released even when
				// parsing throws.
				if (reader != null)
				{
					reader.Close();
				}
			}
			if (loaded)
			{
				JToken value;
				if (json.TryGetValue(Module.q<string>(-988019569), out value))
				{
					_config.AuthUrl = value.ToString();
				}
				if (json.TryGetValue(Module.s<string>(-1077085451), out value))
				{
					_config.BaseApiUrl = value.ToString();
				}
				if (json.TryGetValue(Module.t<string>(898932981), out value))
				{
					_config.WebSocketEndpoint = value.ToString();
				}
				if (json.TryGetValue(Module.r<string>(1302666745), out value))
				{
					_config.ClientId = value.ToString();
				}
				if (json.TryGetValue(Module.t<string>(794918698), out value))
				{
					_config.Secret = value.ToString();
				}
			}
		}
		AuthRequestBody body = new AuthRequestBody();
		body.ProviderId = Module.s<string>(-1369028503);
		body.ProviderName = Module.s<string>(-788606075);
		body.ResponseType = Module.s<string>(1709971240);
		body.ClientId = _config.ClientId;
		body.ClientSecret = _config.Secret;
		body.RedirectUri = Module.p<string>(66256931);
		// The endpoint URLs are built by appending suffixes to AuthUrl once, here. A file override
		// of AuthUrl therefore has to be applied before this point to take effect.
		body.AuthorizationEndpoint = _config.AuthUrl + Module.t<string>(-1752974240);
		body.TokenEndpoint = _config.AuthUrl + Module.p<string>(-397426887);
		body.UserInfoEndpoint = _config.AuthUrl + Module.q<string>(1849059819);
		body.LogoutEndpoint = _config.AuthUrl + Module.r<string>(389396783);
		body.Scopes = _scopes;
		_authClient = new AuthApiClient(body);
		// Because of this self-subscription, every raise of ResponseReceived saves the tokens and
		// updates the socket, and outside subscribers are notified as well.
		ResponseReceived += OnResponseReceived;
		string baseApiUrl = _config.BaseApiUrl;
		Guid instanceId = _settings.InstanceId;
		_socket = new StreamerBotSocket(baseApiUrl, instanceId.ToString(), Application.ProductVersion, EnvironmentHelper.GetOsPlatform().ToString().ToLowerInvariant(), Module.q<string>(-1007693676));
	}

	/// <summary>
	/// Upsert replaces any stored tokens for the fixed id, so a refresh overwrites the previous
	/// pair.
	/// </summary>
	private void OnResponseReceived(object sender, OAuthTokens session)
	{
		_lastTokenRefresh = DateTime.Now;
		_voiceStore.Upsert(KnownGuids.FirstId, session);
		_socket.SetToken(session.AccessToken);
	}

	public void SendMessage(string message)
	{
		_socket.Send(message);
	}

	/// <summary>
	/// Clears both the in-memory session and the stored token. It does not close the socket or
	/// reset IsAuthenticated. Afterwards ReceiveAsync(false) finds no refresh token and returns
	/// false.
	/// </summary>
	public void Disconnect()
	{
		Log.Debug(Module.r<string>(901174425));
		_session = null;
		_voiceStore.DeleteToken(KnownGuids.FirstId);
	}

	/// <summary>
	/// Runs a full interactive authorization. A null result, a FailureException or a
	/// TimeoutException each end in Disconnect and false. Any other exception propagates to the
	/// caller.
	/// </summary>
	public async Task<bool> ConnectAsync()
	{
		try
		{
			_session = await _authClient.AuthorizeAsync(null, true, null);
			if (_session == null)
			{
				Disconnect();
				LogRaised?.Invoke(this, new LogMessage(Module.t<string>(-671408495), Module.q<string>(1868733926), true));
				return false;
			}
			ResponseReceived?.Invoke(this, _session);
			return true;
		}
		catch (FailureException ex)
		{
			LogRaised?.Invoke(this, new LogMessage(Module.s<string>(-788606075), ex.Message, true));
		}
		catch (TimeoutException ex)
		{
			LogRaised?.Invoke(this, new LogMessage(Module.t<string>(-671408495), ex.Message, true));
		}
		Disconnect();
		return false;
	}

	/// <summary>
	/// A ClientException returns false without deleting the stored token, so a later attempt can
	/// retry the refresh. A null result deletes the token.
	/// </summary>
	public async Task<bool> ReconnectAsync()
	{
		OAuthTokens refreshed = null;
		try
		{
			refreshed = await _authClient.RefreshAsync(_session);
		}
		catch (ClientException ex)
		{
			Log.Error(ex, Module.r<string>(-2115792363) + ex.Message);
			LogRaised?.Invoke(this, new LogMessage(Module.q<string>(1688570092), Module.s<string>(1767429129), true));
			return false;
		}
		if (refreshed == null)
		{
			Disconnect();
			LogRaised?.Invoke(this, new LogMessage(Module.q<string>(1688570092), Module.r<string>(-105443569), true));
			return false;
		}
		_session = refreshed;
		ResponseReceived?.Invoke(this, _session);
		return true;
	}

	/// <summary>
	/// Forces the interactive fallback when no refresh token is stored.
	/// </summary>
	public async Task<bool> ConnectWithRetryAsync()
	{
		return await ReceiveAsync(true);
	}

	public async Task<bool> ReceiveAsync(bool force = false)
	{
		_manualDisconnect = false;
		if (!_voiceStore.TryGetToken(KnownGuids.FirstId, out _session))
		{
			_session = new OAuthTokens();
		}
		// Stamps the current config values on the session, including tokens loaded from the store,
		// before any refresh or authorization.
		_session.ClientId = _config.ClientId;
		_session.ClientSecret = _config.Secret;
		if (string.IsNullOrEmpty(_session.RefreshToken))
		{
			// Example: no refresh token and force false returns false at once; nothing is saved
			// and the socket stays untouched.
			if (!force)
			{
				return false;
			}
			Log.Information(Module.t<string>(1627032962));
			if (!await ConnectAsync())
			{
				return false;
			}
		}
		else if (!await ReconnectAsync())
		{
			return false;
		}
		try
		{
			// With ConfigureAwait(false), the code after this await, including the
			// ConnectionStateChanged handlers, may run off the UI thread.
			_connectionState = await _socket.ConnectAsync().ConfigureAwait(false);
		}
		catch (ConnectionException ex)
		{
			Log.Error(ex, Module.p<string>(-1128620600));
			// Clears only the in-memory session. The stored token survives, so the next
			// ReceiveAsync can refresh again.
			await ResetSessionAsync(false);
			return false;
		}
		Log.Information(Module.q<string>(971011627) + _connectionState.Reason + Module.t<string>(1611421785));
		IsAuthenticated = true;
		ConnectionStateChanged?.Invoke(this, _connectionState);
		return true;
	}

	/// <summary>
	/// Synchronous work wrapped in a completed task, and the stored token is not touched.
	/// </summary>
	public Task ResetSessionAsync(bool manual = false)
	{
		_manualDisconnect = manual;
		IsAuthenticated = false;
		_session = null;
		return Task.CompletedTask;
	}

	public async Task<Dictionary<string, ActionEntry>> FetchEntriesAsync()
	{
		return await _socket.GetEntriesAsync(Module.r<string>(1458182486)).ConfigureAwait(false);
	}

	public async Task<ActionEntry> FetchEntryAsync(string id)
	{
		return await _socket.GetEntryAsync(Module.q<string>(-948671355), id).ConfigureAwait(false);
	}

	public async Task<string> RequestTextAsync(string path)
	{
		return await _socket.GetStringAsync(path).ConfigureAwait(false);
	}

	/// <summary>
	/// The JsonProperty names give camelCase keys when this type is serialized. The constructor
	/// reads overrides key by key through JObject instead of deserializing into this type.
	/// </summary>
	internal class ClientConfig
	{
		[JsonProperty("authUrl")]
		public string AuthUrl { get; set; }

		[JsonProperty("baseApiUrl")]
		public string BaseApiUrl { get; set; }

		[JsonProperty("websocketEndpoint")]
		public string WebSocketEndpoint { get; set; }

		[JsonProperty("clientId")]
		public string ClientId { get; set; }

		[JsonProperty("secret")]
		public string Secret { get; set; }
	}
}
