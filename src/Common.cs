using Newtonsoft.Json;

public class Common
{
    /// <summary>
    /// The SSML root that wraps an engine's request.
    /// </summary>
    public const string Header = "<speak>";

    public const string Footer = "</speak>";

    /// <summary>
    /// A user as the PubSub messages carry it (a listener, a redeeming or contributing user). Two
    /// users are the same user when their ids are equal.
    /// </summary>
    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        public override bool Equals(object obj) => obj is User other && other.Id == Id;

        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
    }
}
