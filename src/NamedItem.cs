/*
 * Holds a name that Json.NET maps to the JSON property "name".
 */
using Newtonsoft.Json;

public class NamedItem
{
    [JsonProperty("name")]
    public string Name { get; set; }
}
