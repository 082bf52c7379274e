/*
 * JSON shape of one voice entry, mapped through Newtonsoft.Json property names, with Locale
 * derived from the two ISO fields.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

public class CereVoice
{
    [JsonProperty("name")]
    public string Name { get; set; }
    
    [JsonProperty("engine")]
    public string Engine { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; }
    
    /// <summary>
    /// Has no setter, so deserialization never fills it. It joins LanguageIso and CountryIso with
    /// an underscore: en and GB give en_GB. A null part becomes empty, so with both missing the
    /// result is just _.
    /// </summary>
    public string Locale
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return LanguageIso + "_" + CountryIso;
        }
    }

    [JsonProperty("gender")]
	public int Gender { get; set; }
	
    [JsonProperty("region")]
	public string Region { get; set; }
	
    [JsonProperty("country")]
	public string Country { get; set; }
	
    [JsonProperty("accent")]
	public string Accent { get; set; }
	
    [JsonProperty("sampleRate")]
	public int SampleRate { get; set; }
	
    [JsonProperty("accentCode")]
	public string AccentCode { get; set; }
	
    [JsonProperty("countryIso")]
	public string CountryIso { get; set; }
	
    [JsonProperty("languageIso")]
	public string LanguageIso { get; set; }
}
