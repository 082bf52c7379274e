/// <summary>
/// Holds playback mute and pause flags and a level as plain get/set properties with no validation,
/// so Level accepts any int, including negatives, and mute and pause can be set independently.
/// </summary>
public class PlaybackState
{
    private bool isMuted;

    private bool isPaused;

    private int level;

    public bool IsMuted
    {
        get
        {
            return isMuted;
        }
        set
        {
            isMuted = value;
        }
    }

    public bool IsPaused
    {
        get
        {
            return isPaused;
        }
        set
        {
            isPaused = value;
        }
    }

    public int Level
    {
        get
        {
            return level;
        }
        set
        {
            level = value;
        }
    }
}
