using Newtonsoft.Json;

namespace Acapela.Core
{
    /// <summary>
    /// Defines the <see cref="UserProfile" />
    /// A voice of the Acapela cloud
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// Gets or sets the display name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the ID
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the engine name
        /// </summary>
        [JsonProperty("engine")]
        public string Engine { get; set; }

        /// <summary>
        /// Gets or sets the language that speech is synthesized for
        /// </summary>
        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the locale that speech is synthesized for
        /// </summary>
        [JsonProperty("locale")]
        public string Locale { get; set; }

        /// <summary>
        /// Gets or sets the gender of the voice.
        /// </summary>
        [JsonProperty("gender")]
        public int Gender { get; set; }

        /// <summary>
        /// Gets or sets the voice code
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
