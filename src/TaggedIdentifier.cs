using System;

/// <summary>
/// An audio device as the monitor lists it: its name, its GUID (what VoicePlayer matches a device by) and whether
/// it is active.
/// </summary>
public class TaggedIdentifier
{
  public string Label { get; set; }

  public Guid? Identifier { get; set; }

  public bool IsSuffixSuppressed { get; set; }
}
