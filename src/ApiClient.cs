using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

// Client of the token service at ConnectionOptions.BaseUrl: POST token asks for a new token, POST refresh trades a
// refresh token for a new one. Both answer {"access_token", "refresh_token", "expires_in"}.
public class ApiClient
{
	private readonly ConnectionOptions options;

	private readonly HttpClient client = new HttpClient();

	public ApiClient(ConnectionOptions options)
	{
		this.options = options;
		client.BaseAddress = new Uri(options.BaseUrl);
		client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", options.ClientName + "/" + options.UserAgent);
		client.DefaultRequestHeaders.TryAddWithoutValidation("Origin", options.Origin);
	}

	// Scopes null asks for the options' scopes; offline asks for a refresh token too. Null when the answer holds no
	// token; ApiException when the service refuses or can't be reached, TimeoutException past the timeout.
	public async Task<OAuthToken> RequestTokenAsync(List<string> scopes, bool offline, TimeSpan? timeout)
	{
		JObject body = new JObject();
		body["client"] = options.ClientName;
		body["scopes"] = new JArray(scopes ?? options.Scopes ?? new List<string>());
		body["offline"] = offline;
		body["protocol"] = options.Protocol;
		body["platform"] = options.Platform;
		HttpResponseMessage response;
		using (CancellationTokenSource cancellation = new CancellationTokenSource(timeout ?? Timeout.InfiniteTimeSpan))
		{
			try
			{
				response = await client.PostAsync("token", Content(body), cancellation.Token);
			}
			catch (HttpRequestException ex)
			{
				throw new ApiException(ex.Message);
			}
			catch (TaskCanceledException ex)
			{
				throw new TimeoutException("The token service did not answer in time", ex);
			}
		}

		using (response)
		{
			string text = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode)
			{
				throw new ApiException(response.StatusCode, text);
			}

			return ParseToken(text);
		}
	}

	// Null when the token holds no refresh token or the service refuses it; TransportException when the service
	// can't be reached.
	public async Task<OAuthToken> RefreshTokenAsync(OAuthToken token)
	{
		if (string.IsNullOrEmpty(token?.RefreshToken))
		{
			return null;
		}

		JObject body = new JObject();
		body["refresh_token"] = token.RefreshToken;
		HttpResponseMessage response;
		try
		{
			response = await client.PostAsync("refresh", Content(body));
		}
		catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
		{
			throw new TransportException(ex.Message, ex);
		}

		using (response)
		{
			string text = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode)
			{
				Log.Warning("Token refresh refused: " + (int)response.StatusCode + " " + text);
				return null;
			}

			OAuthToken renewed = ParseToken(text);
			if (renewed != null && renewed.RefreshToken == null)
			{
				renewed.RefreshToken = token.RefreshToken;
			}

			return renewed;
		}
	}

	private static StringContent Content(JObject body)
	{
		return new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
	}

	private static OAuthToken ParseToken(string text)
	{
		try
		{
			OAuthToken token = JsonConvert.DeserializeObject<OAuthToken>(text);
			return string.IsNullOrEmpty(token?.AccessToken) ? null : token;
		}
		catch (JsonException)
		{
			return null;
		}
	}
}

public class ConnectionOptions
{
	public string ClientName { get; set; }

	public string AccessToken { get; set; }

	public string RefreshToken { get; set; }

	public string BaseUrl { get; set; } = "http://localhost:8113/";

	public string UserAgent { get; set; }

	public string Protocol { get; set; }

	public string Origin { get; set; }

	public string Platform { get; set; }

	public List<string> Scopes { get; set; }
}

public class OAuthToken
{
	private readonly DateTimeOffset issuedAt = DateTimeOffset.Now;

	[JsonProperty("access_token")]
	public string AccessToken { get; set; }

	[JsonProperty("refresh_token")]
	public string RefreshToken { get; set; }

	// Seconds from the moment the token was made.
	[JsonProperty("expires_in")]
	public long ExpiresIn { get; set; }

	[JsonIgnore]
	public string AccessTokenText => AccessToken;

	[JsonIgnore]
	public string TokenString => AccessToken;

	[JsonIgnore]
	public DateTimeOffset ExpiresAt => issuedAt.AddSeconds(ExpiresIn);
}

// The token service could not be reached.
public class TransportException : Exception
{
	public TransportException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
