using System;

using NAudio.Wave;

using Speaker.Enums;

/// <summary>
/// A single piece of text to be spoken with a given voice.
/// </summary>
public class SpeechItem
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeechItem"/> class.
    /// </summary>
    /// <param name="text">Text to speak.</param>
    /// <param name="isCached">Whether the item is cached.</param>
    /// <param name="voice">Voice to use for this item.</param>
    /// <param name="rate">Rate of this item.</param>
    /// <param name="volume">Volume of this item.</param>
    /// <param name="pitch">Pitch of this item.</param>
    /// <param name="parentId">ID of the parent, if any.</param>
    /// <param name="tag">Any extra data to be stored with this item.</param>
    public SpeechItem(
        string text,
        bool isCached,
        VoiceProfile2 voice,
        double rate = 1,
        float volume = 1,
        double pitch = 1,
        Guid? parentId = null,
        object tag = default)
    {
        this.CreatedUtc = DateTime.UtcNow;
        this.Id = Guid.NewGuid();
        this.ParentId = parentId;
        this.Text = text;
        this.IsCached = isCached;
        this.voice = voice;
        this.Rate = rate;
        this.Volume = volume;
        this.Pitch = pitch;
        this.Tag = tag;
    }

    #endregion

    #region Properties

    /// <summary>
    /// When the item was created.
    /// </summary>
    public DateTime CreatedUtc { get; private set; }

    /// <summary>
    /// The assigned ID of the item.
    /// </summary>
    public Guid Id { get; private set; }

    /// <summary>
    /// ID of the parent, if any.
    /// </summary>
    public Guid? ParentId { get; set; }

    /// <summary>
    /// Text to be spoken.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// SSML of the item.
    /// </summary>
    public string Ssml { get; set; }

    /// <summary>
    /// Whether the item is cached.
    /// </summary>
    public bool IsCached { get; set; }

    /// <summary>
    /// Label the item was given.
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// Voice to be used for the item.
    /// </summary>
    private readonly VoiceProfile2 voice;

    /// <summary>
    /// Name of the voice.
    /// </summary>
    public string VoiceName { get { return this.voice.VoiceName; } }

    /// <summary>
    /// Which service owns the voice.
    /// </summary>
    public VoiceType Provider { get { return this.voice.Provider; } }

    /// <summary>
    /// Internal voice object in <see cref="Provider"/> format.
    /// </summary>
    internal object VoiceSource { get { return this.voice.Source; } }

    public double Rate { get; set; }

    public float Volume { get; set; }

    public double Pitch { get; set; }

    /// <summary>
    /// Extra data stored along with this item.
    /// </summary>
    public object Tag { get; set; }

    internal bool IsPrepared { get; set; }

    public int Priority { get; set; }

    public int Retries { get; set; }

    public WaveFormat AudioFormat { get; set; }

    public byte[] AudioData { get; set; }

    #endregion
    public override string ToString()
    {
        return string.Format("{0}{1} | {2} | {3}V | {4}R | {5}P | {6}",
                             string.IsNullOrEmpty(this.Label) ? "" : $"{this.Label} | ",
                             this.VoiceName,
                             this.Provider.ToString(),
                             this.Rate,
                             this.Volume,
                             this.Pitch,
                             this.IsCached ? "SSml" : "");
    }
}
