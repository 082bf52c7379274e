using System;
using Newtonsoft.Json;

public class CountdownEventArgs : EventArgs
{
    /// <summary>
    /// The length of the countdown.
    /// </summary>
    [JsonProperty("length")]
    public int Length { get; set; }

    /// <summary>
    /// Is the broadcast scheduled.
    /// </summary>
    [JsonProperty("scheduled")]
    public bool Scheduled { get; set; }

    public CountdownEventArgs()
    {
    }

    public CountdownEventArgs(LocationMessageData countdown)
    {
        Length = countdown.EventLength;
        Scheduled = countdown.Scheduled;
    }
}
