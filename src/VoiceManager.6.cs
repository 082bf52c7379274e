using System;
using System.Threading.Tasks;
using Serilog;
using Speaker.Enums;

public partial class VoiceManager
{
    public async Task<bool> ConnectAzureAsync(string apiKey, string region)
    {
        if (voiceInfos.ContainsKey(VoiceType.MicrosoftAzure))
        {
            throw new UnknownVoiceException(VoiceType.MicrosoftAzure);
        }

        AzureSpeaker azureSpeechClient = new AzureSpeaker(apiKey, region);
        azureSpeechClient.VoiceChanged += OnSpeakingStarted;
        azureSpeechClient.VoiceStopped += OnSpeakingStopped;
        voiceInfos.Add(VoiceType.MicrosoftAzure, azureSpeechClient);

        try
        {
            await LoadVoiceProfilesAsync();
        }
        catch (Exception exception)
        {
            Log.Error(exception, Module.s<string>(-863330079));
            voiceInfos.Remove(VoiceType.MicrosoftAzure);
            azureSpeechClient.VoiceChanged -= OnSpeakingStarted;
            azureSpeechClient.VoiceStopped -= OnSpeakingStopped;
            return false;
        }

        return true;
    }

    public async Task<bool> ConnectTtsMonsterAsync(string apiKey, string apiSecret)
    {
        if (voiceInfos.ContainsKey(VoiceType.TtsMonster))
        {
            throw new UnknownVoiceException(VoiceType.TtsMonster);
        }

        VoiceProvider ttsMonsterClient = new VoiceProvider(apiKey, apiSecret);
        ttsMonsterClient.VoiceChanged += OnSpeakingStarted;
        ttsMonsterClient.VoiceStopped += OnSpeakingStopped;
        voiceInfos.Add(VoiceType.TtsMonster, ttsMonsterClient);

        try
        {
            await LoadVoiceProfilesAsync();
        }
        catch (Exception exception)
        {
            Log.Error(exception, Module.p<string>(-813577725));
            voiceInfos.Remove(VoiceType.TtsMonster);
            ttsMonsterClient.VoiceChanged -= OnSpeakingStarted;
            ttsMonsterClient.VoiceStopped -= OnSpeakingStopped;
            return false;
        }

        return true;
    }

    public async Task<bool> ConnectUberDuckAsync(string apiKey, string apiSecret, int timeout)
    {
        if (voiceInfos.ContainsKey(VoiceType.UberDuck))
        {
            throw new UnknownVoiceException(VoiceType.UberDuck);
        }

        UberDuckClient uberDuckClient = new UberDuckClient(apiKey, apiSecret, timeout);
        uberDuckClient.VoiceChanged += OnSpeakingStarted;
        uberDuckClient.VoiceStopped += OnSpeakingStopped;
        voiceInfos.Add(VoiceType.UberDuck, uberDuckClient);

        try
        {
            await LoadVoiceProfilesAsync();
        }
        catch (Exception exception)
        {
            Log.Error(exception, Module.p<string>(-922603175));
            voiceInfos.Remove(VoiceType.UberDuck);
            uberDuckClient.VoiceChanged -= OnSpeakingStarted;
            uberDuckClient.VoiceStopped -= OnSpeakingStopped;
            return false;
        }

        return true;
    }
}
