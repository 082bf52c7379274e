/// <summary>
/// Holds volume, rate and pitch settings next to a VoiceProfile2 object, whose VoiceName supplies
/// this profile's name. The three settings are plain stored doubles with no range checks, and each
/// defaults to 1.0 when the constructor is not given a value.
/// </summary>
public class VoiceProfile
{
    private double volume;
    private double rate;
    private double pitch;
    private readonly VoiceProfile2 voice;
    public string Name
    {
        get
        {
            return voice.VoiceName;
        }
    }

    public double Volume
    {
        get
        {
            return volume;
        }
        set
        {
            volume = value;
        }
    }

    public double Rate
    {
        get
        {
            return rate;
        }
        set
        {
            rate = value;
        }
    }

    public double Pitch
    {
        get
        {
            return pitch;
        }
        set
        {
            pitch = value;
        }
    }

    public VoiceProfile(VoiceProfile2 voice, double volume = 1.0, double rate = 1.0, double pitch = 1.0)
    {
        this.voice = voice;
        // Goes through the setters, which store each value exactly as given.
        Volume = volume;
        Rate = rate;
        Pitch = pitch;
    }
}
