using System.Collections.Generic;

/// <summary>
/// An entry of the UberDuck voices-by-category list
/// </summary>
public class Recording
{
	public string Category { get; set; }
	public string VoiceName { get; set; }
	public long Created { get; set; }
	public long LastUpdated { get; set; }
	public double Score { get; set; }
	public List<string> Tags { get; set; }
}
