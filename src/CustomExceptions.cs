/*
 * Defines exceptions for speech failures: one keeps the failing voice in a settable property and
 * puts it in its message, one passes a caller message through unchanged, and one appends fixed
 * text to a service name.
 */
using System;
using System.Runtime.CompilerServices;
using Speaker.Enums;

public class UnknownVoiceException : Exception
{
    private VoiceType voice;

    public VoiceType Voice
    {
        get
        {
            return voice;
        }
        set
        {
            voice = value;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public UnknownVoiceException(VoiceType voice) : base(String.Format(Module.r<string>(1582210307), voice))
    {
        // Voice is set after the base constructor runs, so catch blocks can read which value
        // failed.
        Voice = voice;
    }
}
public class SpeakerException : Exception
{
    public SpeakerException(String message) : base(message) { }
}
public class VoiceException : Exception
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public VoiceException(string voiceService) : base(voiceService + Module.q<string>(-627012564)) { }
}
