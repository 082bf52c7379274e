using System;

using Amazon;
using Amazon.Polly;
using Amazon.Runtime;

using Google.Cloud.TextToSpeech.V1;
using Google.Protobuf.Collections;

using IBM.Cloud.SDK.Core.Authentication.Iam;
using IBM.Watson.TextToSpeech.v1;
using IBM.Watson.TextToSpeech.v1.Model;

using Microsoft.CognitiveServices.Speech;

using Speaker.Enums;

using CultureInfo = System.Globalization.CultureInfo;
using IVoice = System.Speech.Synthesis.VoiceInfo;

/// <summary>
/// Represents a single voice of a TTS service.
/// </summary>
public class VoiceProfile2
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="systemVoice">A SAPI5 voice.</param>
    public VoiceProfile2(IVoice systemVoice)
    {
        this.VoiceName = systemVoice.Name;
        this.Provider = VoiceType.SAPI5;
        this.Source = systemVoice;
        this.Locale = systemVoice.Culture.Name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="settings">Amazon Polly voice settings.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(PollyVoiceSettings settings)
    {
        this.VoiceName = $"{settings.SelectedVoice.LanguageName} | ({settings.SelectedVoice.Name}) | {settings.VoiceEngine.Value}";
        this.Provider = VoiceType.AmazonPolly;
        this.Source = settings;
        this.Locale = settings.SelectedVoice.LanguageCode.Value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="gcpVoice">A Google Cloud voice.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(Google.Cloud.TextToSpeech.V1.Voice gcpVoice)
    {
        this.VoiceName = $"{gcpVoice.Name} | {gcpVoice.SsmlGender.ToString()}";
        this.Provider = VoiceType.Google;
        this.Source = gcpVoice;
        this.Locale = gcpVoice.LanguageCodes[0];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="watsonVoice">A IBM Watson voice.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(IBM.Watson.TextToSpeech.v1.Model.Voice watsonVoice)
    {
        this.VoiceName = $"{watsonVoice.Name} | {watsonVoice.Gender}";
        this.Provider = VoiceType.Watson;
        this.Source = watsonVoice;
        this.Locale = watsonVoice.Language;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="msftVoice">A Microsoft Azure voice.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(Microsoft.CognitiveServices.Speech.VoiceInfo msftVoice)
    {
        this.VoiceName = $"{msftVoice.Name}".Replace("Microsoft Server Speech Text to Speech Voice ", "");
        this.Provider = VoiceType.MicrosoftAzure;
        this.Source = msftVoice;
        this.Locale = msftVoice.Locale;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="acapelaVoice">An Acapela cloud voice.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(Acapela.Core.UserProfile acapelaVoice)
    {
        this.VoiceName = $"{acapelaVoice.Name} | {acapelaVoice.Gender}";
        this.Provider = VoiceType.AcapelaCloud;
        this.Source = acapelaVoice;
        this.Locale = acapelaVoice.Language;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="cereVoice">A CereProc cloud voice.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(CereVoice cereVoice)
    {
        this.VoiceName = $"{cereVoice.Name} | {cereVoice.Gender} | {cereVoice.Language}";
        this.Provider = VoiceType.CereVoiceCloud;
        this.Source = cereVoice;
        this.Locale = cereVoice.Locale;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="voice">An UberDuck cloud voice.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(UberDuckVoice voice)
    {
        this.VoiceName = $"{voice.Name} | {voice.Category} | {voice.Language}";
        this.Provider = VoiceType.UberDuck;
        this.Source = voice;
        this.Locale = voice.LanguageCode;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VoiceProfile2"/> class.
    /// </summary>
    /// <param name="voice">An TtsMonster cloud voice.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public VoiceProfile2(NamedItem voice)
    {
        this.VoiceName = $"{voice.Name}";
        this.Provider = VoiceType.TtsMonster;
        this.Source = voice;
        this.Locale = "en-US";
    }

    #endregion

    #region Properties

    /// <summary>
    /// Display name of the voice.
    /// </summary>
    public string VoiceName { get; set; }

    /// <summary>
    /// Which service owns the voice.
    /// </summary>
    public VoiceType Provider { get; set; }

    /// <summary>
    /// Internal voice object in <see cref="Provider"/>.
    /// </summary>
    public object Source { get; set; }

    /// <summary>
    /// Locale of the voice.
    /// </summary>
    public string Locale { get; set; }

    public bool IsDefault { get; set; }

    #endregion
    public override string ToString()
    {
        return string.Format("{0} | {1} | IsAi: {2}",
                             this.VoiceName,
                             this.Provider.ToString(),
                             this.IsDefault);
    }
}
