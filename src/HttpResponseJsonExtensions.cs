/*
 * Reads HTTP response bodies as Json.NET tokens and defines exceptions for failed calls. The two
 * readers differ: one streams the content and requires a JSON object, the other buffers the whole
 * body and accepts any JSON value. Several exceptions derive from HttpStatusException, which
 * carries an optional status code.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class HttpResponseJsonExtensions
{
    /// <summary>
    /// Streams the body through nested readers, disposed innermost first; the cast throws
    /// InvalidCastException when the top-level value is not an object, e.g. a body of [1,2].
    /// </summary>
    public static async Task<JObject> ReadJsonAsync(this HttpResponseMessage response)
    {
        using (var stream = await response.Content
              .ReadAsStreamAsync().ConfigureAwait(false))
        using (var reader = new StreamReader(stream))
        using (var jsonReader = new JsonTextReader(reader))
        {
            return (JObject)await JToken.ReadFromAsync(jsonReader).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Loads the full body as text before parsing, so arrays and primitives are returned too;
    /// malformed text throws JsonReaderException.
    /// </summary>
    public static async Task<JToken> ReadAsJsonAsync(this HttpResponseMessage response)
    {
        return JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
    }
    private static readonly JsonSerializer Serializer = CreateSerializer();

    internal static JsonSerializer CreateSerializer()
    {
        return new JsonSerializer();
    }
}

public class HttpStatusException : Exception
{
    private readonly System.Net.HttpStatusCode _statusCode;
    public System.Net.HttpStatusCode StatusCode
    {
        get { return _statusCode; }
    }
    /// <summary>
    /// Leaves StatusCode at its default of zero, which is no defined HTTP status.
    /// </summary>
    public HttpStatusException(string message) : base(message) { }
    public HttpStatusException(System.Net.HttpStatusCode statusCode, string message) : base(message)
    {
        _statusCode = statusCode;
    }
}
public class ServiceException : Exception
{
    public ServiceException() { }
    public ServiceException(string message) : base(message) { }
}
public class DataProcessingException : Exception
{
    public DataProcessingException() { }
    public DataProcessingException(string message) : base(message) { }
}
public class OperationFailedException : Exception
{
    public OperationFailedException() { }
    public OperationFailedException(string message) : base(message) { }
}
public class ApiException : HttpStatusException
{
    public ApiException(string message) : base(message) { }
    public ApiException(System.Net.HttpStatusCode statusCode, string message) : base(statusCode, message) { }
}
public class TtsException : HttpStatusException
{
    public TtsException(string message) : base(message) { }
    public TtsException(System.Net.HttpStatusCode statusCode, string message) : base(statusCode, message) { }
}
/// <summary>
/// With only a message constructor, StatusCode is always zero here.
/// </summary>
public class AuthException : HttpStatusException
{
    public AuthException(string message) : base(message) { }
}
public class RequestException : HttpStatusException
{
    public RequestException(string message) : base(message) { }
}
