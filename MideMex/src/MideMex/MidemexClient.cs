/*
 * Wraps a speech service over HTTP. The constructor fixes one HttpClient on BaseUrl.
 * SynthesizeSpeechAsync posts a voice and text and buffers the returned audio in memory.
 * ListVoicesAsync fetches the voice catalogue and maps each entry to a VoiceModel with a derived
 * locale. Only the synthesis call builds an authorization header from the key and secret, and both
 * calls log failures and rethrow them as MideMexException.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

public class MidemexClient : IDisposable
{
	private readonly string _apiKey;
	private readonly string _apiSecret;
	/// <summary>
	/// The environment variable takes precedence over the built-in address. The constructor copies
	/// this value into BaseAddress, so a later assignment only affects clients constructed
	/// afterwards.
	/// </summary>
	public static string BaseUrl { get; set; } = Environment.GetEnvironmentVariable("MIDEMEX_TTS_ENDPOINT") ?? "https://api.midemex.ai/";
	private readonly HttpClient _httpClient;

	public MidemexClient(string apiKey, string apiSecret)
	{
		_apiKey = apiKey;
		_apiSecret = apiSecret;
		this._httpClient = new HttpClient();
		// The limit applies to every request through this client, so a call running past two
		// minutes fails and surfaces as MideMexException through the catch blocks.
		this._httpClient.Timeout = TimeSpan.FromMinutes(2.0);
		this._httpClient.BaseAddress = new Uri(BaseUrl);
	}

	~MidemexClient()
	{
		Dispose();
	}

	public async Task<MemoryStream> SynthesizeSpeechAsync(VoiceModel voice, string text)
	{
		MemoryStream result;
		try
		{
			string path = Module.s<string>(-672493597);
			JObject jObject = new JObject();
			jObject[Module.p<string>(-745429934)] = voice.ModelId;
			jObject[Module.o<string>(1037779584)] = voice.VoiceModelUuid;
			jObject[Module.o<string>(-274745536)] = voice.Name;
			jObject[Module.q<string>(-1254386652)] = text;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The header value is a fixed prefix followed by the Base64 of the UTF-8 bytes of key,
			// separator and secret, joined in that order.
			string credentials = _apiKey + Module.q<string>(-10485457) + _apiSecret;
			credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
			dictionary[Module.q<string>(-1137012879)] = Module.p<string>(-578833316) + credentials;
			// Only the POST round trip is timed, not the body copy below, and the result goes to
			// both the debug log and the console.
			Stopwatch sw = Stopwatch.StartNew();
			HttpResponseMessage httpResponseMessage = await HttpClientExtensions.PostJsonAsync(_httpClient, path, jObject, dictionary, Module.r<string>(-1888033363));
			sw.Stop();
			Log.Debug(string.Format(Module.p<string>(-1121001522), sw.Elapsed.TotalMilliseconds));
			Console.WriteLine(string.Format(Module.o<string>(498786253), sw.Elapsed.TotalMilliseconds));
			// Null and non-success responses both yield null rather than an exception, so callers
			// must check the result; only thrown exceptions reach the catch.
			if (httpResponseMessage == null)
			{
				Log.Error(Module.s<string>(212092779));
				result = null;
			}
			else if (httpResponseMessage.IsSuccessStatusCode)
			{
				MemoryStream memoryStream = new MemoryStream();
				using (Stream stream = await httpResponseMessage.Content.ReadAsStreamAsync())
				{
					byte[] buffer = new byte[16384];
					int bytesRead;
					while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						memoryStream.Write(buffer, 0, bytesRead);
					}
				}
				// Write leaves the stream's position at its end, so a caller must seek to 0 before
				// reading the audio.
				result = memoryStream;
			}
			else
			{
				result = null;
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, Module.p<string>(-640942449));
			// Only the message is kept; the original exception type and stack are not carried into
			// the new MideMexException.
			throw new MideMexException(ex.Message);
		}
		return result;
	}

	public async Task<List<VoiceModel>> ListVoicesAsync()
	{
		// ToList copies the fetched list, so the caller gets its own List instance.
		return (await FetchVoicesAsync().ConfigureAwait(false)).ToList();
	}

	private async Task<List<VoiceModel>> FetchVoicesAsync()
	{
		List<VoiceModel> result;
		try
		{
			string path = Module.q<string>(474529072);
			HttpResponseMessage httpResponseMessage = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, path, null, Module.s<string>(1853300947));
			if (httpResponseMessage == null)
			{
				// A null response gives an empty list, whereas a non-success status throws.
				result = new List<VoiceModel>();
			}
			else if (!httpResponseMessage.IsSuccessStatusCode)
			{
				string body = await httpResponseMessage.Content.ReadAsStringAsync();
				// This throw sits inside the try, so the catch below logs it and rethrows a new
				// MideMexException built from its message alone.
				throw new MideMexException(httpResponseMessage.StatusCode, body);
			}
			else
			{
				JArray value = (await JsonResponseExtensions.ReadJsonAsync(httpResponseMessage)).Value<JArray>();
				List<VoiceModel> list = new List<VoiceModel>();
				using (IEnumerator<JToken> enumerator = value.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						JToken jToken = enumerator.Current;
						VoiceModel voice = new VoiceModel();
						voice.ModelId = jToken.Value<string>(Module.o<string>(1777805879));
						voice.DisplayName = jToken.Value<string>(Module.p<string>(-2038741316));
						voice.VoiceModelUuid = jToken.Value<string>(Module.s<string>(-1096150383));
						voice.Name = jToken.Value<string>(Module.s<string>(-524647496));
						voice.Category = jToken.Value<string>(Module.r<string>(-797669425));
						voice.Language = jToken.Value<string>(Module.q<string>(-730247532));
						voice.Controls = jToken.Value<bool>(Module.s<string>(-1778226567));
						voice.IsPrivate = jToken.Value<bool>(Module.p<string>(2047251010));
						voice.IsActive = jToken.Value<bool>(Module.s<string>(820868470));
						voice.IsPrimary = jToken.Value<bool>(Module.r<string>(639461402));
						// Missing or empty languages get a default before lowercasing, so
						// ToLowerInvariant never runs on null.
						if (string.IsNullOrEmpty(voice.Language))
						{
							voice.Language = Module.o<string>(-285914034);
						}
						// The lowercased language is compared against four fixed values in turn,
						// and any other language falls through to the final locale.
						string item = voice.Language.ToLowerInvariant();
						if (string.Equals(item, Module.q<string>(318030708)))
						{
							voice.Locale = Module.q<string>(748401209);
						}
						else if (string.Equals(item, Module.q<string>(1561931903)))
						{
							voice.Locale = Module.s<string>(581085474);
						}
						else if (string.Equals(item, Module.r<string>(-2036647744)))
						{
							voice.Locale = Module.p<string>(-98774243);
						}
						else if (string.Equals(item, Module.r<string>(-1574116844)))
						{
							voice.Locale = Module.o<string>(-891918353);
						}
						else
						{
							voice.Locale = Module.s<string>(-1206723680);
						}
						list.Add(voice);
					}
				}
				result = list;
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, Module.o<string>(-185397552));
			throw new MideMexException(ex.Message);
		}
		return result;
	}

	public void Dispose()
	{
		this._httpClient?.Dispose();
	}
}
