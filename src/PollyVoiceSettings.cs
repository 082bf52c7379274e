public class PollyVoiceSettings
{
    public Amazon.Polly.Model.Voice SelectedVoice;
    public Amazon.Polly.Engine VoiceEngine;

    public PollyVoiceSettings(Amazon.Polly.Model.Voice v, string s)
    {
        SelectedVoice = v;
        VoiceEngine = ParseEngine(s);
    }

    internal static Amazon.Polly.Engine ParseEngine(string s)
    {
        return Amazon.Polly.Engine.FindValue(s);
    }
}
