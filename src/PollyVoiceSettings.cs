/// <summary>
/// Pairs a chosen Amazon Polly voice with its synthesis engine, turning the engine name string into
/// the SDK's Engine constant when constructed.
/// </summary>
public class PollyVoiceSettings
{
    public Amazon.Polly.Model.Voice SelectedVoice;
    public Amazon.Polly.Engine VoiceEngine;

    public PollyVoiceSettings(Amazon.Polly.Model.Voice voice, string engine)
    {
        SelectedVoice = voice;
        VoiceEngine = ParseEngine(engine);
    }

    internal static Amazon.Polly.Engine ParseEngine(string engine)
    {
        return Amazon.Polly.Engine.FindValue(engine);
    }
}
