/*
 * Adds the Watson engine, rebuilds the voice profile list from every registered engine, removes
 * engines, and hands queued items to the engine named by their provider. Adding and removing both
 * end in LoadVoiceProfilesAsync, so voiceProfiles is rebuilt after each change.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Speaker.Enums;

public partial class VoiceManager
{
    public async Task<bool> AddWatsonVoiceAsync(string text)
    {
        if (engines.ContainsKey(VoiceType.Watson)) throw new UnknownVoiceException(VoiceType.Watson);

        WatsonSpeechEngine engine = new WatsonSpeechEngine(text);
        engine.VoiceChanged += OnSpeakingStarted;
        engine.VoiceStopped += OnSpeakingStopped;

        engines.Add(VoiceType.Watson, engine);

        try
        {
            await LoadVoiceProfilesAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, nameof(AddWatsonVoiceAsync));

            engines.Remove(VoiceType.Watson);

            engine.VoiceChanged -= OnSpeakingStarted;
            engine.VoiceStopped -= OnSpeakingStopped;

            return false;
        }

        return true;
    }

    private async Task LoadVoiceProfilesAsync()
    {
        // Cleared first and refilled engine by engine in the dictionary's enumeration order.
        voiceProfiles.Clear();

        foreach (var pair in engines)
        {
            voiceProfiles.AddRange(await pair.Value.GetVoicesAsync().ConfigureAwait(false));
        }
    }

    public async Task RemoveVoiceAsync(VoiceType voice)
    {
        if (!engines.ContainsKey(voice))
        {
            throw new ArgumentException(string.Format("No Speaker with type [{0}]", voice));
        }

        engines.Remove(voice);
        // Drops any voice chosen through SpeakWithAsync for this type, so PushAsync can't return
        // that stale choice.
        chosenVoices.Remove(voice);

        await LoadVoiceProfilesAsync();
    }

    private async Task ProcessRequestAsync(SpeechItem args)
    {
        // Items marked by MarkMatching are reported through the info event and never spoken.
        if (args.IsPrepared)
        {
            InfoMessageEventHandler?.Invoke(this, args);
            return;
        }

        currentRequest = args;

        // currentRequest is already set when this throws. This throw isn't caught here, unlike
        // failures inside Speak.
        if (!engines.ContainsKey(args.Provider)) throw new ArgumentException(string.Format("[{0}] State is not valid", args.Provider));

        try
        {
            engines[args.Provider].Speak(args);
        }
        catch (Exception ex)
        {
            // A failing Speak is reported through Label, the log, the error event and the Error
            // state, then swallowed so the worker loop keeps going.
            Console.WriteLine(currentRequest.Provider.ToString() + ex.Source + ex.Message);
            currentRequest.Label = ex.Message;
            Log.Error(ex, currentRequest.Provider.ToString() + nameof(ProcessRequestAsync));
            ErrorMessageEventHandler?.Invoke(this, currentRequest);
            SetState(State.Error);
        }
    }
}
