/*
 * UberduckClient calls a speech API with Basic credentials built from a public and a secret key.
 * GetVoices makes two requests: one for the voice list and one for per-voice metadata. It joins
 * them on a "category-name" key, then keeps active voices, optionally filtered by score.
 * SynthesizeSpeechAsync posts a JSON body and returns the response audio as a rewound
 * MemoryStream. Exceptions are logged and rethrown as an ApiException carrying the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;

public class UberduckClient : IDisposable
{
	private readonly string _publicKey;
	private readonly string _secretKey;
	/// <summary>
	/// This is static and read only in the constructor, so a change reaches only clients built
	/// afterwards.
	/// </summary>
	public static string BaseUrl = "https://api.uberduck.ai/";
	private readonly HttpClient _client;
	
	/// <summary>
	/// Constructs a new UberDuck API Client
	/// </summary>
	/// <param name="publicKey">The public key to the UberDuck API</param>
	/// <param name="secretKey">The secret key to the UberDuck API</param>
	public UberduckClient(string publicKey, string secretKey)
	{
		_publicKey = publicKey;
		_secretKey = secretKey;
		_client = new HttpClient();
		// 2 Minute Timeout for hosts that don't timeout properly
		_client.Timeout = TimeSpan.FromMinutes(2);
		_client.BaseAddress = new Uri(BaseUrl);
	}

	~UberduckClient()
	{
		Dispose();
	}

	public void Dispose()
	{
		_client?.Dispose();
	}

	/// <summary>
	/// Gets TTS data for the given text and voice
	/// </summary>
	/// <param name="voice">The voice to speak with</param>
	/// <param name="text">The text to speak</param>
	public async Task<MemoryStream> SynthesizeSpeechAsync(UberDuckVoice voice, string text)
	{
		const string endpoint = "speak";
		try
		{
			var dataAsJObj = new JObject();
			dataAsJObj["category"] = voice.Category;
			dataAsJObj["model"] = voice.ModelId;
			dataAsJObj["name"] = voice.Name;
			dataAsJObj["speech"] = text;
			// The header is rebuilt on every call. For example, keys "k" and "s" give "k:s", which
			// encodes to "azpz".
			var credentials = _publicKey + ":" + _secretKey;
			credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
			var headers = new Dictionary<string, string>();
			headers["Authorization"] = "Basic " + credentials;

			var sw = Stopwatch.StartNew();
			// Send in a POST request.
			var response = await _client.PostResource(endpoint, dataAsJObj, headers, "application/json");
			sw.Stop();

			var timingMessage = $"This request took {sw.Elapsed.TotalMilliseconds} ms";
			Log.Debug(timingMessage);
			Console.WriteLine(timingMessage);

			// A null response and a non-success status both return null. The caller cannot tell
			// them apart.
			if (response == null)
			{
				Log.Error("Uberduck returned no response");
				return null;
			}

			if (response.IsSuccessStatusCode)
			{
				// Return response value.
				MemoryStream audio = new MemoryStream();
				using (Stream stream = await response.Content.ReadAsStreamAsync())
				{
					var buffer = new byte[16 * 1024];
					int read;
					while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						audio.Write(buffer, 0, read);
					}
				}

				audio.Position = 0;
				return audio;
			}

			return null;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Uberduck request failed");
			// Failures thrown inside the try are rewrapped here with only their message.
			throw new ApiException(ex.Message);
		}
	}
	
	/// <summary>
	/// Gets voices.
	/// </summary>
	/// <param name="threshold">Minimum score a voice needs; 0 keeps all active voices</param>
	public async Task<List<UberDuckVoice>> GetVoices(int threshold = 0)
	{
		// The two requests run one after the other, and a failure in either throws ApiException.
		var voices = await FetchVoiceListAsync().ConfigureAwait(false);
		var recordings = await FetchRecordingsAsync().ConfigureAwait(false);

		foreach (var voice in voices)
		{
			// Category "pop" and name "bob" look up "pop-bob". A voice with no match keeps Score 0
			// and null Tags.
			if (recordings.TryGetValue(voice.Category + "-" + voice.Name, out var recording))
			{
				voice.Created = recording.Created;
				voice.LastUpdated = recording.LastUpdated;
				voice.Score = recording.Score;
				voice.Tags = recording.Tags;
			}
		}

		IEnumerable<UberDuckVoice> activeVoices = voices.Where(p => p.IsActive);
		// With threshold 3, scores of 3.0 and 4.5 pass and 2.9 fails. Voices with no recording
		// score 0, so any positive threshold drops them.
		if (threshold > 0)
		{
			activeVoices = activeVoices.Where(p => p.Score >= threshold);
		}

		return activeVoices.ToList();
	}

	private async Task<List<UberDuckVoice>> FetchVoiceListAsync()
	{
		const string endpoint = "voices?language=";
		try
		{
			var response = await _client.GetResource(endpoint, null, "application/json");
			if (response != null)
			{
				if (response.IsSuccessStatusCode)
				{
					var content = await response.ReadAsJsonAsync();
					var voices = content.Value<JArray>();

					List<UberDuckVoice> loadedVoices = new List<UberDuckVoice>();
					foreach (var voice in voices)
					{
						var v = new UberDuckVoice();
						v.DisplayName = voice.Value<string>("display_name");
						v.Architecture = voice.Value<string>("architecture");
						v.Category = voice.Value<string>("category");
						v.Language = voice.Value<string>("language");
						// A missing or empty language counts as "english".
						if (string.IsNullOrEmpty(v.Language))
						{
							v.Language = "english";
						}
						v.LanguageCode = "en";
						v.Name = voice.Value<string>("name");
						v.ModelId = voice.Value<string>("model_id");
						v.IsPrivate = voice.Value<bool>("is_private");
						v.IsActive = voice.Value<bool>("is_active");
						v.IsPrimary = voice.Value<bool>("is_primary");
						v.HasEmotion = voice.Value<bool>("has_emotion");

						// The match ignores case, so "Spanish" gives "es". A language not listed,
						// such as "french", falls back to "en".
						switch (v.Language.ToLowerInvariant())
						{
							case "english":
								v.LanguageCode = "en";
								break;
							case "spanish":
								v.LanguageCode = "es";
								break;
							case "portuguese":
								v.LanguageCode = "pt";
								break;
							case "german":
								v.LanguageCode = "de";
								break;
							default:
								v.LanguageCode = "en";
								break;
						}

						loadedVoices.Add(v);
					}

					return loadedVoices;
				}

				// This exception is caught just below and rethrown with only its message.
				var error = await response.Content.ReadAsStringAsync();
				throw new ApiException(response.StatusCode, error);
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Uberduck request failed");
			throw new ApiException(ex.Message);
		}

		// This is reached only when the response is null, and it returns an empty list.
		return new List<UberDuckVoice>();
	}

	private async Task<Dictionary<string, Recording>> FetchRecordingsAsync()
	{
		const string endpoint = "voices-by-category";
		try
		{
			var response = await _client.GetResource(endpoint, null, "application/json");
			if (response != null)
			{
				if (response.IsSuccessStatusCode)
				{
					var content = await response.ReadAsJsonAsync();
					var recordings = content.Value<JArray>();

					Dictionary<string, Recording> recordingsByKey = new Dictionary<string, Recording>();

					foreach (var recording in recordings)
					{
						var entry = new Recording();
						entry.Category = recording.Value<string>("category");
						entry.VoiceName = recording.Value<string>("voice");
						entry.LastUpdated = recording.Value<long>("last_updated");
						entry.Created = recording.Value<long>("created");
						entry.Score = recording.Value<double>("score");
						// Tags stays null when the "tags" key is absent.
						entry.Tags = recording["tags"]?.ToObject<List<string>>();
						var key = entry.Category + "-" + entry.VoiceName;
						// When two entries share a key, the first one is kept and later ones are
						// skipped.
						if (!recordingsByKey.ContainsKey(key))
						{
							recordingsByKey.Add(key, entry);
						}
					}

					return recordingsByKey;
				}

				var error = await response.Content.ReadAsStringAsync();
				throw new ApiException(response.StatusCode, error);
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Uberduck request failed");
			throw new ApiException(ex.Message);
		}

		// A null response gives an empty map, so no voice receives recording data.
		return new Dictionary<string, Recording>();
	}
}
