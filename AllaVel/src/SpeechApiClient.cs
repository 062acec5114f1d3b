/*
 * Wraps an HTTP text-to-speech service. LoginAsync turns a username and password into a Base64
 * credential and trades it for an access token, which becomes the default Authorization header of
 * the shared HttpClient. It then starts a one-shot timer that gets a fresh token and re-arms
 * itself. GetVoicesAsync and SynthesizeAsync send through that same client, so they only carry a
 * token after a successful login. Errors are logged and mostly rethrown as ApiStateException or
 * HttpStatusException, but LogoutAsync swallows them and SynthesizeAsync returns null on a failed
 * status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json.Linq;
using Serilog;

public class SpeechApiClient : IDisposable
{
	/// <summary>
	/// The environment variable overrides the default. The value is only read by the constructor,
	/// so changing it later leaves existing instances on the old address.
	/// </summary>
	public static string BaseUrl { get; set; } = Environment.GetEnvironmentVariable("ALLAVEL_TTS_ENDPOINT") ?? "https://api.cerevoice.com/v2/";

	private readonly HttpClient _httpClient;

	private readonly Timer _refreshTimer;

	private const int RefreshIntervalMs = 60000;

	private string _credentials;

	private string _accessToken;

	private string _refreshToken;

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public SpeechApiClient()
	{
		_httpClient = new HttpClient();
		_httpClient.BaseAddress = new Uri(BaseUrl);
		_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		// The Host header is copied from the base address authority, which includes the port when
		// it is not the scheme default.
		_httpClient.DefaultRequestHeaders.Host = _httpClient.BaseAddress.Authority;
		_refreshTimer = new Timer();
		// With AutoReset off, the timer fires once per Start, so every handler run has to call
		// Start again to keep refreshing.
		_refreshTimer.AutoReset = false;
	}

	~SpeechApiClient()
	{
		Dispose();
	}

	/// <summary>
	/// Disposing releases the HttpClient only; the timer is left as it is.
	/// </summary>
	public void Dispose()
	{
		_httpClient?.Dispose();
	}

	public async Task<bool> LoginAsync(string username, string password)
	{
		// The credential is kept on the instance so each timer refresh can reuse it without the
		// password.
		_credentials = Convert.ToBase64String(Encoding.GetEncoding(Module.q<string>(-790374412)).GetBytes(username + Module.s<string>(-1813446875) + password));
		// If no token is obtained, the timer is never started. An ApiStateException from
		// AcquireTokenAsync passes straight through to the caller.
		if (!await AcquireTokenAsync())
		{
			return false;
		}
		_refreshTimer.Interval = RefreshIntervalMs;
		_refreshTimer.Elapsed += OnRefreshTimerElapsed;
		_refreshTimer.Start();
		return true;
	}

	public async Task<bool> AcquireTokenAsync()
	{
		string url = Module.q<string>(-1405798026);
		try
		{
			Dictionary<string, string> headers = new Dictionary<string, string>
			{
				{ Module.r<string>(-1098439077), Module.q<string>(735186621) + _credentials }
			};
			// The only extra header carries the stored credential behind a fixed prefix.
			HttpResponseMessage response = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, url, headers, Module.q<string>(1094890436));
			if (response == null)
			{
				return false;
			}
			if (response.IsSuccessStatusCode)
			{
				JObject json = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
				// A success status without the expected key counts as failure. The method returns
				// false rather than throwing.
				if (!json.ContainsKey(Module.p<string>(-501131378)))
				{
					return false;
				}
				// Both tokens are trimmed before the access token is put into the Authorization
				// header used by every later request.
				_accessToken = json.Value<string>(Module.q<string>(1710314050)).Trim();
				_refreshToken = json.Value<string>(Module.s<string>(699115039)).Trim();
				_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Module.p<string>(1996946953), _accessToken);
				return true;
			}
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				JObject error = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
				throw new ApiStateException(error.Value<string>(Module.q<string>(-1982227634)));
			}
			string body = await response.Content.ReadAsStringAsync();
			throw new HttpStatusException(response.StatusCode, body);
		}
		catch (Exception ex)
		{
			// Every exception is logged and rewrapped here as ApiStateException with only its
			// message, including the HttpStatusException thrown just above.
			Log.Error(ex, Module.p<string>(-592172201));
			throw new ApiStateException(ex.Message);
		}
	}

	/// <summary>
	/// Every path shown re-arms the timer. TimeSpan.FromMinutes(1).TotalMilliseconds is 60000, the
	/// same as RefreshIntervalMs, so retries and normal refreshes use one cadence.
	/// </summary>
	private async void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
	{
		Log.Debug(Module.p<string>(1720614761));
		try
		{
			if (await AcquireTokenAsync())
			{
				_refreshTimer.Interval = RefreshIntervalMs;
				_refreshTimer.Start();
			}
			else
			{
				_refreshTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
				_refreshTimer.Start();
			}
		}
		catch (HttpStatusException ex)
		{
			Log.Error(ex, Module.p<string>(1659920879));
			_refreshTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
			_refreshTimer.Start();
		}
		catch (ApiStateException ex2)
		{
			Log.Error(ex2, Module.p<string>(1659920879));
			_refreshTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
			_refreshTimer.Start();
		}
	}

	public async Task LogoutAsync()
	{
		string url = Module.q<string>(-699388398);
		try
		{
			// The timer is unhooked and stopped before the request, so no refresh can overwrite
			// tokens during or after logout.
			_refreshTimer.Elapsed -= OnRefreshTimerElapsed;
			_refreshTimer.Stop();
			HttpResponseMessage response = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, url, null, Module.q<string>(-1930235626));
			if (response == null)
			{
				return;
			}
			if (response.IsSuccessStatusCode)
			{
				return;
			}
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				JObject error = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
				throw new ApiException(error.Value<string>(Module.q<string>(-1982227634)));
			}
			string body = await response.Content.ReadAsStringAsync();
			throw new HttpStatusException(response.StatusCode, body);
		}
		catch (Exception ex)
		{
			// Failures are only logged, and the Authorization header is left in place.
			Log.Error(ex, Module.s<string>(995568380));
		}
	}

	public async Task<List<AllaVelVoice>> GetVoicesAsync()
	{
		string url = Module.p<string>(-1536137095);
		try
		{
			HttpResponseMessage response = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, url, null, Module.q<string>(1684318046));
			if (response != null)
			{
				if (!response.IsSuccessStatusCode)
				{
					string body = await response.Content.ReadAsStringAsync();
					throw new HttpStatusException(response.StatusCode, body);
				}
				JObject json = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
				if (json.ContainsKey(Module.q<string>(1376606239)))
				{
					JArray voiceArray = json.Value<JArray>(Module.p<string>(-1536137095));
					List<AllaVelVoice> voices = new List<AllaVelVoice>();
					foreach (JToken token in voiceArray)
					{
						AllaVelVoice voice = new AllaVelVoice();
						voice.Name = token.Value<string>(Module.s<string>(-946040493));
						// IsCustom is 1 whenever the field differs from the fixed comparison
						// value, including when the field is absent.
						voice.IsCustom = token.Value<string>(Module.o<string>(-1741253625)) != Module.r<string>(-129787750) ? 1 : 0;
						voice.Language = token.Value<string>(Module.q<string>(813174633));
						voice.DisplayName = token.Value<string>(Module.o<string>(-1597241810));
						voice.Id = token.Value<string>(Module.s<string>(516115239));
						voice.Accent = token.Value<string>(Module.o<string>(305177809));
						voice.AudioFormat = token.Value<string>(Module.o<string>(-2087369868));
						voice.Region = token.Value<string>(Module.q<string>(184753017));
						voice.Age = token.Value<string>(Module.s<string>(-808790643));
						voice.Gender = token.Value<string>(Module.p<string>(1599226997));
						// When sample rates arrive as an array, the last entry wins, so [8000,
						// 16000, 22050] gives 22050. An empty array makes Last throw, and that
						// ends up in the catch below.
						if (token[Module.o<string>(-1193032954)].Type == JTokenType.Array)
						{
							IEnumerable<int> sampleRates = token[Module.r<string>(570501686)].Children().Values<int>();
							voice.SampleRate = sampleRates.Last();
						}
						else
						{
							voice.SampleRate = token.Value<int>(Module.o<string>(-1193032954));
						}
						voices.Add(voice);
					}
					return voices;
				}
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, Module.o<string>(1343526538));
			// The status code of a non-success response is lost here, because only the message is
			// carried into the new exception.
			throw new HttpStatusException(ex.Message);
		}
		// This is reached when the response is null or lacks the voice key, giving an empty list
		// rather than an error.
		return new List<AllaVelVoice>();
	}

	public async Task<MemoryStream> SynthesizeAsync(AllaVelVoice voice, string text)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add(Module.r<string>(1224058078), voice.Id);
		parameters.Add(Module.p<string>(-1111279921), voice.Name);
		parameters.Add(Module.q<string>(-712386400), Module.o<string>(-1478617149));
		parameters.Add(Module.q<string>(-1609525817), voice.SampleRate.ToString());
		parameters.Add(Module.r<string>(-1389583), voice.AudioFormat);
		// The voice fields and a fixed value are encoded as the query string, and the text itself
		// goes in the POST body.
		string url = Module.q<string>(1185876450) + parameters.ToQueryString();
		try
		{
			HttpResponseMessage response = await HttpClientExtensions.PostStringAsync(_httpClient, url, text, Module.p<string>(1781308643), Module.o<string>(-700465461));
			if (!response.IsSuccessStatusCode)
			{
				// A failed status gives null instead of an exception, so callers must check for
				// it.
				return null;
			}
			// The response is copied in 16 KB chunks. Each Write moves the position forward, so
			// the returned stream sits at its end and must be rewound before reading.
			MemoryStream audio = new MemoryStream();
			using (Stream stream = await response.Content.ReadAsStreamAsync())
			{
				byte[] buffer = new byte[16384];
				int read;
				while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
				{
					audio.Write(buffer, 0, read);
				}
			}
			return audio;
		}
		catch (Exception ex)
		{
			Log.Error(ex, Module.p<string>(-167315027));
			throw new HttpStatusException(ex.Message);
		}
	}
}
