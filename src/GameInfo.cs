/*
 * Holds a game's id and name, read from the JSON keys id and name.
 */
using Newtonsoft.Json;

public class GameInfo
{
    [JsonProperty("id")]
    public string GameId { get; set; }

    [JsonProperty("name")]
    public string GameName { get; set; }
}
