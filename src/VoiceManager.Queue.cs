using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Speaker.Enums;

public partial class VoiceManager
{
    /// <summary>
    ///     Returns settings for a random voice with randomized rate and degree
    /// </summary>
    public VoiceProfile CreateSettings(double rate = 1d, double degree = 1d)
    {
        var randomVoice = GetVoiceProfile(string.Empty, true);
        RandomizeParameters(true, randomVoice.Provider, ref rate, ref degree);
        return new VoiceProfile(randomVoice, 1d, rate, degree);
    }
    
    /// <summary>
    ///     Plays text using provided voice
    /// </summary>
    /// <param name="text">The text to speak</param>
    /// <param name="voice">Who or which engine will speak the text</param>
    /// <param name="rate">How fast the text will be delivered</param>
    /// <param name="volume">How loud the text will be delivered</param>
    /// <param name="degree">How much the emotion will affect the text</param>
    /// <param name="guid">GUID of the dialogue</param>
    /// <param name="settings">Platform specific settings</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Speak(string text, string voice, double rate = 1d, float volume = 1f,
        double degree = 1d, Guid? guid = null, object settings = null)
    {
        VoiceProfile2 v;

        var isRandom = string.Equals("random", voice, StringComparison.OrdinalIgnoreCase);

        v = GetVoiceProfile(voice, isRandom);

        RandomizeParameters(isRandom, v.Provider, ref rate, ref degree);

        text = text.Replace("—", "--");
        text = text.Replace("”", "\"");

        var dialogue = new SpeechItem(text, isRandom, v, rate, volume, degree, guid, settings);

        this.Enqueue(dialogue);
    }

    public void Enqueue(SpeechItem dialogue)
    {
        dialogue.Text = dialogue.Text.Trim();
        if (string.IsNullOrEmpty(dialogue.Text))
        {
            return;
        }

        submittedHandler?.Invoke(this, dialogue);
        _queue.Enqueue(dialogue);
    }

    /// <summary>
    /// Returns the items that are waiting in the queue.
    /// </summary>
    public List<SpeechItem> GetSpeaking()
    {
        return _queue.ToList();
    }
    
    /// <summary>
    /// Returns the current state of the speaker.
    /// </summary>
    public State GetState()
    {
        return state;
    }

    /// <summary>
    /// Clears the queue of text that is being spoken.
    /// </summary>
    public void ClearQueue()
    {
        while (_queue.TryDequeue(out _))
        {
            
        }
    }
    
    /// <summary>
    /// This freezes the speaker. The speaker will not process any text until <see cref="Resume"/> is called.
    /// </summary>
    public void Pause()
    {
        pausedSignal.Set();
        if (!IsPaused)
        {
            SetState(State.Paused);
        }
        pausedHandler?.Invoke(this, currentRequest);
    }

    /// <summary>
    /// Resumes the speaker.
    /// </summary>
    public void Resume()
    {
        if (!pausedSignal.IsSet)
        {
          return;
        }
        pausedSignal.Reset();
        SetState(State.Waiting);
        resumedHandler?.Invoke(this, currentRequest);
    }

    /// <summary>
    ///     Stops every engine that is currently speaking.
    /// </summary>
    public void RefreshVoices()
    {
        foreach (var pair in engines)
        {
            if (!pair.Value.IsIdle())
            {
                pair.Value.Stop();
            }
        }
    }
    
    private async void RunQueueAsync()
    {
        await ConsumeQueueAsync(cancellation);
    }
    
    /// <summary>
    ///     Stops the engines if the current dialogue matches.
    /// </summary>
    /// <param name="predicate">Determines which dialogue to stop.</param>
    public bool CurrentMatches(Func<SpeechItem, bool> predicate)
    {
        if (!predicate(currentRequest))
        {
            return false;
        }

        RefreshVoices();

        return true;
    }

    /// <summary>
    ///     Marks the queued dialogues that match and stops the current one if it matches.
    /// </summary>
    /// <param name="predicate">Determines which dialogue to stop.</param>
    /// <returns>Returns an object that contains the result of the search.</returns>
    public PlaybackState MarkMatching(Func<SpeechItem, bool> predicate)
    {
        var resultSpeaker = new PlaybackState();

        var wasPaused = pausedSignal.IsSet;
        if (!wasPaused)
        {
            Pause();
        }
            
        foreach (var d in _queue)
        {
            if (!predicate(d)) continue;
            d.IsPrepared = true;
            resultSpeaker.IsPaused = true;
            resultSpeaker.Level++;
        }

        if (predicate(currentRequest))
        {
            RefreshVoices();

            resultSpeaker.IsMuted = true;
        }

        if (!wasPaused)
        {
            Resume();
        }

        return resultSpeaker;
    }

    private VoiceProfile2 GetVoiceProfile(string voice, bool isRandom)
    {
        VoiceProfile2 v;
        if (isRandom)
        {
            v = SelectAvailableProfile();
        }
        else
        {
            v = voiceProfiles.FirstOrDefault(a => string.Equals(a.VoiceName, voice, StringComparison.OrdinalIgnoreCase)) ??
                throw new VoiceException(voice);
        }

        return v;
    }

    private VoiceProfile2 SelectAvailableProfile()
    {
        return RandomExtensions.RandomElement(voiceProfiles.Where(x => !x.IsDefault));
    }

    private void RandomizeParameters(bool isRandom, VoiceType type, ref double rate, ref double degree)
    {
        if (isRandom)
        {
            switch (rate == 1d)
            {
                case true:
                    rate = random.Next(-2, 3);
                    break;
                default:
                    break;
            }

            switch (degree == 1d)
            {
                case true:
                    degree = random.Next(-10, 11);
                    break;
                default:
                    break;
            }
        }
    }
}
