/*
 * Tracks speaking state and manages the voice-profile list. The speaking start and stop callbacks
 * log, raise the public event with the current request, change state through SetState so each
 * change reaches the state-changed handler, and set or reset the speaking signal. The profile
 * methods query voiceProfiles through filter objects and set IsDefault flags, and SetDefaultVoices
 * combines the alias pass and the name pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Speaker.Enums;

public partial class VoiceManager
{
    private void SetState(State newState)
    {
        // The field is assigned before the handler runs, so a handler that reads state sees the
        // new value.
        state = newState;
        stateChangedHandler?.Invoke(this, state);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSpeakingStarted(object sender, VoiceType voiceType)
    {
        Console.WriteLine(voiceType.ToString() + Module.q<string>(34919470));
        SpeakingStarted?.Invoke(this, currentRequest);
        SetState(State.Speaking);
        // The signal is set only after the state becomes Speaking, so code woken by it sees
        // Speaking.
        speakingSignal.Set();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSpeakingStopped(object sender, VoiceType voiceType)
    {
        Console.WriteLine(voiceType.ToString() + Module.r<string>(-371813355));
        SpeakingStopped?.Invoke(this, currentRequest);
        // Speaking ends in Paused or Waiting depending on IsIdle, never back in Speaking.
        SetState(IsIdle ? State.Paused : State.Waiting);
        speakingSignal.Reset();
    }

    ~VoiceManager()
    {
    }

    private bool HasLoadedVoices
    {
        get
        {
            // True when at least one engine passes IsEnabled; an empty engine map gives false.
            return engines.Values.Any(PredicateCache.Instance.IsEnabled);
        }
    }

    public List<string> GetVoiceProfileNames()
    {
        return voiceProfiles.Select(PredicateCache.Instance.DescribeProfile).ToList();
    }

    public List<VoiceProfile2> GetVoiceProfiles()
    {
        // ToList returns a new list, so callers can't add or remove profiles here, though the
        // profile objects are shared.
        return voiceProfiles.ToList();
    }

    public bool HasVoiceProfile(string name)
    {
        ExactNameFilter filter = new ExactNameFilter();
        filter.expectedName = name;
        return voiceProfiles.FirstOrDefault(filter.MatchesName) != null;
    }

    public void ClearDefaultVoices()
    {
        voiceProfiles.ForEach(PredicateCache.Instance.MarkUnavailable);
    }

    public bool SetDefaultByAlias(string alias)
    {
        AliasFilter filter = new AliasFilter();
        filter.expectedAlias = alias;
        // Only the first profile with this alias is marked; later matches keep their flag.
        VoiceProfile2 profile = voiceProfiles.FirstOrDefault(filter.MatchesAlias);
        if (profile == null)
        {
            return false;
        }
        profile.IsDefault = true;
        return true;
    }

    public bool SetDefaultByKey(string key)
    {
        KeyFilter filter = new KeyFilter();
        filter.expectedKey = key;
        // Only a null or empty key returns false; a key that matches no profile still returns
        // true.
        if (string.IsNullOrEmpty(filter.expectedKey))
        {
            return false;
        }
        foreach (VoiceProfile2 profile in voiceProfiles.Where(filter.MatchesKey))
        {
            profile.IsDefault = true;
        }
        return true;
    }

    public void SetDefaultVoices(List<string> aliases, List<string> voiceNames = null)
    {
        // Runs before both passes; the false results of SetDefaultByAlias for unknown aliases are
        // ignored.
        ClearDefaultVoices();
        foreach (string alias in aliases)
        {
            SetDefaultByAlias(alias);
        }
        if (voiceNames == null)
        {
            return;
        }
        foreach (string voiceName in voiceNames)
        {
            // Unlike the alias pass, every profile that matches this name is marked.
            VoiceNameMatcher matcher = new VoiceNameMatcher();
            matcher.targetName = voiceName;
            foreach (VoiceProfile2 profile in voiceProfiles.Where(matcher.Matches))
            {
                profile.IsDefault = true;
            }
        }
    }

    public List<VoiceProfile2> GetAvailableVoiceProfiles()
    {
        return voiceProfiles.Where(PredicateCache.Instance.IsAvailable).ToList();
    }
}
