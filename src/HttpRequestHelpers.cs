/*
 * Wraps HttpClient so that every helper funnels into SendRequestAsync. That method builds one
 * request, adds optional headers and an Accept value, and returns the raw response, or null when
 * no response arrived. The other classes are thin overloads that choose POST with a JSON or string
 * body, or GET with none. Callers must check for null and for the status code themselves.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

public static class HttpClientExtensions
{
    /// <summary>
    /// Sends a request and returns the response whatever its status. A request that cannot reach the server
    /// (connection refused, timeout) is logged and gives null; a request that cannot be formed throws.
    /// </summary>
    internal static async Task<HttpResponseMessage> SendRequestAsync(HttpClient client, HttpMethod method, string url,
        HttpContent content, Dictionary<string, string> headers, string accept)
    {
        // Disposing the request after sending also disposes its content, so a content object
        // passed in cannot be reused for another call.
        using (var request = new HttpRequestMessage(method, url) { Content = content })
        {
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // TryAddWithoutValidation skips format checks, but a content header such as
                    // Content-Type is refused on request headers and dropped without an error.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (!string.IsNullOrEmpty(accept))
            {
                // This is added after the custom headers, so if headers already held an Accept
                // entry, this value is appended to it.
                request.Headers.TryAddWithoutValidation("Accept", accept);
            }
            try
            {
                return await client.SendAsync(request).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // Only transport errors and cancellations, including HttpClient timeouts, become
                // null; any other exception, such as one from an invalid URL, propagates.
                Log.Error(ex, "{Method} {Url} got no response", method, url);
                return null;
            }
        }
    }

    internal static HttpContent JsonContent(JObject body)
    {
        // The body is serialized without indentation as UTF-8 with content type application/json;
        // a null body throws here.
        return new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
    }

    public static Task<HttpResponseMessage> SendPostAsync(HttpClient client, string url, JObject data, string mediaType)
    {
        // mediaType becomes the Accept header, not the content type of the body.
        return SendRequestAsync(client, HttpMethod.Post, url, JsonContent(data), null, mediaType);
    }

    public static Task<HttpResponseMessage> SendGetAsync(HttpClient client, string url, string mediaType)
    {
        return SendRequestAsync(client, HttpMethod.Get, url, null, null, mediaType);
    }

    public static Task<HttpResponseMessage> PostResource(this HttpClient client, string url, JObject data,
        Dictionary<string, string> headers, string mediaType)
    {
        return SendRequestAsync(client, HttpMethod.Post, url, JsonContent(data), headers, mediaType);
    }

    public static Task<HttpResponseMessage> GetResource(this HttpClient client, string url,
        Dictionary<string, string> headers, string mediaType)
    {
        return SendRequestAsync(client, HttpMethod.Get, url, null, headers, mediaType);
    }
}

public static class HttpPostHelper
{
    public static Task<HttpResponseMessage> SendAsync(HttpClient client, string url, Dictionary<string, string> headers,
        string method)
    {
        // The method name is used as given, so any verb can be sent; a null or empty name throws
        // before the request is built.
        return HttpClientExtensions.SendRequestAsync(client, new HttpMethod(method), url, null, headers, null);
    }

    public static Task<HttpResponseMessage> PostContentAsync(HttpClient client, string url, string content,
        string contentType, string accept)
    {
        // Unlike the JSON helpers, this sends the string as it is, under the caller's content
        // type.
        return HttpClientExtensions.SendRequestAsync(client, HttpMethod.Post, url,
            new StringContent(content, Encoding.UTF8, contentType), null, accept);
    }
}

public static class HttpRequestSender
{
    public static Task<HttpResponseMessage> SendAsync(HttpClient client, string url, JObject body,
        Dictionary<string, string> headers, string mediaType)
    {
        // The overload with a body posts it as JSON, and the one without a body issues a GET.
        return client.PostResource(url, body, headers, mediaType);
    }

    public static Task<HttpResponseMessage> SendAsync(HttpClient client, string url,
        Dictionary<string, string> headers, string mediaType)
    {
        return client.GetResource(url, headers, mediaType);
    }
}

public static class JsonResponseReader
{
    public static Task<JToken> GetJObject(HttpResponseMessage response)
    {
        return response.ReadAsJsonAsync();
    }
}
