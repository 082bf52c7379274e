/*
 * Talks to a remote text-to-speech service over one shared HttpClient and sends the constructor's
 * API key and token in every request body. DownloadAudioAsync posts a voice and text, checks the
 * reply, then fetches audio from a URL in that reply and returns it in memory. GetVoicesAsync
 * turns a returned array into NamedItem objects. Both log failures and raise TtsException, but
 * some failure paths return null or an empty list instead.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

public class TtsClient
{
  private readonly string _apiKey;
  private readonly string _token;
  private const string S3BaseUrlString = "https://wutface.tts.monster/";
  private const string BaseUrlString = "https://us-central1-tts-monster.cloudfunctions.net/generateTTS";
  private readonly HttpClient _httpClient;

  public TtsClient(string apiKey, string token)
  {
    this._apiKey = apiKey;
    this._token = token;
    // Every request of this instance shares this client, and the two-minute timeout applies to
    // each request separately, not to a whole method call.
    this._httpClient = new HttpClient();
    this._httpClient.Timeout = TimeSpan.FromMinutes(2.0);
  }

  ~TtsClient()
  {
    this.ReleaseResources();
  }

  public void ReleaseResources()
  {
    this._httpClient?.Dispose();
  }

  public async Task<MemoryStream> DownloadAudioAsync(NamedItem voice, string textInput)
  {
    try
    {
      JObject data = new JObject();
      data[Module.s<string>(-105978339)] = this._apiKey;
      data[Module.q<string>(-1088217837)] = this._token;
      data[Module.p<string>(-1853165493)] = true;
      // The voice name and the text are joined with a fixed separator, so the service receives
      // them as a single field.
      data[Module.o<string>(-2071963066)] = voice.Name + Module.q<string>(-184676265) + textInput;
      JObject options = new JObject();
      options[Module.p<string>(-2071216393)] = Module.o<string>(951547641);
      data[Module.q<string>(1396521486)] = options;
      JObject request = new JObject();
      request[Module.q<string>(-1769018845)] = data;

      Stopwatch stopwatch = Stopwatch.StartNew();
      HttpResponseMessage response = await HttpRequestSender.SendAsync(this._httpClient, Module.q<string>(-1317248059), request, null, Module.r<string>(-1474362011));
      stopwatch.Stop();
      Log.Debug(string.Format(Module.s<string>(2046143029), stopwatch.Elapsed.TotalMilliseconds));
      Console.WriteLine(string.Format(Module.r<string>(720425804), stopwatch.Elapsed.TotalMilliseconds));

      // A null response, a non-success status, a status field other than 200 and a missing result
      // field all return null rather than throwing, so callers must check for null.
      if (response == null)
      {
        Log.Error(Module.p<string>(835599412));
        return null;
      }
      if (!response.IsSuccessStatusCode)
        return null;

      JObject json = (JObject) await JsonResponseReader.GetJObject(response);
      int status = json.Value<int>(Module.s<string>(937780022));
      if (status != 200)
      {
        Log.Error(string.Format(Module.q<string>(-2004338725), status));
        return null;
      }

      JToken result;
      if (!json.TryGetValue(Module.s<string>(-1408317001), out result))
        return null;

      // The cast throws if the result field is not a JSON object, and the catch below turns that
      // into a TtsException.
      string mp3Url = ((JObject) result).Value<string>(Module.p<string>(806420053));
      HttpResponseMessage audioResponse = await HttpRequestSender.SendAsync(this._httpClient, mp3Url, null, Module.s<string>(1011660108));
      if (!audioResponse.IsSuccessStatusCode)
        return null;

      // Copies the body in 16 KB chunks, then rewinds to position 0 so the caller reads from the
      // start; the caller owns the returned stream.
      MemoryStream audio = new MemoryStream();
      using (Stream stream = await audioResponse.Content.ReadAsStreamAsync())
      {
        byte[] buffer = new byte[16384];
        int count;
        while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
          audio.Write(buffer, 0, count);
      }
      audio.Position = 0;
      return audio;
    }
    catch (Exception ex)
    {
      Log.Error(ex, Module.s<string>(198817445));
      // Only the message is carried over; the original exception is logged here but not attached.
      throw new TtsException(ex.Message);
    }
  }

  public async Task<List<NamedItem>> GetVoicesAsync()
  {
    JObject request = new JObject();
    request[Module.r<string>(-991010844)] = this._apiKey;
    request[Module.o<string>(1267891265)] = this._token;
    try
    {
      HttpResponseMessage response = await HttpRequestSender.SendAsync(this._httpClient, Module.p<string>(1627956921), request, null, Module.p<string>(50933889)).ConfigureAwait(false);
      if (response != null)
      {
        // Unlike DownloadAudioAsync, a failed HTTP status here throws, carrying the status code
        // and the response body.
        if (!response.IsSuccessStatusCode)
        {
          string message = await response.Content.ReadAsStringAsync();
          throw new TtsException(response.StatusCode, message);
        }
        JObject json = (JObject) await JsonResponseReader.GetJObject(response);
        JToken result;
        JToken voices;
        if (json.TryGetValue(Module.s<string>(429733143), out result)
            && ((JObject) result).TryGetValue(Module.o<string>(-1880940473), out voices))
        {
          List<NamedItem> list = new List<NamedItem>();
          // Each element becomes one NamedItem whose Name is its string value; a voices field that
          // is not an array throws and is wrapped below.
          foreach (JToken current in (JArray) voices)
          {
            NamedItem namedItem = new NamedItem();
            namedItem.Name = current.Value<string>();
            list.Add(namedItem);
          }
          return list;
        }
      }
    }
    catch (Exception ex)
    {
      Log.Error(ex, Module.r<string>(1707747132));
      throw ex as TtsException ?? new TtsException(ex.Message);
    }
    // A null response, or a reply without the result or voices field, yields an empty list rather
    // than an error.
    return new List<NamedItem>();
  }
}
