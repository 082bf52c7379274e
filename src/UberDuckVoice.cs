using System.Collections.Generic;

/// <summary>
/// A voice of the UberDuck API, with the dates of its recording merged in
/// </summary>
public class UberDuckVoice
{
	public string Category { get; set; }
	public string ModelId { get; set; }
	public string Name { get; set; }
	public string DisplayName { get; set; }
	public string Architecture { get; set; }
	public string Language { get; set; }
	public string LanguageCode { get; set; }
	public bool IsPrivate { get; set; }
	public bool IsActive { get; set; }
	public bool IsPrimary { get; set; }
	public bool HasEmotion { get; set; }
	public long Created { get; set; }
	public long LastUpdated { get; set; }
	public double Score { get; set; }
	public List<string> Tags { get; set; }
}
