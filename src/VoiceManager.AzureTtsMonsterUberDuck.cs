/*
 * Each method connects one engine type to the VoiceManager. It refuses a type that is already
 * registered, subscribes the manager's speaking handlers, adds the engine to engines, then reloads
 * the voice profiles. If the reload throws, it logs the error, removes the engine, detaches both
 * handlers and returns false. The engine is registered before LoadVoiceProfilesAsync runs, and the
 * catch undoes that registration.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Speaker.Enums;

public partial class VoiceManager
{
    public async Task<bool> ConnectAzureAsync(string apiKey, string region)
    {
        // Connecting a type that is already present throws instead of returning false, so the
        // existing engine is never replaced.
        if (engines.ContainsKey(VoiceType.MicrosoftAzure))
        {
            throw new UnknownVoiceException(VoiceType.MicrosoftAzure);
        }

        AzureSpeaker azureSpeechClient = new AzureSpeaker(apiKey, region);
        azureSpeechClient.VoiceChanged += OnSpeakingStarted;
        azureSpeechClient.VoiceStopped += OnSpeakingStopped;
        engines.Add(VoiceType.MicrosoftAzure, azureSpeechClient);

        try
        {
            await LoadVoiceProfilesAsync();
        }
        catch (Exception exception)
        {
            Log.Error(exception, Module.s<string>(-863330079));
            // The rollback removes the engine and both subscriptions. A failed connect leaves
            // nothing behind, so a retry passes the ContainsKey check.
            engines.Remove(VoiceType.MicrosoftAzure);
            azureSpeechClient.VoiceChanged -= OnSpeakingStarted;
            azureSpeechClient.VoiceStopped -= OnSpeakingStopped;
            return false;
        }

        return true;
    }

    public async Task<bool> ConnectTtsMonsterAsync(string apiKey, string apiSecret)
    {
        if (engines.ContainsKey(VoiceType.TtsMonster))
        {
            throw new UnknownVoiceException(VoiceType.TtsMonster);
        }

        VoiceProvider ttsMonsterClient = new VoiceProvider(apiKey, apiSecret);
        ttsMonsterClient.VoiceChanged += OnSpeakingStarted;
        ttsMonsterClient.VoiceStopped += OnSpeakingStopped;
        engines.Add(VoiceType.TtsMonster, ttsMonsterClient);

        try
        {
            await LoadVoiceProfilesAsync();
        }
        catch (Exception exception)
        {
            Log.Error(exception, Module.p<string>(-813577725));
            // This is the same rollback as for Azure, applied to the TtsMonster entry.
            engines.Remove(VoiceType.TtsMonster);
            ttsMonsterClient.VoiceChanged -= OnSpeakingStarted;
            ttsMonsterClient.VoiceStopped -= OnSpeakingStopped;
            return false;
        }

        return true;
    }

    public async Task<bool> ConnectUberDuckAsync(string apiKey, string apiSecret, int timeout)
    {
        if (engines.ContainsKey(VoiceType.UberDuck))
        {
            throw new UnknownVoiceException(VoiceType.UberDuck);
        }

        // The timeout argument goes to the UberDuckClient constructor.
        UberDuckClient uberDuckClient = new UberDuckClient(apiKey, apiSecret, timeout);
        uberDuckClient.VoiceChanged += OnSpeakingStarted;
        uberDuckClient.VoiceStopped += OnSpeakingStopped;
        engines.Add(VoiceType.UberDuck, uberDuckClient);

        try
        {
            await LoadVoiceProfilesAsync();
        }
        catch (Exception exception)
        {
            Log.Error(exception, Module.p<string>(-922603175));
            // This is the same rollback, applied to the UberDuck entry.
            engines.Remove(VoiceType.UberDuck);
            uberDuckClient.VoiceChanged -= OnSpeakingStarted;
            uberDuckClient.VoiceStopped -= OnSpeakingStopped;
            return false;
        }

        return true;
    }
}
